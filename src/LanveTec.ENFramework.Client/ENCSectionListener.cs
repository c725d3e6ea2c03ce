using System;
using System.Xml;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A section listener: hosts an add-in that handles the events of the sections of its section type.
	/// </summary>
	/// <category>Tool</category>
	internal sealed class ENCSectionListener : ENCAddinHost
	{
		/// <summary>
		/// Creates a section listener from its XML.
		/// </summary>
		/// <param name="connection">The connection to the server.</param>
		/// <param name="sectionType">The section type whose events the add-in listens to.</param>
		/// <param name="listeners">The section listeners of the section type.</param>
		/// <param name="contents">The listener's element; its child, if any, holds the add-in's settings.</param>
		internal ENCSectionListener(IConnection connection, IAddinHostContainer sectionType, ENCAddinHosts listeners, XmlElement contents)
			: base(connection, sectionType, listeners, sectionType.Collection, new Key(contents.GetAttribute("key")),
			NonNull.NonNullString(contents.GetAttribute("name")), NonNull.NonNullNumber(contents.GetAttribute("position")) - 1,
			NonNull.NonNullString(contents.GetAttribute("storageProgID")))
		{
			// The first child element, whatever its name, holds the add-in's settings. Without
			// one, no settings are set.
			XmlElement settings = (XmlElement)contents.SelectSingleNode("*");
			if (settings != null)
				InitializeTag(settings);
		}

		/// <summary>
		/// Unlike a form, a listener's key and position attributes are always read. The stored
		/// 1-based position becomes a 0-based index, so position 1 is index 0.
		/// </summary>
		protected override string NodeName
		{
			get { return "sectionListener"; }
		}

		protected override string DescriptionNoun
		{
			get { return "section listener"; }
		}

		protected override string TitleNoun
		{
			get { return "Section Listener"; }
		}
	}
}
