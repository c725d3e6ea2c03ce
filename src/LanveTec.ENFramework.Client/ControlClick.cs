/*
 * Delegate with the WinForms mouse event shape, used for control click notifications.
 */
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	delegate void ControlClickDelegate(object sender, MouseEventArgs e);
}
