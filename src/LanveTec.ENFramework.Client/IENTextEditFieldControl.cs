/*
 * Text editing contract: a check for whether text can be edited, selected text that can be read
 * and written, and a read-only selected font name.
 */
namespace LanveTec.ENFramework.Client
{
	public interface IENTextEditFieldControl
	{
		bool CanEditText();
		string SelectedText{get;set;}
		string SelectedFontName { get; }
	}
}
