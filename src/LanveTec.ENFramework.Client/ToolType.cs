/*
 * Tool styles: Default is 0, and DropDown is pinned to 5, so ButtonOnly follows as 6.
 */
namespace LanveTec.ENFramework.Client
{
	public enum ToolType
	{
		Default,
		DropDown = 5,
		ButtonOnly,
	}
}
