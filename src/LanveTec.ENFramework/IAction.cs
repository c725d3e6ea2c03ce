/*
 * Declares a read-only, keyed action record that exposes its verb, its action and annotation
 * dates, its owner and annotator keys, and its collection and connection.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IAction : IENKeyedObject
	{
		string Annotation { get; }
		Key OwnerKey { get; }
		ICollection Collection { get; }
		IConnection Connection { get; }
		string Verb { get; }
		BiasedDate ActionDate { get; }
		BiasedDate AnnotationDate { get; }
		Key AnnotatorKey { get; }
		bool AnnotationRequired { get; }
	}
}
