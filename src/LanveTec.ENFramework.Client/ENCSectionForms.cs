using System;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The forms of a section type.
	/// </summary>
	internal sealed class ENCSectionForms : ENCObjectCollection<ISectionForm>, ISectionForms
	{
		private ISectionConfiguration mSectionConfiguration;

		/// <summary>
		/// Creates the collection of forms of a section type
		/// </summary>
		/// <param name="connection">the connection from which to obtain data when it is not already cached</param>
		/// <param name="sectionConfiguration">the section type to which the forms belong</param>
		/// <param name="newData">the "form" elements of the forms, or null when they are not known yet</param>
		internal ENCSectionForms(ENCConnection connection, ISectionConfiguration sectionConfiguration, XmlNodeList newData)
			: base(connection, "form", sectionConfiguration)
		{
			this.mSectionConfiguration = sectionConfiguration;
			// With null data nothing is loaded here.
			if (newData != null)
			{
				this.LoadXmlNodeList(newData);
			}
		}

		#region ENCObjectCollection Overrides

		/// <summary>
		/// Creates a section form from its "form" element.
		/// </summary>
		protected override ISectionForm CreateENObject(XmlElement contents)
		{
			// Each form is given the section type rather than this collection, because the form
			// reads its fields through the section type.
			return new ENCSectionForm(this.Connection, this.mSectionConfiguration, contents);
		}

		#endregion
	}
}
