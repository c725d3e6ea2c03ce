using System;
using System.Xml;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A central database parameter, a named value of the business tier, as it is sent to be saved.
	/// </summary>
	/// <category>Generic</category>
	internal class ENCParameter : ENNamedObject, IENRootObject
	{
		private string mValue;

		/// <summary>
		/// Creates a parameter, not yet saved, of a connection.
		/// </summary>
		/// <param name="connection">The connection to the server.</param>
		internal ENCParameter(ENCConnection connection)
			: base(connection, null, "")
		{
			// Starts as an empty string, never null.
			mValue = "";
		}

		/// <summary>
		/// Gets or sets the value of the parameter; changing it leaves the parameter unsaved.
		/// </summary>
		public string Value
		{
			get { return mValue; }
			set
			{
				// The value is normalised before the comparison, so setting the same value again
				// does not mark the parameter unsaved.
				value = NonNull.NonNullString(value);
				if (mValue != value)
				{
					mValue = value;
					// Only a real change marks it unsaved, so Save skips the server round trip
					// otherwise.
					Saved = false;
				}
			}
		}

		#region Inquiries

		protected override string DescriptionNoun
		{
			get { return "parameter"; }
		}

		protected override string NodeName
		{
			get { return "parameter"; }
		}

		protected override string TitleNoun
		{
			get { return "Parameter"; }
		}

		#endregion

		#region XML Services

		/// <summary>
		/// Appends the parameter's element, with its name and value.
		/// </summary>
		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement node = base.AppendData(rootNode, depth);
			node.SetAttribute("data", mValue);
			return node;
		}

		/// <summary>
		/// Appends the element that finds the parameter on the server: parameters are known by name.
		/// </summary>
		public override XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			XmlElement node = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement(NodeName));
			// The server finds a parameter by name alone, so a rename changes its path.
			node.SetAttribute("name", Name);
			return node;
		}

		#endregion

		#region IENRootObject Members

		void IENRootObject.UpdateName(string newName)
		{
			string oldName = Name;

			// The name is set before saving so the save carries the new name.
			Name = newName;
			try
			{
				((IENRootObject)this).Save();
			}
			catch (Exception)
			{
				// On a failed save the old name is restored before rethrowing, so the object keeps
				// the name the server still has.
				Name = oldName;
				throw;
			}
		}

		void IENRootObject.Save()
		{
			if (!Saved)
				XmlCommand.Save(this);
		}

		void IENRootObject.OnSaved(XmlElement resultParent)
		{
			// The reply content is ignored; only the saved flag changes.
			Saved = true;
		}

		#endregion
	}
}
