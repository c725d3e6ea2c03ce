/*
 * Pairs copy and paste commands with a check for whether each is available.
 */
namespace LanveTec.ENFramework.Client
{
	public interface IENClipboardControl
	{
		void CopyCommand();
		bool CanCopy();
		bool CanPaste();
		void PasteCommand();
	}
}
