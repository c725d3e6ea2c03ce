using System;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A session opened at the business tier by the login command: the one of this connection,
	/// or one of the open sessions listed for the session manager.
	/// </summary>
	/// <remarks>
	/// The business tier describes a session as
	/// &lt;session key="" ownerKey="" startDate="" startTimeZoneBias=""&gt;.
	/// </remarks>
	public sealed class ENCSession : ISession
	{
		private ENCConnection mConnection;
		private Key mKey;
		private Key mOwnerKey;
		private BiasedDate mStartTime;

		/// <summary>
		/// Creates a session from its element in a reply of the business tier
		/// </summary>
		/// <param name="connection">The connection that read the session</param>
		/// <param name="sessionNode">The session element</param>
		internal ENCSession(ENCConnection connection, XmlElement sessionNode)
		{
			this.mConnection = connection;
			this.mKey = new Key(sessionNode.GetAttribute("key"));
			// ownerKey and startDate are optional. When either is absent, OwnerKey or StartTime
			// stays null.
			if (sessionNode.HasAttribute("ownerKey"))
				this.mOwnerKey = new Key(sessionNode.GetAttribute("ownerKey"));
			if (sessionNode.HasAttribute("startDate"))
				this.mStartTime = new BiasedDate(sessionNode.GetAttribute("startDate"),
					(short)NonNull.NonNullNumber(sessionNode.GetAttribute("startTimeZoneBias")));
		}

		/// <summary>
		/// The key of the session, sent with every command of the connection that opened it
		/// </summary>
		public Key Key
		{
			get { return this.mKey; }
		}

		/// <summary>
		/// The key of the person who opened the session
		/// </summary>
		public Key OwnerKey
		{
			get { return this.mOwnerKey; }
		}

		/// <summary>
		/// When the session was opened
		/// </summary>
		public BiasedDate StartTime
		{
			get { return this.mStartTime; }
		}

		/// <summary>
		/// Describes the session by its number ("session #12")
		/// </summary>
		public string Description()
		{
			return "session #" + this.mKey.ToString();
		}

		/// <summary>
		/// The close command names the session by its key alone.
		/// </summary>
		private XmlDocument GetCloseCommand()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement closeCommand = XmlCommand.AppendCommand(doc, "close");
			XmlElement objectNode = (XmlElement)closeCommand.AppendChild(doc.CreateElement("object"));
			XmlElement session = (XmlElement)objectNode.AppendChild(doc.CreateElement("session"));
			session.SetAttribute("key", this.mKey.ToString());
			return doc;
		}

		/// <summary>
		/// Ends the session at the business tier, releasing what it holds
		/// </summary>
		/// <exception cref="InvalidOperationException">The session is the one of this connection</exception>
		public void Close()
		{
			// Sessions are compared by key, so another object standing for this connection's own
			// session is refused too. Ending that session would end the one the command itself
			// runs in.
			if (this.mConnection.Session != null && this.mConnection.Session.Key == this.mKey)
				throw new InvalidOperationException("the session of this connection can not be ended from within it");
			this.mConnection.DoCommands(this.GetCloseCommand());
		}

		public override string ToString()
		{
			return this.Description();
		}
	}
}
