using System;
using System.Runtime.Serialization;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Thrown when a connection to the central database can not be made or has been lost,
	/// as when a login is denied or a session has expired
	/// </summary>
	[Serializable()]
	public class ConnectionException : FrameworkException
	{
		/// <summary>
		/// Create an instance of a new <see cref="ConnectionException"/> class with specific message
		/// </summary>
		/// <param name="message">The specific message</param>
		public ConnectionException(string message)
			: base(message)
		{
		}
		/// <summary>
		/// Create an instance of a new <see cref="ConnectionException"/> class with specific message and inner exception
		/// </summary>
		/// <param name="message">The specific message</param>
		/// <param name="innerException">The inner exception</param>
		public ConnectionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
		/// <summary>
		/// Create an instance of a new <see cref="ConnectionException"/> class from serialized object info
		/// </summary>
		/// <param name="info">Serialized object info</param>
		/// <param name="context">Serialization context</param>
		protected ConnectionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
