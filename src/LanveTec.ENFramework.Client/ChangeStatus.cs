/*
 * Status values in which ReadOnly aliases Locked (both 2), so Grabbed is 3 and Changed is 4.
 */
namespace LanveTec.ENFramework.Client
{
	enum ChangeStatus
	{
		Saved,
		InUse,
		Locked,
		ReadOnly = Locked,
		Grabbed,
		Changed
	}
}
