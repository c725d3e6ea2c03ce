/*
 * Describes a panel that sets up, lays out, validates and disables data controls for a root
 * object, and reports whether its data has changed. It also supplies display names for the object
 * type, the export title and the new-object type.
 */
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	interface RootDataPanel
	{
		void Validate(IENRootObject obj);
		void DisableDataControls();
		void SetupDataControls(IENRootObject obj);
		void LayoutDataControls();
		bool IsDataChanged(IENRootObject obj);
		string ObjectTypeName { get; }
		string ExportTitle { get; }
		string NewTypeName { get; }
		void ShowCurrentObject();
	}
}
