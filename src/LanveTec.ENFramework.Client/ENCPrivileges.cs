using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A collection of privileges.  ENClient version.
	/// </summary>
	internal class ENCPrivileges : ENCObjectCollection<IPrivilege>, IPrivileges
	{
		/// <summary>
		/// Items are read from "privilege" elements; newData is loaded only after the base
		/// collection is set up.
		/// </summary>
		internal ENCPrivileges(ENCConnection conn, XmlNodeList newData)
			: base(conn, "privilege", null)
		{
			LoadXmlNodeList(newData);
		}

		#region ENCObjectCollection Overrides

		/// <summary>
		/// Creates a privilege object.
		/// </summary>
		protected override IPrivilege CreateENObject(XmlElement contents)
		{
			return new ENCPrivilege(Connection, contents);
		}

		#endregion
	}
}
