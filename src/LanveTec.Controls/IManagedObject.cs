/*
 * Describes a managed item that creates its own UserControl and has descriptions and visibility
 * flags for delete, rename and properties. It supports those actions, plus moving by a relative
 * delta.
 */
using System.Windows.Forms;

namespace LanveTec.Controls
{
	public interface IManagedObject
	{
		UserControl CreateControl();
		string Description { get; }
		string TitleDescription { get; }
		bool IsDeleteVisible { get; }
		bool IsRenameVisible { get; }
		bool IsPropertiesVisible { get; }
		void Delete();
		void Rename(string newName);
		void Move(int delta);
	}
}
