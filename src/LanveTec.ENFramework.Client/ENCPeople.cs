using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The people registered at the central database.  ENClient version.
	/// </summary>
	/// <remarks>
	/// People are cached as they are read (the logged in person from the reply of the login command);
	/// one asked for by a key that is not cached is fetched from the business tier.
	/// </remarks>
	internal sealed class ENCPeople : ENCObjectCollection<IPerson>, IPeople
	{
		internal ENCPeople(ENCConnection connection)
			: base(connection, "person", null)
		{
		}

		#region ENCObjectCollection Overrides

		/// <summary>
		/// Creates a person object.
		/// </summary>
		protected override IPerson CreateENObject(XmlElement contents)
		{
			return new ENCPerson((ENCConnection)Connection, contents);
		}

		#endregion

		private XmlDocument GetAllPeopleCommand()
		{
			XmlDocument command = new XmlDocument();
			XmlElement getData = XmlCommand.AppendCommand(command, "getData");
			// Asks for every person at initialize depth.
			getData.SetAttribute("depth", "initialize");
			XmlElement node = (XmlElement)getData.AppendChild(command.CreateElement("person"));
			node.SetAttribute("position", "all");
			return command;
		}

		#region IPeople Members

		/// <summary>
		/// Returns the key of the person whose login ID is the specified user name (the case is ignored)
		/// </summary>
		/// <param name="userName">The login ID</param>
		/// <exception cref="KeyNotFoundException">No person has the login ID</exception>
		public Key GetKeyByUserName(string userName)
		{
			// Cached people are checked first. Login IDs compare ignoring case.
			foreach (IPerson person in this.LoadedItemsByKey)
			{
				if (string.Compare(person.UserName, userName, true) == 0)
					return person.Key;
			}
			// When offline, only cached people are searched.
			if (((ENCConnection)Connection).IsConnected)
			{
				// look through all the people of the central database
				XmlElement result = ((ENCConnection)Connection).DoCommands(this.GetAllPeopleCommand());
				// Every call fetches the full list. Only the matching element becomes an object,
				// and it is cached through this[XmlElement].
				foreach (XmlElement personElement in result.SelectNodes("getData/person"))
				{
					if (string.Compare(personElement.GetAttribute("loginID"), userName, true) == 0)
						return this[personElement].Key;
				}
			}
			throw new KeyNotFoundException(string.Format("no person has the login ID \"{0}\"", userName));
		}

		#endregion
	}
}
