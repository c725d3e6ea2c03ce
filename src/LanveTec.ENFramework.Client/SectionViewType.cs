/*
 * Section view layouts, numbered from None as 0 through Buttons as 2.
 */
namespace LanveTec.ENFramework.Client
{
	public enum SectionViewType
	{
		None,
		Tabs,
		Buttons,
	}
}
