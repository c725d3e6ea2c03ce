using System;
using System.Runtime.Serialization;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Thrown when a path does not lead to an object: the type, key, position or name in it is not recognized
	/// </summary>
	[Serializable()]
	public class ResolveException : FrameworkException
	{
		/// <summary>
		/// Create an instance of a new <see cref="ResolveException"/> class with specific message
		/// </summary>
		/// <param name="message">The specific message</param>
		public ResolveException(string message)
			: base(message)
		{
		}
		/// <summary>
		/// Create an instance of a new <see cref="ResolveException"/> class with specific message and inner exception
		/// </summary>
		/// <param name="message">The specific message</param>
		/// <param name="innerException">The inner exception</param>
		public ResolveException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
		/// <summary>
		/// Create an instance of a new <see cref="ResolveException"/> class for a type that can not be resolved with a node
		/// </summary>
		/// <param name="toType">The type of the object sought</param>
		/// <param name="whoseNode">The key, position, name or other node that was to find it</param>
		public ResolveException(string toType, XmlNode whoseNode)
			: base(whoseNode == null
				? "the type \"" + toType + "\" cannot be resolved"
				: "the type \"" + toType + "\" cannot be resolved with the specified " + whoseNode.Name + " node")
		{
		}
		/// <summary>
		/// Create an instance of a new <see cref="ResolveException"/> class for a type that can not be resolved within an object
		/// </summary>
		/// <param name="toType">The type of the object sought</param>
		/// <param name="container">The object within which it was sought</param>
		public ResolveException(string toType, IENObject container)
			: base(container == null
				? "the type \"" + toType + "\" cannot be resolved"
				: "the type \"" + toType + "\" cannot be resolved within the " + container.Description())
		{
		}
		/// <summary>
		/// Create an instance of a new <see cref="ResolveException"/> class from serialized object info
		/// </summary>
		/// <param name="info">Serialized object info</param>
		/// <param name="context">Serialization context</param>
		protected ResolveException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
