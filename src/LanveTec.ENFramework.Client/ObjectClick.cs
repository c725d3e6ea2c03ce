/*
 * Delegate for object click notifications that carries ObjectClickEventArgs.
 */
namespace LanveTec.ENFramework.Client
{
	delegate void ObjectClickDelegate(object sender, ObjectClickEventArgs e);
}
