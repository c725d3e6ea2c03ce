/*
 * Declares the connection that client code works through: the session, people, collections,
 * references, section and collection types, and the logged-in user's key, home collection and
 * admin flag. It also reads named parameter values, including per-person ones, resolves XML paths
 * to objects, optionally starting from a given object, and writes text or exceptions to the log.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IConnection
	{
		void WriteLogStream(string log);
		void WriteLogStream(Exception ex, string messageSuffix, string title);
		void WriteLogStream(Exception ex, string title);
		IPeople People { get; }
		ISession Session { get; }
		bool LoggedInUserIsAdmin { get; }
		ISectionTypes SectionTypes { get; }
		IENObject Resolve(XmlElement nodePath);
		IENObject Resolve(XmlElement nodePath, IENObject startingObject);
		ICollectionTypes CollectionTypes { get; }
		ICollection LoggedInUserHomeCollection { get; }
		Key LoggedInUserKey { get; }
		string GetParameterValue(string name);
		ENLog Log { get; }
		Key LoggedInUserHomeCollectionKey { get; }
		ICollections Collections { get; }
		Key RootCollectionKey { get; }
		IReferences References { get; }
		string GetPersonParameterValue(string name);
	}
}
