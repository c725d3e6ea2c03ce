using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The form of a section type: the layout of boxes in which the fields of its sections are shown.
	/// </summary>
	internal sealed class ENCSectionForm : ENCConfigurationObject, ISectionForm, IENContainer, IDisposable
	{
		/// <summary>
		/// The section type is kept so that ImageField can look the image field up among its fields
		/// and RootBox can name it in errors.
		/// </summary>
		private ISectionConfiguration mSectionConfiguration;
		private ENCBox mRootBox;
		private XmlElement mRootBoxNode;
		private Key mImageFieldKey;
		private string mImageFieldName;
		private IField mImageField;

		/// <summary>
		/// Creates a section form from its "form" element
		/// </summary>
		/// <param name="connection">the connection from which to obtain data when it is not already cached</param>
		/// <param name="sectionConfiguration">the section type to which the form belongs</param>
		/// <param name="contents">the "form" element of the form</param>
		internal ENCSectionForm(IConnection connection, ISectionConfiguration sectionConfiguration, XmlElement contents)
			: base(connection, sectionConfiguration,
				contents.HasAttribute("key") ? new Key(contents.GetAttribute("key")) : null,
				NonNull.NonNullString(contents.GetAttribute("name")),
				contents.HasAttribute("position") ? NonNull.NonNullNumber(contents.GetAttribute("position")) - 1 : 0)
		{
			this.mSectionConfiguration = sectionConfiguration;

			// A key is preferred to a name when the element has both. Without this element, or
			// with neither attribute, ImageField is always null.
			XmlElement imageFieldNode = (XmlElement)contents.SelectSingleNode("imageField");
			if (imageFieldNode != null)
			{
				if (imageFieldNode.HasAttribute("key"))
				{
					this.mImageFieldKey = new Key(imageFieldNode.GetAttribute("key"));
				}
				else if (imageFieldNode.HasAttribute("name"))
				{
					this.mImageFieldName = imageFieldNode.GetAttribute("name");
				}
			}

			// Kept unparsed until RootBox is first read. It may be null, and then RootBox asks the
			// server for the layout.
			this.mRootBoxNode = (XmlElement)contents.SelectSingleNode("box");
		}

		#region ISectionForm Members

		/// <summary>
		/// Gets the section type to which this form belongs
		/// </summary>
		public ISectionConfiguration SectionConfiguration
		{
			get
			{
				return this.mSectionConfiguration;
			}
		}

		/// <summary>
		/// Gets the outermost box of the layout of this form
		/// </summary>
		public IBox RootBox
		{
			get
			{
				if (this.mRootBox == null)
				{
					// Asking the server is only possible for a form that has a key and while the
					// connection is online. Otherwise a missing box is an error.
					if (this.mRootBoxNode == null && this.Key != null && ((ENCConnection)this.Connection).IsConnected)
					{
						XmlElement formNode = XmlCommand.GetData(this, this.Connection, "initialize");
						this.mRootBoxNode = (XmlElement)formNode.SelectSingleNode("box");
					}
					if (this.mRootBoxNode == null)
					{
						throw new FrameworkException("the layout of the " + this.Description() + " of " + this.mSectionConfiguration.Description() + " has no box");
					}
					this.mRootBox = new ENCBox(this.Connection, this, this.mRootBoxNode);
					// The element is dropped once the box is built, so the layout is parsed only
					// once.
					this.mRootBoxNode = null;
				}
				return this.mRootBox;
			}
		}

		/// <summary>
		/// Gets the field whose summary stands for the sections of this form, or null if there is none
		/// </summary>
		public IField ImageField
		{
			get
			{
				// While the field cannot be found, mImageField stays null and the lookup is
				// repeated on every read.
				if (this.mImageField == null && (this.mImageFieldKey != null || this.mImageFieldName != null))
				{
					ENCFields fields = (ENCFields)this.mSectionConfiguration.Fields;
					try
					{
						if (this.mImageFieldKey != null)
						{
							this.mImageField = fields[this.mImageFieldKey];
						}
						else
						{
							this.mImageField = fields[this.mImageFieldName];
							// The key is recorded once the name resolves, so the name is no longer
							// needed to find the field.
							this.mImageFieldKey = this.mImageField.Key;
						}
					}
					catch (KeyNotFoundException)
					{
						// the field has been removed from the section type
						this.mImageField = null;
					}
				}
				return this.mImageField;
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets the key of the field whose summary stands for the sections of this form,
		/// or null if there is none
		/// </summary>
		internal Key ImageFieldKey
		{
			get
			{
				// Reading ImageField may resolve the name and set mImageFieldKey as a side effect.
				if (this.mImageFieldKey == null && this.mImageFieldName != null && this.ImageField != null)
				{
					return this.ImageField.Key;
				}
				return this.mImageFieldKey;
			}
			set
			{
				// The comparison uses the getter, so a field still held by name is resolved first.
				// Setting the key it already has leaves the form saved.
				if (this.ImageFieldKey != value)
				{
					this.mImageFieldKey = value;
					// The name and the cached field are cleared so that the next read resolves
					// from the new key alone.
					this.mImageFieldName = null;
					this.mImageField = null;
					this.Saved = false;
				}
			}
		}

		/// <summary>
		/// Saves the changes of this form and of the boxes of its layout to the business tier
		/// </summary>
		internal void Save()
		{
			if (!this.Saved)
			{
				((ENCCollection)this.mSectionConfiguration.Collection).SaveConfigurationObject(this, "Saving changes to form \"" + this.Name + "\"");
			}
			// The layout is saved even when the form itself is unchanged, because its boxes keep
			// their own saved state.
			if (this.mRootBox != null)
			{
				this.mRootBox.Save();
			}
		}

		#region IENObject Members

		protected override string DescriptionNoun
		{
			get
			{
				return "form";
			}
		}

		protected override string NodeName
		{
			get
			{
				return "form";
			}
		}

		protected override string TitleNoun
		{
			get
			{
				return "Form";
			}
		}

		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement formNode = base.AppendData(rootNode, depth);

			IField imageField = this.ImageField;
			if (imageField != null)
			{
				XmlElement imageFieldNode = (XmlElement)formNode.AppendChild(rootNode.OwnerDocument.CreateElement("imageField"));
				// Exported forms name the image field without its key, so on import the
				// constructor falls back to looking it up by name.
				if (depth != "export")
				{
					imageFieldNode.SetAttribute("key", imageField.Key.ToString());
				}
				imageFieldNode.SetAttribute("name", imageField.Name);
			}

			// the boxes are saved on their own
			if (depth != "save")
			{
				((ENCBox)this.RootBox).AppendData(formNode, depth);
			}
			return formNode;
		}

		#endregion

		#region IENContainer Members

		/// <summary>
		/// Gets the root box of this form from the XML node that identifies it
		/// </summary>
		public IENObject Resolve(string toType, XmlNode whoseNode)
		{
			if (toType != "box")
			{
				throw new ResolveException(toType, this);
			}
			if (whoseNode == null)
			{
				throw new ResolveException("the type \"" + toType + "\" cannot be resolved without a whoseNode from within " + this.Description());
			}
			ENCBox rootBox = (ENCBox)this.RootBox;
			switch (whoseNode.Name)
			{
				case "key":
					if (rootBox.Key != null && rootBox.Key == new Key(whoseNode.InnerText))
					{
						return rootBox;
					}
					break;
				case "position":
					// The root box is the only box directly under the form, so position 1 and
					// "all" both select it.
					if (whoseNode.InnerText == "1" || whoseNode.InnerText == "all")
					{
						return rootBox;
					}
					break;
				case "name":
					// Names are matched ignoring case, for example "Main" matches "main".
					if (string.Compare(rootBox.Name, whoseNode.InnerText, true) == 0)
					{
						return rootBox;
					}
					break;
			}
			throw new ResolveException(toType, whoseNode);
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			if (this.mRootBox != null)
			{
				this.mRootBox.Dispose();
				// Once disposed, the box is rebuilt only from the server, because the XML element
				// was discarded when the box was first built.
				this.mRootBox = null;
			}
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
