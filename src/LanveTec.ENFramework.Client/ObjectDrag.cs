/*
 * Delegate for object drag notifications that carries ObjectDragEventArgs.
 */
namespace LanveTec.ENFramework.Client
{
	delegate void ObjectDragDelegate(object sender, ObjectDragEventArgs e);
}
