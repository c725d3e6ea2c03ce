using System;
using System.Runtime.Serialization;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Thrown when reconnecting to the central database was canceled
	/// </summary>
	[Serializable()]
	public class CancelReconnectException : System.OperationCanceledException
	{
		/// <summary>
		/// Create an instance of a new <see cref="CancelReconnectException"/> class
		/// </summary>
		public CancelReconnectException() :base("no further interaction with the central database is permitted after logging out")
		{
		}
		/// <summary>
		/// Create an instance of a new <see cref="CancelReconnectException"/> class with specific message
		/// </summary>
		/// <param name="message">The specific message</param>
		public CancelReconnectException(string message)
			: base(message)
		{
		}
		/// <summary>
		/// Create an instance of a new <see cref="CancelReconnectException"/> class with specific message and inner exception
		/// </summary>
		/// <param name="message">The specific message</param>
		/// <param name="innerException">The inner exception</param>
		public CancelReconnectException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
		/// <summary>
		/// Create an instance of a new <see cref="CancelReconnectException"/> class from serialized object info
		/// </summary>
		/// <param name="info">Serialized object info</param>
		/// <param name="context">Serialization context</param>
		protected CancelReconnectException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
