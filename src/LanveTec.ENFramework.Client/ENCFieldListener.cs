using System;
using System.Xml;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A field listener: hosts an add-in that handles the events of its field.
	/// </summary>
	/// <category>Tool</category>
	internal sealed class ENCFieldListener : ENCAddinHost
	{
		/// <summary>
		/// Creates a field listener from its XML.
		/// </summary>
		/// <param name="field">The field whose events the add-in listens to.</param>
		/// <param name="listeners">The field listeners of the field.</param>
		/// <param name="contents">The listener's element; its child, if any, holds the add-in's settings.</param>
		internal ENCFieldListener(IAddinHostContainer field, ENCAddinHosts listeners, XmlElement contents)
			: base(listeners.Connection, field, listeners, field.Collection, new Key(contents.GetAttribute("key")),
			NonNull.NonNullString(contents.GetAttribute("name")), NonNull.NonNullNumber(contents.GetAttribute("position")) - 1,
			NonNull.NonNullString(contents.GetAttribute("progID")))
		{
			// The position attribute is 1-based and stored 0-based. Only the first child element
			// is taken as the add-in's settings. Without one, InitializeTag is not called here.
			XmlElement settings = (XmlElement)contents.SelectSingleNode("*");
			if (settings != null)
				InitializeTag(settings);
		}

		/// <summary>
		/// The add-in implementation is named by the progID attribute.
		/// </summary>
		protected override string ImplementationAttributeName
		{
			get { return "progID"; }
		}

		protected override string NodeName
		{
			get { return "fieldListener"; }
		}

		protected override string DescriptionNoun
		{
			get { return "field listener"; }
		}

		protected override string TitleNoun
		{
			get { return "Field Listener"; }
		}
	}
}
