using System;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Builds the command elements that the client sends to the business tier.
	/// </summary>
	/// <remarks>
	/// The command form, read by the business tier as written here:
	/// <code>
	/// &lt;command&gt;                                        one root; each child is a command, answered in order
	///   &lt;getData depth="initialize"&gt;PATH&lt;/getData&gt;       the paths to read are the command's children
	///   &lt;setData&gt;&lt;object&gt;PATH&lt;/object&gt;&lt;data&gt;OBJECT&lt;/data&gt;&lt;/setData&gt;   save: the object's element as AppendData(data, "save") writes it
	///   &lt;create type="section" position="end"&gt;&lt;container&gt;PATH&lt;/container&gt;&lt;data .../&gt;&lt;targetPath&gt;PATH&lt;/targetPath&gt;&lt;/create&gt;
	///   &lt;delete&gt;&lt;object&gt;PATH&lt;/object&gt;&lt;/delete&gt;
	///   &lt;move position="end|before|after|toward end|toward beginning"&gt;&lt;object&gt;PATH&lt;/object&gt;&lt;container&gt;PATH&lt;/container&gt; or &lt;relativeTo&gt;PATH&lt;/relativeTo&gt;&lt;/move&gt;
	///   &lt;duplicate position="end"&gt;&lt;source&gt;PATH&lt;/source&gt;&lt;container&gt;PATH&lt;/container&gt;&lt;data .../&gt;&lt;/duplicate&gt;
	///   &lt;count source="..."&gt;&lt;container&gt;PATH&lt;/container&gt;&lt;/count&gt;
	///   &lt;grab|release|getHistory|loadNotes|saveNotes|moveSections|addSection|removeSection|commitTransition|...&gt;&lt;object&gt;PATH&lt;/object&gt;...&lt;/...&gt;
	/// &lt;/command&gt;
	/// </code>
	/// PATH is the chain of elements that IENObject.AppendPath writes, outermost container first,
	/// each named by its object's node name with a key, position or name attribute
	/// (<c>&lt;collection key="12"&gt;&lt;sectionSetView&gt;&lt;section key="40"/&gt;&lt;/sectionSetView&gt;&lt;/collection&gt;</c>),
	/// or with a <c>whose</c> child holding a test. The answer has one result element per command,
	/// named as the command and siblings under one parent; a failed command's result holds
	/// <c>&lt;error description="..."/&gt;</c>.
	/// </remarks>
	public static class XmlCommand
	{
		/// <summary>
		/// The name of the root element that holds the commands of one request.
		/// </summary>
		public const string CommandsNodeName = "command";

		/// <summary>
		/// Appends a command element to the document, creating the document's root element when it is missing.
		/// </summary>
		/// <param name="doc">The document that holds the commands of one request.</param>
		/// <param name="name">The name of the command ("getData", "setData", ...).</param>
		/// <returns>The new command element.</returns>
		public static XmlElement AppendCommand(XmlDocument doc, string name)
		{
			if (doc.DocumentElement == null)
			{
				doc.AppendChild(doc.CreateElement(CommandsNodeName));
			}
			return (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement(name));
		}

		/// <summary>
		/// Appends a create command for a new object of the type named nodeName within container.
		/// </summary>
		/// <param name="doc">The document that holds the commands.</param>
		/// <param name="nodeName">The node name of the object to create ("collection", "section", "fieldType", ...).</param>
		/// <param name="position">Where the new object goes among its siblings ("end"), or null.</param>
		/// <param name="container">The object that will contain the new one, or null for a global object.</param>
		/// <returns>The create command element; the caller appends its data element.</returns>
		public static XmlElement CreateCreateCommand(XmlDocument doc, string nodeName, string position, object container)
		{
			XmlElement command = AppendCommand(doc, "create");
			command.SetAttribute("type", nodeName);
			if (position != null)
			{
				command.SetAttribute("position", position);
			}
			if (container != null)
			{
				AsObject(container).AppendPath((XmlElement)command.AppendChild(doc.CreateElement("container")));
			}
			return command;
		}

		/// <summary>
		/// Appends an object element holding the path of obj to a command.
		/// </summary>
		/// <returns>The object element.</returns>
		public static XmlElement AppendObjectNode(object obj, XmlElement command)
		{
			XmlElement objectNode = (XmlElement)command.AppendChild(command.OwnerDocument.CreateElement("object"));
			AsObject(obj).AppendPath(objectNode);
			return objectNode;
		}

		/// <summary>
		/// Appends a setData command that saves obj: its path, and its data at the "save" depth.
		/// </summary>
		public static XmlElement AppendSaveCommand(object obj, XmlDocument doc)
		{
			XmlElement command = AppendCommand(doc, "setData");
			AppendObjectNode(obj, command);
			XmlElement data = (XmlElement)command.AppendChild(doc.CreateElement("data"));
			AsObject(obj).AppendData(data, "save");
			return command;
		}

		/// <summary>
		/// Saves a root object on the business tier at once and tells it that it is saved.
		/// </summary>
		internal static void Save(IENRootObject obj)
		{
			XmlDocument doc = new XmlDocument();
			AppendSaveCommand(obj, doc);
			XmlElement results = GetConnection(obj.Connection).DoCommands(doc);
			obj.OnSaved((XmlElement)results.SelectSingleNode("setData"));
		}

		/// <summary>
		/// Appends a delete command for obj, preceded by a version of collection when one is given.
		/// </summary>
		/// <param name="obj">The object to delete.</param>
		/// <param name="doc">The document that holds the commands.</param>
		/// <param name="collection">The collection whose history records the deletion, or null.</param>
		/// <returns>The delete command element.</returns>
		public static XmlElement CreateDeleteCommand(object obj, XmlDocument doc, ICollection collection)
		{
			AppendVersion(doc, collection, "Delete " + AsObject(obj).Description());
			XmlElement command = AppendCommand(doc, "delete");
			AppendObjectNode(obj, command);
			return command;
		}

		/// <summary>
		/// Deletes obj on the business tier at once.
		/// </summary>
		/// <param name="obj">The object to delete.</param>
		/// <param name="collection">The collection whose history records the deletion, or null.</param>
		/// <param name="connection">The connection to the business tier.</param>
		public static void DeleteObject(object obj, ICollection collection, IConnection connection)
		{
			XmlDocument doc = new XmlDocument();
			CreateDeleteCommand(obj, doc, collection);
			GetConnection(connection).DoCommands(doc);
		}

		/// <summary>
		/// Builds a command that moves obj before or after a sibling.
		/// </summary>
		/// <param name="obj">The object to move.</param>
		/// <param name="position">"before" or "after".</param>
		/// <param name="relativeTo">The sibling that obj goes before or after.</param>
		/// <param name="collection">The collection whose history records the move, or null.</param>
		public static XmlDocument CreateMoveCommand(object obj, string position, object relativeTo, ICollection collection)
		{
			XmlDocument doc = new XmlDocument();
			AppendVersion(doc, collection, "Move " + AsObject(obj).Description());
			XmlElement command = AppendCommand(doc, "move");
			command.SetAttribute("position", position);
			AppendObjectNode(obj, command);
			AsObject(relativeTo).AppendPath((XmlElement)command.AppendChild(doc.CreateElement("relativeTo")));
			return doc;
		}

		/// <summary>
		/// Moves obj within or into container on the business tier at once.
		/// </summary>
		/// <param name="obj">The object to move.</param>
		/// <param name="position">"end", "toward end" (one place later) or "toward beginning" (one place earlier).</param>
		/// <param name="container">The container that holds obj after the move.</param>
		/// <param name="collection">The collection whose history records the move, or null.</param>
		/// <param name="connection">The connection to the business tier.</param>
		/// <returns>The zero-based position of obj after the move.</returns>
		public static int MoveObject(object obj, string position, object container, ICollection collection, IConnection connection)
		{
			XmlDocument doc = new XmlDocument();
			AppendVersion(doc, collection, "Move " + AsObject(obj).Description());
			XmlElement command = AppendCommand(doc, "move");
			command.SetAttribute("position", position);
			AppendObjectNode(obj, command);
			AsObject(container).AppendPath((XmlElement)command.AppendChild(doc.CreateElement("container")));
			XmlElement results = GetConnection(connection).DoCommands(doc);
			XmlElement moveResult = (XmlElement)results.SelectSingleNode("move");
			if (moveResult == null || !moveResult.HasAttribute("position"))
			{
				throw new FrameworkException("the business tier did not return the new position of " + AsObject(obj).Description());
			}
			return int.Parse(moveResult.GetAttribute("position")) - 1;
		}

		/// <summary>
		/// Appends a command that copies source into container.
		/// </summary>
		/// <returns>The duplicate command element; the caller appends its data element.</returns>
		public static XmlElement CreateDuplicateCommand(XmlDocument doc, object source, string position, object container)
		{
			XmlElement command = AppendCommand(doc, "duplicate");
			if (position != null)
			{
				command.SetAttribute("position", position);
			}
			AsObject(source).AppendPath((XmlElement)command.AppendChild(doc.CreateElement("source")));
			if (container != null)
			{
				AsObject(container).AppendPath((XmlElement)command.AppendChild(doc.CreateElement("container")));
			}
			return command;
		}

		/// <summary>
		/// Appends a command that counts the objects named source (a node name) within container.
		/// </summary>
		/// <returns>The count command element; its result carries the number in a count attribute.</returns>
		public static XmlElement CreateCountCommand(XmlDocument doc, string source, object container)
		{
			XmlElement command = AppendCommand(doc, "count");
			command.SetAttribute("source", source);
			if (container != null)
			{
				AsObject(container).AppendPath((XmlElement)command.AppendChild(doc.CreateElement("container")));
			}
			return command;
		}

		/// <summary>
		/// Reads obj from the business tier at the given depth.
		/// </summary>
		/// <returns>The element of obj as the business tier returned it.</returns>
		public static XmlElement GetData(object obj, IConnection connection, string depth)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement command = AppendCommand(doc, "getData");
			command.SetAttribute("depth", depth);
			AsObject(obj).AppendPath(command);
			XmlElement results = GetConnection(connection).DoCommands(doc);
			XmlElement data = (XmlElement)results.SelectSingleNode("getData/*");
			if (data == null)
			{
				throw new FrameworkException("the business tier returned no data for " + AsObject(obj).Description());
			}
			return data;
		}

		/// <summary>
		/// Gets the next step of a path: the first child element that is not a range or whose test.
		/// </summary>
		/// <returns>The child element, or null at the end of the path.</returns>
		public static XmlElement GetPathChild(XmlElement path)
		{
			foreach (XmlNode child in path.ChildNodes)
			{
				XmlElement element = child as XmlElement;
				if (element != null && element.Name != "range" && element.Name != "whose")
				{
					return element;
				}
			}
			return null;
		}

		/// <summary>
		/// Makes a path element select its objects by a test: appends and returns the whose element
		/// to which the caller appends the test (startsWith, ...).
		/// </summary>
		public static XmlElement SpecifyByWhose(XmlElement pathNode)
		{
			return (XmlElement)pathNode.AppendChild(pathNode.OwnerDocument.CreateElement("whose"));
		}

		private static void AppendVersion(XmlDocument doc, ICollection collection, string annotation)
		{
			ENCCollection versioned = collection as ENCCollection;
			if (versioned != null && versioned.IsAuditable)
			{
				versioned.AppendCreateVersionCommand(doc, annotation, false);
			}
		}

		private static IENObject AsObject(object obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			IENObject enObject = obj as IENObject;
			if (enObject == null)
			{
				throw new ArgumentException("a " + obj.GetType().Name + " cannot be named in a command to the business tier");
			}
			return enObject;
		}

		private static ENCConnection GetConnection(IConnection connection)
		{
			ENCConnection result = connection as ENCConnection;
			if (result == null)
			{
				throw new InvalidOperationException("there is no connection to the business tier");
			}
			return result;
		}
	}
}
