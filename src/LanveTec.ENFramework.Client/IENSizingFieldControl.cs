/*
 * Field control that reports minimum, preferred and maximum width and height. Each value is
 * computed for a given box and for whether that box is zoomed.
 */
namespace LanveTec.ENFramework.Client
{
	public interface IENSizingFieldControl : IENFieldControl
	{
		int MinWidth(IBox box, bool inZoomedBox);
 		int MinHeight(IBox box, bool inZoomedBox);
 		int PreferredWidth(IBox box, bool inZoomedBox);
 		int PreferredHeight(IBox box, bool inZoomedBox);
 		int MaxWidth(IBox box, bool inZoomedBox);
 		int MaxHeight(IBox box, bool inZoomedBox);
	}
}
