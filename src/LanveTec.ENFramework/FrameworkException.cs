using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Thrown when the framework or the business tier reports an error
	/// </summary>
	[Serializable()]
	public class FrameworkException : Exception
	{
		/// <summary>
		/// Create an instance of a new <see cref="FrameworkException"/> class with specific message
		/// </summary>
		/// <param name="message">The specific message</param>
		public FrameworkException(string message)
			: base(message)
		{
		}
		/// <summary>
		/// Create an instance of a new <see cref="FrameworkException"/> class with specific message and inner exception
		/// </summary>
		/// <param name="message">The specific message</param>
		/// <param name="innerException">The inner exception</param>
		public FrameworkException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
		/// <summary>
		/// Create an instance of a new <see cref="FrameworkException"/> class from serialized object info
		/// </summary>
		/// <param name="info">Serialized object info</param>
		/// <param name="context">Serialization context</param>
		protected FrameworkException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Returns an exception that tells what was being done when innerException was thrown,
		/// to be thrown in its place.
		/// </summary>
		/// <remarks>
		/// The new exception is of the same class as innerException when that class has a public
		/// constructor taking a message and an inner exception, so that callers still catch it by
		/// its class (a <see cref="ConnectionException"/>, a canceled operation, a network failure);
		/// otherwise it is a <see cref="FrameworkException"/>.
		/// </remarks>
		/// <param name="message">The message of the new exception, which usually ends with the message of innerException</param>
		/// <param name="innerException">The exception that was caught</param>
		/// <returns>The exception to throw</returns>
		public static Exception Propagate(string message, Exception innerException)
		{
			if (innerException == null)
				return new FrameworkException(message);

			ConstructorInfo constructor = innerException.GetType().GetConstructor(new Type[] { typeof(string), typeof(Exception) });
			if (constructor != null)
			{
				try
				{
					return (Exception)constructor.Invoke(new object[] { message, innerException });
				}
				catch (Exception)
				{
					// the class can not be made this way: fall back on a framework exception
				}
			}
			return new FrameworkException(message, innerException);
		}
	}
}
