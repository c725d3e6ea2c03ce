/*
 * Describes a view over a section set that adds sections from a configuration and XML data. It
 * tracks the selected section, checks whether a cell can be edited and reports whether sections
 * can be updated.
 */
using System.Windows.Forms;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	public interface ISectionView
	{
		ISection AddSection(ISectionConfiguration sectionConfiguration, XmlElement newData);
		bool CanEditCell(ISectionCell sectionCell);
		bool CanUpdateSections { get; }
		ISection SelectedSection { get; set; }
		ISectionSet SectionSet { get; }
	}
}
