using System;
using System.Xml;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A collection listener: hosts an add-in that handles the events of its collection type.
	/// </summary>
	/// <category>Tool</category>
	internal sealed class ENCCollectionListener : ENCAddinHost
	{
		/// <summary>
		/// Creates a collection listener from its XML.
		/// </summary>
		/// <param name="container">The collection type whose events the add-in listens to.</param>
		/// <param name="collection">The collection whose configuration holds the listener.</param>
		/// <param name="listeners">The collection listeners of the container.</param>
		/// <param name="contents">The listener's element; its child, if any, holds the add-in's settings.</param>
		internal ENCCollectionListener(IAddinHostContainer container, ENCCollection collection, ENCAddinHosts listeners, XmlElement contents)
			: base(collection.Connection, container, listeners, collection, new Key(contents.GetAttribute("key")),
			NonNull.NonNullString(contents.GetAttribute("name")), NonNull.NonNullNumber(contents.GetAttribute("position")) - 1,
			NonNull.NonNullString(contents.GetAttribute("storageProgID")))
		{
			// The base call has already turned the 1-based position attribute into a zero-based
			// index. The first child element, if any, carries the add-in's settings. Without one,
			// no tag is initialized.
			XmlElement settings = (XmlElement)contents.SelectSingleNode("*");
			if (settings != null)
				InitializeTag(settings);
		}

		/// <summary>
		/// This must match the element name ENCCollectionListeners uses to create listeners and
		/// read them back.
		/// </summary>
		protected override string NodeName
		{
			get { return "collectionListener"; }
		}

		protected override string DescriptionNoun
		{
			get { return "collection listener"; }
		}

		protected override string TitleNoun
		{
			get { return "Collection Listener"; }
		}
	}
}
