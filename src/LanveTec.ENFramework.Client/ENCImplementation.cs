using System;
using System.Xml;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// An implementation registered with the business tier: the name under which add-ins,
	/// field types and other extensions find the .NET assembly and class that implement them.
	/// </summary>
	/// <category>Generic</category>
	internal class ENCImplementation : ENNamedObject, IENKeyedObject, IENRootObject
	{
		private string mNetServerAssembly;
		private string mNetServerClass;
		private string mNetClientAssembly;
		private string mNetClientClass;

		#region Object Creation

		/// <summary>
		/// Creates an implementation from its XML.
		/// </summary>
		/// <param name="connection">The connection to the server.</param>
		/// <param name="contents">The implementation's element.</param>
		internal ENCImplementation(ENCConnection connection, XmlElement contents)
			: base(connection, new Key(contents.GetAttribute("key")), contents.GetAttribute("name"))
		{
			// Each of the four class and assembly attributes is stored as NonNull.NonNullString
			// returns it, and AppendData writes the stored values back under the same attribute
			// names.
			mNetServerAssembly = NonNull.NonNullString(contents.GetAttribute("netServerAssembly"));
			mNetServerClass = NonNull.NonNullString(contents.GetAttribute("netServerClass"));
			mNetClientAssembly = NonNull.NonNullString(contents.GetAttribute("netClientAssembly"));
			mNetClientClass = NonNull.NonNullString(contents.GetAttribute("netClientClass"));
		}

		#endregion

		#region Property Access

		/// <summary>
		/// Gets the name of the assembly that holds the client class.
		/// </summary>
		public string NETClientAssembly
		{
			get { return mNetClientAssembly; }
		}

		/// <summary>
		/// Gets the full name of the client class.
		/// </summary>
		public string NETClientClass
		{
			get { return mNetClientClass; }
		}

		#endregion

		#region Inquiries

		protected override string DescriptionNoun
		{
			get { return "implementation"; }
		}

		protected override string NodeName
		{
			get { return "implementation"; }
		}

		protected override string TitleNoun
		{
			get { return "Implementation"; }
		}

		#endregion

		#region XML Services

		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			// The base writes the element with key and name; these four attributes are the same
			// ones the constructor reads.
			XmlElement node = base.AppendData(rootNode, depth);
			node.SetAttribute("netServerAssembly", mNetServerAssembly);
			node.SetAttribute("netServerClass", mNetServerClass);
			node.SetAttribute("netClientAssembly", mNetClientAssembly);
			node.SetAttribute("netClientClass", mNetClientClass);
			return node;
		}

		#endregion

		#region IENRootObject Members

		/// <summary>
		/// The new name is set before the save so that the saved data carries it. If the save
		/// throws, the old name is put back and the exception is rethrown. The name index is
		/// updated only after a successful save, since NameChanged removes the entry under oldName.
		/// </summary>
		void IENRootObject.UpdateName(string newName)
		{
			string oldName = Name;

			Name = newName;
			try
			{
				((IENRootObject)this).Save();
			}
			catch (Exception)
			{
				Name = oldName;
				throw;
			}
			((ENCConnection)Connection).Implementations.NameChanged(this, oldName);
		}

		/// <summary>
		/// The save command is sent only while Saved is false; OnSaved sets it once the business
		/// tier has answered.
		/// </summary>
		void IENRootObject.Save()
		{
			if (!Saved)
				XmlCommand.Save(this);
		}

		void IENRootObject.OnSaved(XmlElement resultParent)
		{
			Saved = true;
		}

		#endregion
	}
}
