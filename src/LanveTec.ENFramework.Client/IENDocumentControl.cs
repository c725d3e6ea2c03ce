/*
 * Pairs import, clear and export commands with a matching availability check for each.
 */
namespace LanveTec.ENFramework.Client
{
	public interface IENDocumentControl
	{
		bool CanImport();
		bool CanClear();
		bool CanExport();
		void ImportCommand();
		void ClearCommand();
		void ExportCommand();
	}
}
