/*
 * Contract for a field editor that is initialized with a section set view, a connection view and a
 * field. It exposes validation, save state, a settable section cell and display of an XML path.
 */
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	public interface IENFieldControl
	{
		void Initialize(SectionSetView sectionSetView, ConnectionView connectionView, IField field);
		ConnectionView ConnectionView { get; }
		SectionSetView SectionSetView { get; }
		IField Field { get; }
		ISectionCell SectionCell { get; set; }
		void ValidateData();
		void OnSaved();
		bool Saved { get; }
		void ShowPath(XmlElement path);
	}
}
