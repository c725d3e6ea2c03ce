using System.Xml;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Server;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A client version of <see cref="IConfigurationObject"/>.
	/// </summary>
	/// <category>Generic</category>
	public class ENCConfigurationObject : ENOrderedNamedObject, IENCConfigurationObject
	{
		/// <summary>
		/// Creates another instance of <see cref="ENCConfigurationObject"/>.
		/// </summary>
		/// <param name="connection">The connection to the server.</param>
		/// <param name="container">The parent of this object.</param>
		/// <param name="key">The key of this.</param>
		/// <param name="name">The name of this.</param>
		/// <param name="index">The position of this within the collection.</param>
		protected ENCConfigurationObject(IConnection connection, IENKeyedObject container, Key key, string name, int index) : base(connection, container, key, name, index)
		{}

		/// <summary>
		/// Appends a save command to doc only when there are unsaved changes. Whoever owns doc
		/// posts it, usually together with other commands.
		/// </summary>
		public virtual void AppendSaveCommand(XmlDocument doc)
		{
			if (!this.Saved)
				XmlCommand.AppendSaveCommand(this, doc);
		}

		/// <summary>
		/// Called once the posted save has succeeded; resultParent is not read here.
		/// </summary>
		public virtual void OnSaved(XmlElement resultParent)
		{
			Saved = true;
		}
	}
}
