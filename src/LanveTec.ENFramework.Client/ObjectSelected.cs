/*
 * Delegate for object selection notifications that carries ObjectEventArgs.
 */
namespace LanveTec.ENFramework.Client
{
	delegate void ObjectSelectedDelegate(object sender, ObjectEventArgs e);
}
