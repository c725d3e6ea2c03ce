// Stand-in for the business tier (ENSConnection), which is not part of this project: it keeps the
// notebook in one XML file (the one configPath names, started from the embedded SampleDatabase.xml)
// and answers the client's commands (the form described at the top of XmlCommand.cs) from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;

namespace LanveTec.ENFramework.Server
{
	/// <summary>
	/// The in-process business tier: opens sessions and performs command lists against the notebook file.
	/// </summary>
	public sealed class ENSConnection : IDisposable
	{
		private static readonly object FileLock = new object();
		private static string publicKey;
		private static RSACryptoServiceProvider keyPair;

		private XmlDocument mStore;
		private string mPath;
		private XmlElement mSession;
		private XmlElement mPerson;
		private short mTimeZoneBias;
		private bool mChanged;

		/// <summary>
		/// Opens a session for the person whose login name and password are given.
		/// </summary>
		/// <returns>The login element: the person, the session, and the database's identity.</returns>
		public XmlElement Open(string configPath, string userName, string password, short timeZoneBias, LogModes logModes, bool validateVersion)
		{
			lock (FileLock)
			{
				Load(configPath);
				mTimeZoneBias = timeZoneBias;
				XmlElement person = null;
				foreach (XmlElement candidate in mStore.DocumentElement.SelectNodes("people/person"))
				{
					if (string.Equals(candidate.GetAttribute("loginID"), userName, StringComparison.OrdinalIgnoreCase))
						person = candidate;
				}
				if (person == null || person.GetAttribute("password") != (password ?? ""))
					throw new ConnectionException("the user name or the password is not correct");
				if (person.GetAttribute("isActive") == "false")
					throw new ConnectionException("the account of \"" + userName + "\" is disabled");

				XmlElement sessions = Child(mStore.DocumentElement, "sessions");
				mSession = (XmlElement)sessions.AppendChild(mStore.CreateElement("session"));
				mSession.SetAttribute("key", NewKey());
				mSession.SetAttribute("ownerKey", person.GetAttribute("key"));
				mSession.SetAttribute("loginID", person.GetAttribute("loginID"));
				mSession.SetAttribute("machineName", Environment.MachineName);
				SetDate(mSession, "startDate", "startTimeZoneBias");
				mPerson = person;
				Save();

				XmlDocument reply = new XmlDocument();
				XmlElement login = reply.CreateElement("login");
				reply.AppendChild(login);
				login.SetAttribute("dbGUID", mStore.DocumentElement.GetAttribute("dbGUID"));
				login.SetAttribute("dbDescription", mStore.DocumentElement.GetAttribute("dbDescription"));
				login.SetAttribute("unannotatedCollectionKeys", "");
				login.AppendChild(reply.ImportNode(PersonData(person), true));
				login.AppendChild(reply.ImportNode(SessionData(mSession), true));
				return login;
			}
		}

		/// <summary>
		/// Performs the commands that are the children of commands, in order, within the given session.
		/// </summary>
		/// <returns>The results element: one child per command, named as the command.</returns>
		public XmlElement DoCommandList(string sessionKey, string configPath, short timeZoneBias, LogModes logModes, XmlElement commands)
		{
			lock (FileLock)
			{
				Load(configPath);
				mTimeZoneBias = timeZoneBias;
				mSession = sessionKey == null ? null : (XmlElement)mStore.DocumentElement.SelectSingleNode("sessions/session[@key='" + sessionKey + "']");
				if (mSession == null)
					throw new ConnectionException("the session #" + sessionKey + " is closed or unknown to the business tier");
				mPerson = (XmlElement)mStore.DocumentElement.SelectSingleNode("people/person[@key='" + mSession.GetAttribute("ownerKey") + "']");
				if (mPerson == null)
					throw new ConnectionException("the person of session #" + sessionKey + " no longer exists");

				XmlDocument reply = new XmlDocument();
				XmlElement results = reply.CreateElement("results");
				reply.AppendChild(results);
				bool failed = false;
				foreach (XmlNode node in commands.ChildNodes)
				{
					XmlElement command = node as XmlElement;
					if (command == null)
						continue;
					XmlElement result = (XmlElement)results.AppendChild(reply.CreateElement(command.LocalName));
					if (failed)
						continue;
					try
					{
						Perform(command, result);
					}
					catch (Exception ex)
					{
						while (result.HasChildNodes)
							result.RemoveChild(result.FirstChild);
						XmlElement error = (XmlElement)result.AppendChild(reply.CreateElement("error"));
						error.SetAttribute("description", ex.Message);
						failed = true;
					}
				}
				// A list with a failed command changes nothing: the file is written only when all succeeded.
				if (mChanged && !failed)
					Save();
				return results;
			}
		}

		/// <summary>
		/// Gets the public key with which a remote client encrypts passwords (base64 of a CSP blob).
		/// </summary>
		public static string GetPublicKey()
		{
			if (publicKey == null)
			{
				// the key pair stays with the business tier, which decrypts the passwords a client saves
				keyPair = new RSACryptoServiceProvider(1024);
				publicKey = Convert.ToBase64String(keyPair.ExportCspBlob(false));
			}
			return publicKey;
		}

		public void Dispose()
		{
			mStore = null;
			mSession = null;
			mPerson = null;
		}

		#region The file

		private void Load(string configPath)
		{
			mPath = StorePath(configPath);
			mStore = new XmlDocument();
			if (File.Exists(mPath))
			{
				mStore.Load(mPath);
				return;
			}
			using (Stream sample = typeof(ENSConnection).Assembly.GetManifestResourceStream("LanveTec.ENFramework.Server.SampleDatabase.xml"))
			{
				if (sample == null)
					throw new ConnectionException("the sample database is missing from " + typeof(ENSConnection).Assembly.GetName().Name);
				mStore.Load(sample);
			}
			mStore.DocumentElement.SetAttribute("dbGUID", Guid.NewGuid().ToString("B"));
			Save();
		}

		private static string StorePath(string configPath)
		{
			if (string.IsNullOrEmpty(configPath))
			{
				string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ENFramework");
				return Path.Combine(folder, "Notebook.xml");
			}
			if (Directory.Exists(configPath))
				return Path.Combine(configPath, "Notebook.xml");
			return Path.GetFullPath(configPath);
		}

		private void Save()
		{
			string folder = Path.GetDirectoryName(mPath);
			if (folder.Length > 0 && !Directory.Exists(folder))
				Directory.CreateDirectory(folder);
			string temporary = mPath + ".tmp";
			mStore.Save(temporary);
			if (File.Exists(mPath))
				File.Delete(mPath);
			File.Move(temporary, mPath);
			mChanged = false;
		}

		private string NewKey()
		{
			XmlElement root = mStore.DocumentElement;
			int next = int.Parse(root.GetAttribute("nextKey"), CultureInfo.InvariantCulture);
			root.SetAttribute("nextKey", (next + 1).ToString(CultureInfo.InvariantCulture));
			return next.ToString(CultureInfo.InvariantCulture);
		}

		private void SetDate(XmlElement element, string dateName, string biasName)
		{
			element.SetAttribute(dateName, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
			element.SetAttribute(biasName, mTimeZoneBias.ToString(CultureInfo.InvariantCulture));
		}

		#endregion

		#region Commands

		private void Perform(XmlElement command, XmlElement result)
		{
			switch (command.LocalName)
			{
				case "initialize": Initialize(command, result); break;
				case "getData": GetData(command, result); break;
				case "setData": SetData(command, result); break;
				case "create": Create(command, result); break;
				case "delete": Delete(command, result); break;
				case "duplicate": Duplicate(command, result); break;
				case "move": Move(command, result); break;
				case "count": Count(command, result); break;
				case "grab": Grab(command, result); break;
				case "release": Release(command, result); break;
				case "addSection": AddSection(command, result); break;
				case "removeSection": RemoveSection(command, result); break;
				case "moveSections": MoveSections(command, result); break;
				case "loadNotes": LoadNotes(command, result); break;
				case "saveNotes": SaveNotes(command, result); break;
				case "getHistory": GetHistory(command, result); break;
				case "commitTransition": EndTransition(command, result, true); break;
				case "rollbackTransition": EndTransition(command, result, false); break;
				case "setMaxAutosave": SetMaxAutosave(command, result); break;
				case "canModifyUser": CanModifyUser(command, result); break;
				case "ping": break;
				case "close": Close(command, result); break;
				case "logout": Logout(command, result); break;
				default: throw new InvalidOperationException("the business tier does not know the command \"" + command.LocalName + "\"");
			}
		}

		private void Initialize(XmlElement command, XmlElement result)
		{
			XmlElement root = mStore.DocumentElement;
			Append(result, Child(root, "globals"));
			XmlElement parameters = Add(result, "personParameters");
			foreach (XmlElement parameter in root.SelectNodes("personParameters[@personKey='" + mPerson.GetAttribute("key") + "']/personParameter"))
				Append(parameters, parameter);
			foreach (XmlElement type in root.SelectNodes("sectionType|collectionTypeCollection"))
				Append(result, Render(type, "initialize"));

			List<XmlElement> collections = new List<XmlElement>();
			XmlElement rootCollection = FindCollection("root");
			XmlElement home = FindCollection("home");
			if (rootCollection != null)
				collections.Add(rootCollection);
			if (home != null && home != rootCollection)
				collections.Add(home);
			// the client mirrors the tree below the home collection: it gets all of it, with the
			// references that place it
			for (int i = collections.IndexOf(home); home != null && i < collections.Count; i++)
			{
				foreach (XmlElement reference in ChildReferences(collections[i]))
				{
					Append(result, Render(reference, "initialize"));
					XmlElement child = FindCollection(reference.GetAttribute("targetKey"));
					if (child != null && !collections.Contains(child))
						collections.Add(child);
				}
			}
			XmlElement offline = (XmlElement)command.SelectSingleNode("offline");
			foreach (XmlElement collection in collections)
			{
				// a collection the client has cached, changed since: the client fetches it again
				XmlElement cached = offline == null ? null : (XmlElement)offline.SelectSingleNode("*[@key='" + collection.GetAttribute("key") + "']");
				if (cached != null && cached.GetAttribute("action") != LastActionKey(collection))
					((XmlElement)result.AppendChild(result.OwnerDocument.CreateElement(collection.LocalName))).SetAttribute("online", collection.GetAttribute("key"));
				else
					Append(result, Render(collection, "initialize"));
			}
			XmlElement homeParents = Add(result, "homeParents");
			if (home != null)
			{
				foreach (XmlElement reference in root.SelectNodes("reference[@targetKey='" + home.GetAttribute("key") + "']"))
				{
					Append(homeParents, Render(reference, "initialize"));
					XmlElement parent = FindCollection(reference.GetAttribute("collectionKey"));
					if (parent != null)
						Append(homeParents, Render(parent, "initialize"));
				}
			}
		}

		private void GetData(XmlElement command, XmlElement result)
		{
			string depth = command.HasAttribute("depth") ? command.GetAttribute("depth") : "initialize";
			foreach (XmlElement path in Elements(command))
			{
				foreach (XmlElement found in Resolve(path, false))
					Append(result, Render(found, depth));
			}
		}

		private void SetData(XmlElement command, XmlElement result)
		{
			XmlElement path = FirstElement(command.SelectSingleNode("object"));
			XmlElement data = FirstElement(command.SelectSingleNode("data"));
			if (path == null || data == null)
				throw new ArgumentException("the setData command names no object or no data");
			List<XmlElement> targets = Resolve(path, path.LocalName == "nodePath");
			if (targets.Count == 0 && path.LocalName == "parameter" && path.HasAttribute("name"))
			{
				// a system parameter is set by name: the first setting creates it
				XmlElement parameter = mStore.CreateElement("parameter");
				parameter.SetAttribute("name", path.GetAttribute("name"));
				targets.Add(parameter);
				CheckWritable(parameter);
				Child(mStore.DocumentElement, "globals").AppendChild(parameter);
			}
			if (targets.Count != 1)
				throw new InvalidOperationException("the object to save was not found: " + path.OuterXml);
			XmlElement target = targets[0];
			// a collection type's configuration is kept in the collectionType element of its collection
			if (target.LocalName == "collectionTypeCollection" && data.LocalName == "collectionType")
				target = Child(target, "collectionType");
			CheckWritable(target);
			if (target.LocalName == "person" && data.HasAttribute("password"))
			{
				GetPublicKey();
				data.SetAttribute("password", System.Text.Encoding.Unicode.GetString(keyPair.Decrypt(Convert.FromBase64String(data.GetAttribute("password")), false)));
			}
			// a section's cell (an object, named by its field's key) is saved as a change of its section
			XmlElement section = target.LocalName == "object" ? (XmlElement)target.ParentNode : target;
			XmlElement before = (XmlElement)section.CloneNode(true);
			string oldPosition = target.GetAttribute("position");
			Merge(target, data);
			// an annotation added to a version is dated when it is saved, as that of a new version is
			if (target.LocalName == "transition" && target.SelectSingleNode("annotation") != null && !target.HasAttribute("annotationDate"))
				SetDate(target, "annotationDate", "annotationTimeZoneBias");
			// a box saved at another position moves there among its sibling boxes
			if (target.LocalName == "box" && data.HasAttribute("position") && data.GetAttribute("position") != oldPosition)
			{
				Place(target, int.Parse(data.GetAttribute("position")));
				Renumber((XmlElement)target.ParentNode, "box");
			}
			if (section.LocalName == "section")
			{
				MarkChangedCells(before, section);
				RecordSection(section, "saved");
			}
			Append(result, Render(target, "initialize"));
			mChanged = true;
		}

		private void Create(XmlElement command, XmlElement result)
		{
			string type = command.GetAttribute("type");
			XmlElement data = (XmlElement)command.SelectSingleNode("data");
			XmlElement containerPath = FirstElement(command.SelectSingleNode("container"));
			XmlElement container = null;
			if (containerPath != null)
			{
				List<XmlElement> found = Resolve(containerPath, false);
				if (found.Count != 1)
					throw new InvalidOperationException("the container of the new " + type + " was not found");
				container = found[0];
				CheckWritable(container);
			}
			XmlElement created;
			switch (type)
			{
				case "collection":
				case "collectionType":
				case "collectionTypeCollection":
				case "sectionType":
					{
						created = CreateCollection(type == "collectionType" ? "collectionTypeCollection" : type, data);
						XmlElement reference = null;
						if (container != null && container.ParentNode == mStore.DocumentElement)
							reference = NewReference(container, created, data == null ? "" : data.GetAttribute("name"), -1);
						Append(result, Render(created, "initialize"));
						if (reference != null)
							Append(result, Render(reference, "initialize"));
					}
					break;
				case "reference":
					{
						XmlElement target = FindCollection(data.GetAttribute("targetKey"));
						if (target == null)
							throw new InvalidOperationException("the collection #" + data.GetAttribute("targetKey") + " does not exist");
						int position = data.HasAttribute("position") ? int.Parse(data.GetAttribute("position")) : -1;
						created = NewReference(container, target, data.GetAttribute("name"), position);
						Append(result, Render(created, "initialize"));
					}
					break;
				case "version":
				case "beginTransition":
					created = NewTransition(container, data, type == "beginTransition");
					Append(result, Render(created, "initialize"));
					break;
				case "section":
					created = NewSection(container, data);
					Append(result, Render(created, "initialize"));
					break;
				default:
					{
						XmlElement parent = container ?? Child(mStore.DocumentElement, "globals");
						if (parent.LocalName == "collectionTypeCollection")
							parent = Child(parent, "collectionType");
						created = (XmlElement)parent.AppendChild(mStore.CreateElement(type));
						created.SetAttribute("key", NewKey());
						if (data != null)
						{
							foreach (XmlAttribute attribute in data.Attributes)
								if (attribute.Name != "position")
									created.SetAttribute(attribute.Name, attribute.Value);
							foreach (XmlElement child in Elements(data))
								created.AppendChild(mStore.ImportNode(child, true));
							if (data.HasAttribute("position"))
								Place(created, int.Parse(data.GetAttribute("position")));
						}
						// the new object comes last among its kind, unless the data placed it
						Renumber(parent, type);
						Append(result, Render(created, "initialize"));
					}
					break;
			}
			mChanged = true;
		}

		private void Delete(XmlElement command, XmlElement result)
		{
			XmlElement path = FirstElement(command.SelectSingleNode("object"));
			foreach (XmlElement target in Resolve(path, false))
			{
				CheckWritable(target);
				string key = target.GetAttribute("key");
				switch (target.LocalName)
				{
					case "collection":
					case "collectionTypeCollection":
					case "sectionType":
						foreach (XmlElement reference in mStore.DocumentElement.SelectNodes("reference[@targetKey='" + key + "' or @collectionKey='" + key + "']"))
							RemoveReference(reference);
						target.ParentNode.RemoveChild(target);
						break;
					case "reference":
						RemoveReference(target);
						break;
					case "section":
						RecordSection(target, "deleted");
						XmlElement parent = (XmlElement)target.ParentNode;
						parent.RemoveChild(target);
						Renumber(parent, "section");
						break;
					default:
						XmlElement container = (XmlElement)target.ParentNode;
						container.RemoveChild(target);
						// the objects that followed a removed ordered object move up
						if (target.HasAttribute("position"))
							Renumber(container, target.LocalName);
						break;
				}
			}
			mChanged = true;
		}

		private void Duplicate(XmlElement command, XmlElement result)
		{
			List<XmlElement> sources = Resolve(FirstElement(command.SelectSingleNode("source")), false);
			if (sources.Count != 1)
				throw new InvalidOperationException("the object to duplicate was not found");
			XmlElement source = sources[0];
			if (source.LocalName == "reference")
				source = FindCollection(source.GetAttribute("targetKey"));
			XmlElement container = null;
			XmlElement containerPath = FirstElement(command.SelectSingleNode("container"));
			if (containerPath != null)
				container = Resolve(containerPath, false)[0];
			XmlElement data = (XmlElement)command.SelectSingleNode("data");
			// the collection's own element whole (its type, sections and grants); its child references are not copied
			XmlElement copy = (XmlElement)source.CloneNode(true);
			foreach (XmlElement keyed in copy.SelectNodes("descendant-or-self::*[@key][not(self::collectionType or self::sectionType or self::field or self::fieldType or self::owner or self::annotator or self::transitionType)]"))
				keyed.SetAttribute("key", NewKey());
			foreach (XmlElement old in copy.SelectNodes("transition|sectionHistory|noteSections"))
				copy.RemoveChild(old);
			copy.RemoveAttribute("lockOwnerKey");
			copy.RemoveAttribute("lockSessionKey");
			if (data != null)
			{
				if (data.HasAttribute("ownerKey"))
					copy.SetAttribute("ownerKey", data.GetAttribute("ownerKey"));
				XmlElement newData = FirstElement(data);
				if (newData != null && newData.HasAttribute("name"))
					copy.SetAttribute("name", newData.GetAttribute("name"));
				if (newData != null && newData.HasAttribute("isTemplate"))
					copy.SetAttribute("isTemplate", newData.GetAttribute("isTemplate"));
			}
			// a copy placed beside its original is named as its copy
			if (container != null && References(container.GetAttribute("key")).Exists(delegate (XmlElement r) { return ReferenceName(r) == copy.GetAttribute("name"); }))
				copy.SetAttribute("name", copy.GetAttribute("name") + " copy");
			mStore.DocumentElement.InsertAfter(copy, source);
			NewFirstVersion(copy);
			if (container != null)
				Append(result, Render(NewReference(container, copy, copy.GetAttribute("name"), -1), "initialize"));
			else
				Append(result, Render(copy, "initialize"));
			mChanged = true;
		}

		private void Move(XmlElement command, XmlElement result)
		{
			List<XmlElement> targets = Resolve(FirstElement(command.SelectSingleNode("object")), false);
			if (targets.Count != 1)
				throw new InvalidOperationException("the object to move was not found");
			XmlElement target = targets[0];
			string position = command.GetAttribute("position");
			XmlElement relativePath = FirstElement(command.SelectSingleNode("relativeTo"));
			XmlElement containerPath = FirstElement(command.SelectSingleNode("container"));
			List<XmlElement> siblings;
			if (target.LocalName == "reference")
			{
				if (containerPath != null)
				{
					XmlElement container = Resolve(containerPath, false)[0];
					if (container.GetAttribute("key") != target.GetAttribute("collectionKey"))
					{
						string oldContainer = target.GetAttribute("collectionKey");
						target.SetAttribute("collectionKey", container.GetAttribute("key"));
						target.SetAttribute("position", "1000000");
						Renumber(References(oldContainer));
					}
				}
				siblings = References(target.GetAttribute("collectionKey"));
			}
			else
			{
				siblings = new List<XmlElement>();
				foreach (XmlElement sibling in ((XmlElement)target.ParentNode).SelectNodes(target.LocalName))
					siblings.Add(sibling);
			}
			int index = siblings.IndexOf(target);
			siblings.RemoveAt(index);
			if (relativePath != null)
			{
				XmlElement relative = Resolve(relativePath, false)[0];
				int relativeIndex = siblings.IndexOf(relative);
				index = position == "after" ? relativeIndex + 1 : relativeIndex;
			}
			else if (position == "toward end")
				index = Math.Min(index + 1, siblings.Count);
			else if (position == "toward beginning")
				index = Math.Max(index - 1, 0);
			else if (position == "end" || position.Length == 0)
				index = siblings.Count;
			else
				index = Math.Min(Math.Max(int.Parse(position) - 1, 0), siblings.Count);
			siblings.Insert(index, target);
			if (target.LocalName != "reference")
			{
				XmlElement parent = (XmlElement)target.ParentNode;
				foreach (XmlElement sibling in siblings)
					parent.AppendChild(sibling);
			}
			Renumber(siblings);
			result.SetAttribute("position", (index + 1).ToString(CultureInfo.InvariantCulture));
			mChanged = true;
		}

		private void Count(XmlElement command, XmlElement result)
		{
			string source = command.GetAttribute("source");
			XmlElement containerPath = FirstElement(command.SelectSingleNode("container"));
			int count;
			if (containerPath == null)
				count = mStore.DocumentElement.SelectNodes("//" + source).Count;
			else
			{
				count = 0;
				foreach (XmlElement container in Resolve(containerPath, false))
					count += source == "childReference" ? ChildReferences(container).Count : container.SelectNodes(source).Count;
			}
			result.SetAttribute("count", count.ToString(CultureInfo.InvariantCulture));
		}

		private void Grab(XmlElement command, XmlElement result)
		{
			XmlElement collection = TargetCollection(command);
			string sessionKey = mSession.GetAttribute("key");
			string holder = collection.GetAttribute("lockSessionKey");
			if (holder.Length > 0 && holder != "0" && holder != sessionKey && mStore.DocumentElement.SelectSingleNode("sessions/session[@key='" + holder + "']") != null)
			{
				XmlElement owner = (XmlElement)mStore.DocumentElement.SelectSingleNode("people/person[@key='" + collection.GetAttribute("lockOwnerKey") + "']");
				result.SetAttribute("sessionKey", holder);
				result.SetAttribute("ownerKey", collection.GetAttribute("lockOwnerKey"));
				result.SetAttribute("ownerName", owner == null ? "" : owner.GetAttribute("name"));
				return;
			}
			if (PrivilegeOf(collection) < PrivilegeLevel.READ_WRITE)
				throw new UnauthorizedAccessException("you may not change the collection \"" + collection.GetAttribute("name") + "\"");
			collection.SetAttribute("lockSessionKey", sessionKey);
			collection.SetAttribute("lockOwnerKey", mPerson.GetAttribute("key"));
			result.SetAttribute("sessionKey", sessionKey);
			result.SetAttribute("ownerKey", mPerson.GetAttribute("key"));
			result.SetAttribute("ownerName", mPerson.GetAttribute("name"));
			mChanged = true;
		}

		private void Release(XmlElement command, XmlElement result)
		{
			XmlElement collection = TargetCollection(command);
			if (collection.GetAttribute("lockSessionKey") == mSession.GetAttribute("key"))
			{
				collection.RemoveAttribute("lockSessionKey");
				collection.RemoveAttribute("lockOwnerKey");
				mChanged = true;
			}
			result.SetAttribute("key", collection.GetAttribute("key"));
		}

		private void AddSection(XmlElement command, XmlElement result)
		{
			XmlElement inbox = TargetObject(command);
			XmlElement source = FirstElement(command.SelectSingleNode("source"));
			if (source == null)
				throw new ArgumentException("the addSection command holds no section");
			XmlElement sections = Child(inbox, "sections");
			XmlElement section = (XmlElement)sections.AppendChild(mStore.ImportNode(source, true));
			string key = NewKey();
			section.SetAttribute("key", key);
			Renumber(sections, "section");
			result.SetAttribute("sectionKey", key);
			mChanged = true;
		}

		private void RemoveSection(XmlElement command, XmlElement result)
		{
			XmlElement inbox = TargetObject(command);
			XmlElement sections = Child(inbox, "sections");
			XmlElement section = (XmlElement)sections.SelectSingleNode("section[@key='" + command.GetAttribute("sectionKey") + "']");
			if (section == null)
				throw new InvalidOperationException("the in box holds no section #" + command.GetAttribute("sectionKey"));
			sections.RemoveChild(section);
			Renumber(sections, "section");
			mChanged = true;
		}

		private void MoveSections(XmlElement command, XmlElement result)
		{
			XmlElement sectionSet = TargetObject(command);
			CheckWritable(sectionSet);
			foreach (XmlElement moved in command.SelectNodes("section"))
			{
				XmlElement section = (XmlElement)sectionSet.SelectSingleNode("section[@key='" + moved.GetAttribute("key") + "']");
				if (section != null)
					section.SetAttribute("position", moved.GetAttribute("position"));
			}
			List<XmlElement> sections = new List<XmlElement>();
			foreach (XmlElement section in sectionSet.SelectNodes("section"))
				sections.Add(section);
			sections.Sort(delegate (XmlElement a, XmlElement b) { return Position(a).CompareTo(Position(b)); });
			foreach (XmlElement section in sections)
				sectionSet.AppendChild(section);
			Renumber(sectionSet, "section");
			mChanged = true;
		}

		private void LoadNotes(XmlElement command, XmlElement result)
		{
			XmlElement collection = TargetCollection(command);
			XmlElement notes = (XmlElement)collection.SelectSingleNode("noteSections");
			if (notes != null)
			{
				foreach (XmlElement section in notes.SelectNodes("section"))
					Append(result, section);
			}
			// the answer tells how many sections have notes, as the client reads when it has not counted them yet
			result.SetAttribute("noteSectionCount", (notes == null ? 0 : notes.SelectNodes("section").Count).ToString(CultureInfo.InvariantCulture));
		}

		private void SaveNotes(XmlElement command, XmlElement result)
		{
			XmlElement section = TargetObject(command);
			XmlElement collection = OwningCollection(section);
			XmlElement notes = Child(collection, "noteSections");
			XmlElement old = (XmlElement)notes.SelectSingleNode("section[@sectionKey='" + section.GetAttribute("key") + "']");
			if (old != null)
				notes.RemoveChild(old);
			XmlElement given = (XmlElement)command.SelectSingleNode("section");
			if (given != null && given.SelectNodes("notes/*").Count > 0)
			{
				XmlElement stored = (XmlElement)notes.AppendChild(mStore.ImportNode(given, true));
				stored.SetAttribute("sectionKey", section.GetAttribute("key"));
			}
			collection.SetAttribute("noteSectionCount", notes.SelectNodes("section").Count.ToString(CultureInfo.InvariantCulture));
			mChanged = true;
		}

		private void GetHistory(XmlElement command, XmlElement result)
		{
			XmlElement target = TargetObject(command);
			XmlElement collection = OwningCollection(target);
			string key = target.GetAttribute("key");
			XmlNodeList entries = target.LocalName == "section"
				? collection.SelectNodes("sectionHistory/version[section/@key='" + key + "']")
				: collection.SelectNodes("sectionHistory/version");
			foreach (XmlElement entry in entries)
				Append(result, entry);
		}

		private void EndTransition(XmlElement command, XmlElement result, bool commit)
		{
			XmlElement collection = TargetCollection(command);
			XmlElement given = (XmlElement)command.SelectSingleNode("*[not(self::object)]");
			XmlElement transition = given == null ? null : (XmlElement)collection.SelectSingleNode("transition[@key='" + given.GetAttribute("key") + "']");
			if (transition == null)
				transition = (XmlElement)collection.SelectSingleNode("transition[@pending='true'][last()]");
			if (transition == null)
				throw new InvalidOperationException("the collection \"" + collection.GetAttribute("name") + "\" has no transition in progress");
			if (commit)
			{
				transition.RemoveAttribute("pending");
				XmlElement type = (XmlElement)mStore.DocumentElement.SelectSingleNode("collectionTypeCollection/collectionType/state/transitionType[@key='" + ChildAttribute(transition, "transitionType", "key") + "']");
				if (type != null && type.SelectSingleNode("targetState") != null)
					collection.SetAttribute("stateKey", ChildAttribute(type, "targetState", "key"));
				Append(result, Render(transition, "initialize"));
			}
			else
				collection.RemoveChild(transition);
			mChanged = true;
		}

		private void SetMaxAutosave(XmlElement command, XmlElement result)
		{
			XmlElement collection = TargetCollection(command);
			collection.SetAttribute("maxAutosaveInterval", command.GetAttribute("maxAutosaveInterval"));
			mChanged = true;
		}

		private void CanModifyUser(XmlElement command, XmlElement result)
		{
			XmlElement person = (XmlElement)command.SelectSingleNode("person");
			bool may = mPerson.GetAttribute("isAdministrator") == "true" || (person != null && person.GetAttribute("key") == mPerson.GetAttribute("key"));
			result.SetAttribute("canModifyUserName", may ? "true" : "false");
			result.SetAttribute("canModifyPassword", may ? "true" : "false");
		}

		private void Close(XmlElement command, XmlElement result)
		{
			XmlElement given = (XmlElement)command.SelectSingleNode("object/session");
			string key = given == null ? mSession.GetAttribute("key") : given.GetAttribute("key");
			XmlElement session = (XmlElement)mStore.DocumentElement.SelectSingleNode("sessions/session[@key='" + key + "']");
			if (session != null)
			{
				if (session.GetAttribute("ownerKey") != mPerson.GetAttribute("key") && mPerson.GetAttribute("isAdministrator") != "true")
					throw new UnauthorizedAccessException("you may not end the session #" + key + " of another person");
				EndSession(session);
			}
			Add(result, "success");
			mChanged = true;
		}

		private void Logout(XmlElement command, XmlElement result)
		{
			XmlElement root = mStore.DocumentElement;
			string personKey = mPerson.GetAttribute("key");
			XmlElement parameters = (XmlElement)root.SelectSingleNode("personParameters[@personKey='" + personKey + "']");
			if (parameters == null)
			{
				parameters = (XmlElement)root.AppendChild(mStore.CreateElement("personParameters"));
				parameters.SetAttribute("personKey", personKey);
			}
			foreach (XmlElement given in command.SelectNodes("personParameter"))
			{
				XmlElement old = (XmlElement)parameters.SelectSingleNode("personParameter[@name='" + given.GetAttribute("name") + "']");
				if (old != null)
					parameters.RemoveChild(old);
				parameters.AppendChild(mStore.ImportNode(given, true));
			}
			EndSession(mSession);
			Add(result, "success");
			mChanged = true;
		}

		private void EndSession(XmlElement session)
		{
			string key = session.GetAttribute("key");
			foreach (XmlElement locked in mStore.DocumentElement.SelectNodes("*[@lockSessionKey='" + key + "']"))
			{
				locked.RemoveAttribute("lockSessionKey");
				locked.RemoveAttribute("lockOwnerKey");
			}
			session.ParentNode.RemoveChild(session);
		}

		#endregion

		#region Changes

		private XmlElement CreateCollection(string nodeName, XmlElement data)
		{
			XmlElement created = mStore.CreateElement(nodeName);
			created.SetAttribute("key", NewKey());
			created.SetAttribute("name", "New " + (nodeName == "collection" ? "Collection" : nodeName == "sectionType" ? "Section Type" : "Collection Type"));
			created.SetAttribute("ownerKey", mPerson.GetAttribute("key"));
			created.SetAttribute("isTemplate", "false");
			created.SetAttribute("inheritsSecurity", "true");
			created.SetAttribute("isActive", "true");
			if (data != null)
			{
				if (data.SelectSingleNode(nodeName) is XmlElement)
					Merge(created, (XmlElement)data.SelectSingleNode(nodeName));
				foreach (XmlAttribute attribute in data.Attributes)
					if (attribute.Name != "position")
						created.SetAttribute(attribute.Name, attribute.Value);
				foreach (XmlElement child in Elements(data))
					if (child.LocalName != nodeName && child.LocalName != "path")
						created.AppendChild(mStore.ImportNode(child, true));
				created.SetAttribute("key", created.GetAttribute("key"));
			}
			created.RemoveAttribute("offlineKey");
			// an imported or reconciled collection names its type too; the client's create command gives the type's key, which stands
			if (nodeName == "collection")
				foreach (XmlElement named in created.SelectNodes("collectionType[following-sibling::collectionType]"))
					created.RemoveChild(named);
			if (nodeName == "collection" && created.SelectSingleNode("collectionType") == null)
				throw new ArgumentException("a new collection needs a collection type");
			if (created.SelectSingleNode("sectionSetView") == null)
				created.AppendChild(mStore.CreateElement("sectionSetView"));
			if (nodeName == "collectionTypeCollection" && created.SelectSingleNode("collectionType") == null)
				created.AppendChild(mStore.CreateElement("collectionType"));
			foreach (XmlElement section in created.SelectNodes("sectionSetView/section"))
				section.SetAttribute("key", NewKey());
			if (nodeName == "sectionType" && created.SelectSingleNode("form") == null)
			{
				// a new section type is kept as the sample's are: its collection holds its default section; it has a form of one box
				XmlElement sections = (XmlElement)Child(created, "collection").AppendChild(created.SelectSingleNode("sectionSetView"));
				if (sections.SelectSingleNode("section") == null)
				{
					XmlElement section = Add(sections, "section");
					section.SetAttribute("key", NewKey());
					section.SetAttribute("name", created.GetAttribute("name"));
					section.SetAttribute("position", "1");
					section.SetAttribute("active", "true");
					Add(section, "sectionType").SetAttribute("key", created.GetAttribute("key"));
				}
				XmlElement form = Add(created, "form");
				form.SetAttribute("key", NewKey());
				form.SetAttribute("name", "Form");
				form.SetAttribute("position", "1");
				XmlElement box = Add(form, "box");
				box.SetAttribute("key", NewKey());
				box.SetAttribute("name", created.GetAttribute("name"));
				box.SetAttribute("position", "1");
				box.SetAttribute("orientation", "vertical");
			}
			mStore.DocumentElement.AppendChild(created);
			NewFirstVersion(created);
			return created;
		}

		/// <summary>
		/// Gives a new collection its first version, "Created", in which its section history records its sections
		/// created (an answer names that version as each section's versionCreated).
		/// </summary>
		private void NewFirstVersion(XmlElement collection)
		{
			NewTransition(collection, null, false).SetAttribute("name", "Created");
			foreach (XmlElement section in collection.SelectNodes("sectionSetView/section"))
			{
				foreach (XmlNode old in section.SelectNodes("versionCreated"))
					section.RemoveChild(old);
				RecordSection(section, "created");
			}
		}

		private XmlElement NewReference(XmlElement container, XmlElement target, string name, int position)
		{
			if (container == null || container.ParentNode != mStore.DocumentElement)
				throw new ArgumentException("a reference must be created within a collection");
			XmlElement reference = mStore.CreateElement("reference");
			reference.SetAttribute("key", NewKey());
			reference.SetAttribute("collectionKey", container.GetAttribute("key"));
			reference.SetAttribute("targetKey", target.GetAttribute("key"));
			if (!string.IsNullOrEmpty(name) && name != target.GetAttribute("name"))
				reference.SetAttribute("name", name);
			List<XmlElement> siblings = References(container.GetAttribute("key"));
			reference.SetAttribute("position", "1000000");
			mStore.DocumentElement.AppendChild(reference);
			if (position > 0 && position <= siblings.Count)
				siblings.Insert(position - 1, reference);
			else
				siblings.Add(reference);
			Renumber(siblings);
			return reference;
		}

		private void RemoveReference(XmlElement reference)
		{
			string container = reference.GetAttribute("collectionKey");
			reference.ParentNode.RemoveChild(reference);
			Renumber(References(container));
		}

		private XmlElement NewTransition(XmlElement collection, XmlElement data, bool pending)
		{
			if (collection == null)
				throw new ArgumentException("a version needs its collection");
			XmlElement transition = mStore.CreateElement("transition");
			transition.SetAttribute("key", NewKey());
			transition.SetAttribute("name", pending ? "Transition" : "Version");
			SetDate(transition, "actionDate", "actionTimeZoneBias");
			if (pending)
				transition.SetAttribute("pending", "true");
			XmlElement owner = (XmlElement)transition.AppendChild(mStore.CreateElement("owner"));
			owner.SetAttribute("key", mPerson.GetAttribute("key"));
			owner.SetAttribute("name", mPerson.GetAttribute("name"));
			string annotation = "";
			if (data != null)
			{
				annotation = data.HasAttribute("annotation") ? data.GetAttribute("annotation") : NodeText(data.SelectSingleNode("annotation"));
				transition.SetAttribute("annotationRequired", data.GetAttribute("annotationRequired") == "true" ? "true" : "false");
				XmlElement type = (XmlElement)data.SelectSingleNode("transitionType");
				if (type != null)
				{
					transition.AppendChild(mStore.ImportNode(type, true));
					XmlElement stored = (XmlElement)mStore.DocumentElement.SelectSingleNode("collectionTypeCollection/collectionType/state/transitionType[@key='" + type.GetAttribute("key") + "']");
					if (stored != null)
						transition.SetAttribute("name", stored.GetAttribute("name"));
				}
			}
			if (annotation.Length > 0)
			{
				SetDate(transition, "annotationDate", "annotationTimeZoneBias");
				transition.AppendChild(mStore.CreateElement("annotation")).InnerText = annotation;
				XmlElement annotator = (XmlElement)transition.AppendChild(mStore.CreateElement("annotator"));
				annotator.SetAttribute("key", mPerson.GetAttribute("key"));
			}
			XmlNode last = collection.SelectSingleNode("transition[last()]");
			if (last != null)
				collection.InsertAfter(transition, last);
			else
				collection.AppendChild(transition);
			return transition;
		}

		private XmlElement NewSection(XmlElement sectionSet, XmlElement data)
		{
			if (sectionSet == null)
				throw new ArgumentException("a section needs its section set");
			XmlElement section = mStore.CreateElement("section");
			section.SetAttribute("key", NewKey());
			int position = -1;
			if (data != null)
			{
				foreach (XmlAttribute attribute in data.Attributes)
					section.SetAttribute(attribute.Name, attribute.Value);
				section.SetAttribute("key", section.GetAttribute("key"));
				foreach (XmlElement child in Elements(data))
					section.AppendChild(mStore.ImportNode(child, true));
				if (data.HasAttribute("position"))
					position = int.Parse(data.GetAttribute("position"));
			}
			section.SetAttribute("active", section.HasAttribute("active") ? section.GetAttribute("active") : "true");
			// the section was created in the collection's latest version
			XmlElement collection = OwningCollection(sectionSet);
			XmlElement latest = collection == null ? null : (XmlElement)collection.SelectSingleNode("transition[not(@pending)][last()]");
			if (latest != null && section.SelectSingleNode("versionCreated") == null)
				((XmlElement)section.AppendChild(mStore.CreateElement("versionCreated"))).SetAttribute("key", latest.GetAttribute("key"));
			sectionSet.AppendChild(section);
			if (position > 0)
				Place(section, position);
			Renumber(sectionSet, "section");
			RecordSection(section, "created");
			return section;
		}

		/// <summary>
		/// Gives each cell of a saved section the versions of its cell before the save, and the
		/// collection's latest version too when the cell's content changed.
		/// </summary>
		private void MarkChangedCells(XmlElement before, XmlElement section)
		{
			XmlElement collection = OwningCollection(section);
			XmlElement latest = collection == null ? null : (XmlElement)collection.SelectSingleNode("transition[not(@pending)][last()]");
			foreach (XmlElement cell in section.SelectNodes("object"))
			{
				XmlElement old = null;
				foreach (XmlElement candidate in before.SelectNodes("object"))
				{
					if (ChildAttribute(candidate, "field", "key") == ChildAttribute(cell, "field", "key") && ChildAttribute(candidate, "field", "name") == ChildAttribute(cell, "field", "name"))
						old = candidate;
				}
				List<string> versions = new List<string>();
				if (old != null)
				{
					foreach (XmlElement version in old.SelectNodes("version"))
						versions.Add(version.GetAttribute("key"));
				}
				foreach (XmlElement version in cell.SelectNodes("version"))
				{
					if (!versions.Contains(version.GetAttribute("key")))
						versions.Add(version.GetAttribute("key"));
					cell.RemoveChild(version);
				}
				if (latest != null && !versions.Contains(latest.GetAttribute("key")) && (old == null || Content(old) != Content(cell)))
					versions.Add(latest.GetAttribute("key"));
				foreach (string key in versions)
					((XmlElement)cell.AppendChild(mStore.CreateElement("version"))).SetAttribute("key", key);
			}
		}

		private static string Content(XmlElement cell)
		{
			string content = "";
			foreach (XmlElement child in Elements(cell))
			{
				if (child.LocalName != "field" && child.LocalName != "version")
					content += child.OuterXml;
			}
			return content;
		}

		/// <summary>
		/// Keeps a copy of a section as it is now in its collection's history, under the latest version.
		/// </summary>
		private void RecordSection(XmlElement section, string change)
		{
			XmlElement collection = OwningCollection(section);
			if (collection == null)
				return;
			XmlElement history = Child(collection, "sectionHistory");
			XmlElement version = (XmlElement)history.AppendChild(mStore.CreateElement("version"));
			XmlElement transition = (XmlElement)collection.SelectSingleNode("transition[not(@pending)][last()]");
			if (transition != null)
				version.SetAttribute("versionKey", transition.GetAttribute("key"));
			version.SetAttribute("change", change);
			version.SetAttribute("personKey", mPerson.GetAttribute("key"));
			version.SetAttribute("personName", mPerson.GetAttribute("name"));
			SetDate(version, "date", "timeZoneBias");
			version.AppendChild(section.CloneNode(true));
		}

		/// <summary>
		/// Copies the attributes of data onto target, and replaces target's children of each name that data holds.
		/// </summary>
		private void Merge(XmlElement target, XmlElement data)
		{
			foreach (XmlAttribute attribute in data.Attributes)
			{
				if (attribute.Name != "key" && attribute.Name != "offline")
					target.SetAttribute(attribute.Name, attribute.Value);
			}
			Dictionary<string, bool> replaced = new Dictionary<string, bool>();
			foreach (XmlElement child in Elements(data))
			{
				if (!replaced.ContainsKey(child.LocalName))
				{
					replaced[child.LocalName] = true;
					foreach (XmlNode old in target.SelectNodes(child.LocalName))
						target.RemoveChild(old);
				}
				target.AppendChild(mStore.ImportNode(child, true));
			}
		}

		private void CheckWritable(XmlElement target)
		{
			XmlElement collection = OwningCollection(target);
			if (collection == null)
			{
				if (target.LocalName != "nodePath" && mPerson.GetAttribute("isAdministrator") != "true" && target != mPerson)
					throw new UnauthorizedAccessException("only an administrator may change the " + target.LocalName + " \"" + target.GetAttribute("name") + "\"");
				return;
			}
			if (PrivilegeOf(collection) < PrivilegeLevel.READ_WRITE)
				throw new UnauthorizedAccessException("you may not change the " + target.LocalName + " \"" + target.GetAttribute("name") + "\"");
			string holder = collection.GetAttribute("lockSessionKey");
			if (holder.Length > 0 && holder != mSession.GetAttribute("key") && mStore.DocumentElement.SelectSingleNode("sessions/session[@key='" + holder + "']") != null)
				throw new InvalidOperationException("the collection \"" + collection.GetAttribute("name") + "\" is in use in session #" + holder);
		}

		#endregion

		#region Paths

		/// <summary>
		/// Finds the stored elements that a path names.
		/// </summary>
		private List<XmlElement> Resolve(XmlElement path, bool createNodePath)
		{
			List<XmlElement> current = ResolveTop(path, createNodePath);
			XmlElement step = NextStep(path);
			while (step != null)
			{
				List<XmlElement> next = new List<XmlElement>();
				foreach (XmlElement context in current)
					next.AddRange(Select(ChildCandidates(context, step.LocalName), step));
				current = next;
				step = NextStep(step);
			}
			return current;
		}

		private List<XmlElement> ResolveTop(XmlElement step, bool createNodePath)
		{
			XmlElement root = mStore.DocumentElement;
			string name = step.LocalName;
			switch (name)
			{
				case "collection":
				case "collectionTypeCollection":
				case "collectionType":
				case "sectionType":
					if (step.HasAttribute("key"))
					{
						List<XmlElement> one = new List<XmlElement>();
						XmlElement found = FindCollection(step.GetAttribute("key"));
						if (found == null)
							throw new InvalidOperationException("the " + name + " #" + step.GetAttribute("key") + " does not exist");
						one.Add(found);
						return one;
					}
					return Select(root.SelectNodes(name == "collectionType" ? "collectionTypeCollection" : name), step);
				case "reference":
				case "nodePath":
					{
						XmlElement parent = name == "nodePath" ? Child(mPerson, "nodePaths") : root;
						List<XmlElement> found = Select(parent.SelectNodes(name), step);
						if (found.Count == 0 && createNodePath && step.HasAttribute("key"))
						{
							XmlElement created = (XmlElement)parent.AppendChild(mStore.CreateElement("nodePath"));
							created.SetAttribute("key", step.GetAttribute("key"));
							found.Add(created);
						}
						return found;
					}
				case "person":
					return Select(root.SelectNodes("people/person"), step);
				case "session":
				case "openSession":
					return Select(root.SelectNodes("sessions/session"), step);
				case "login":
					{
						List<XmlElement> one = new List<XmlElement>();
						one.Add(Child(Child(root, "globals"), "login"));
						return one;
					}
				default:
					{
						List<XmlElement> found = Select(Child(root, "globals").SelectNodes(name), step);
						if (found.Count == 0 && step.HasAttribute("key"))
							found = Select(root.SelectNodes("//" + name + "[@key='" + step.GetAttribute("key") + "']"), step);
						if (found.Count == 0 && step.HasAttribute("key"))
							throw new InvalidOperationException("the " + name + " #" + step.GetAttribute("key") + " does not exist");
						return found;
					}
			}
		}

		private XmlNodeList ChildCandidates(XmlElement context, string name)
		{
			switch (name)
			{
				case "childReference":
					return mStore.DocumentElement.SelectNodes("reference[@collectionKey='" + context.GetAttribute("key") + "']");
				case "parentReference":
					return mStore.DocumentElement.SelectNodes("reference[@targetKey='" + context.GetAttribute("key") + "']");
				case "targetCollection":
				case "target":
					return mStore.DocumentElement.SelectNodes("*[@key='" + context.GetAttribute("targetKey") + "'][self::collection or self::collectionTypeCollection or self::sectionType]");
				case "inBox":
				case "inbox":
					Child(Child(context, "inBox"), "sections");
					return context.SelectNodes("inBox");
				case "sectionSetView":
				case "sections":
					// a section type's section set is that of its collection
					if (context.LocalName == "sectionType" && context.SelectSingleNode("collection") != null)
						context = (XmlElement)context.SelectSingleNode("collection");
					Child(context, name);
					return context.SelectNodes(name);
				case "inheritedCollectionGrant":
				case "inheritedTransitionTypeGrant":
				case "inheritedAccessTypeGrant":
				case "inheritedAccessStateGrant":
					{
						// the grants of the containers whose security the collection inherits
						string grantName = char.ToLowerInvariant(name["inherited".Length]) + name.Substring("inherited".Length + 1);
						XmlDocument inherited = new XmlDocument();
						inherited.AppendChild(inherited.CreateElement("inherited"));
						XmlElement current = context;
						for (int depth = 0; current != null && current.GetAttribute("inheritsSecurity") != "false" && depth < 50; depth++)
						{
							XmlElement parent = (XmlElement)mStore.DocumentElement.SelectSingleNode("reference[@targetKey='" + current.GetAttribute("key") + "']");
							current = parent == null ? null : FindCollection(parent.GetAttribute("collectionKey"));
							if (current != null)
								foreach (XmlElement grant in current.SelectNodes(grantName))
									inherited.DocumentElement.AppendChild(inherited.ImportNode(grant, true));
						}
						return inherited.DocumentElement.SelectNodes(grantName);
					}
				case "section":
					// a section type's sections (its default data) are those of its collection
					if (context.LocalName == "sectionType" && context.SelectSingleNode("collection") != null)
						context = (XmlElement)context.SelectSingleNode("collection");
					if (context.SelectSingleNode("section") == null && context.SelectSingleNode("sectionSetView") != null)
						return context.SelectNodes("sectionSetView/section");
					return context.SelectNodes("section");
				default:
					// a collection type's states, content types, commands... are kept in its collectionType element
					if (context.LocalName == "collectionTypeCollection" && context.SelectSingleNode(name) == null)
						return context.SelectNodes("collectionType/" + name);
					return context.SelectNodes(name);
			}
		}

		/// <summary>
		/// Selects among candidates by the step's key, name, position ("all" or a number from 1) or whose test.
		/// </summary>
		private List<XmlElement> Select(XmlNodeList candidates, XmlElement step)
		{
			List<XmlElement> all = new List<XmlElement>();
			foreach (XmlElement candidate in candidates)
				all.Add(candidate);
			if (all.Count > 0 && all[0].HasAttribute("position") && all[0].LocalName == "reference")
				all.Sort(delegate (XmlElement a, XmlElement b) { return Position(a).CompareTo(Position(b)); });
			List<XmlElement> result = new List<XmlElement>();
			XmlElement whose = (XmlElement)step.SelectSingleNode("whose");
			if (step.LocalName.EndsWith("Grant") && (step.HasAttribute("key") || (whose != null && whose.HasAttribute("key"))))
			{
				// a grant is named by its grantee's key, and by the collection type, state and transition type it names
				XmlElement named = step.HasAttribute("key") ? step : whose;
				foreach (XmlElement candidate in all)
					if (candidate.GetAttribute("targetKey") == named.GetAttribute("key")
						&& ChildAttribute(candidate, "collectionType", "key") == ChildAttribute(named, "collectionType", "key")
						&& ChildAttribute(candidate, "collectionType/state", "key") == ChildAttribute(named, "collectionType/state", "key")
						&& ChildAttribute(candidate, "collectionType/state/transitionType", "key") == ChildAttribute(named, "collectionType/state/transitionType", "key"))
						result.Add(candidate);
			}
			else if (step.HasAttribute("key"))
			{
				foreach (XmlElement candidate in all)
					if ((candidate.LocalName == "object" ? ChildAttribute(candidate, "field", "key") : candidate.GetAttribute("key")) == step.GetAttribute("key"))
						result.Add(candidate);
			}
			else if (step.HasAttribute("name"))
			{
				foreach (XmlElement candidate in all)
					if (candidate.GetAttribute("name") == step.GetAttribute("name"))
						result.Add(candidate);
			}
			else if (step.HasAttribute("position") && step.GetAttribute("position") != "all")
			{
				int position = int.Parse(step.GetAttribute("position"));
				if (position >= 1 && position <= all.Count)
					result.Add(all[position - 1]);
			}
			else if (whose != null)
			{
				foreach (XmlElement candidate in all)
					if (Test(candidate, FirstElement(whose)))
						result.Add(candidate);
			}
			else
				result = all;
			return result;
		}

		/// <summary>
		/// Tests an element: startsWith, equals and contains compare two operands, each a text or the
		/// testObject's attribute named in attribute/name.
		/// </summary>
		private bool Test(XmlElement candidate, XmlElement test)
		{
			if (test == null)
				return true;
			string first = Operand(candidate, (XmlElement)test.SelectSingleNode("operand1"));
			string second = Operand(candidate, (XmlElement)test.SelectSingleNode("operand2"));
			switch (test.LocalName)
			{
				case "startsWith": return first.StartsWith(second, StringComparison.Ordinal);
				case "contains": return first.IndexOf(second, StringComparison.OrdinalIgnoreCase) >= 0;
				case "equals": return first == second;
				default: throw new InvalidOperationException("the test \"" + test.LocalName + "\" is not supported");
			}
		}

		private static string Operand(XmlElement candidate, XmlElement operand)
		{
			if (operand == null)
				return "";
			XmlElement attribute = (XmlElement)operand.SelectSingleNode("testObject/attribute/name");
			if (attribute != null)
				return candidate.GetAttribute(attribute.InnerText.Trim());
			return operand.InnerText;
		}

		private static XmlElement NextStep(XmlElement step)
		{
			foreach (XmlNode child in step.ChildNodes)
			{
				XmlElement element = child as XmlElement;
				if (element != null && element.LocalName != "range" && element.LocalName != "whose")
					return element;
			}
			return null;
		}

		private XmlElement FindCollection(string key)
		{
			if (key == "root")
				key = ParameterValue("RootCollectionKey");
			else if (key == "home")
				key = mPerson.GetAttribute("homeKey");
			return (XmlElement)mStore.DocumentElement.SelectSingleNode("*[@key='" + key + "'][self::collection or self::collectionTypeCollection or self::sectionType]");
		}

		/// <summary>The key of a collection's last action (transition), as the client keeps it; "" without one.</summary>
		private static string LastActionKey(XmlElement collection)
		{
			XmlNodeList transitions = collection.SelectNodes("transition");
			return transitions.Count == 0 ? "" : ((XmlElement)transitions[transitions.Count - 1]).GetAttribute("key");
		}

		private string ParameterValue(string name)
		{
			XmlElement parameter = (XmlElement)mStore.DocumentElement.SelectSingleNode("globals/parameter[@name='" + name + "']");
			return parameter == null ? "" : parameter.GetAttribute("data");
		}

		private List<XmlElement> ChildReferences(XmlElement collection)
		{
			return References(collection.GetAttribute("key"));
		}

		private string ReferenceName(XmlElement reference)
		{
			XmlElement target = FindCollection(reference.GetAttribute("targetKey"));
			return reference.HasAttribute("name") || target == null ? reference.GetAttribute("name") : target.GetAttribute("name");
		}

		private List<XmlElement> References(string collectionKey)
		{
			List<XmlElement> result = new List<XmlElement>();
			foreach (XmlElement reference in mStore.DocumentElement.SelectNodes("reference[@collectionKey='" + collectionKey + "']"))
				result.Add(reference);
			result.Sort(delegate (XmlElement a, XmlElement b) { return Position(a).CompareTo(Position(b)); });
			return result;
		}

		/// <summary>The top-level collection that holds a stored element, or null.</summary>
		private XmlElement OwningCollection(XmlElement element)
		{
			XmlNode node = element;
			while (node != null && node.ParentNode != mStore.DocumentElement)
				node = node.ParentNode;
			XmlElement top = node as XmlElement;
			if (top == null)
				return null;
			if (top.LocalName == "reference")
				return FindCollection(top.GetAttribute("collectionKey"));
			if (top.LocalName == "collection" || top.LocalName == "collectionTypeCollection" || top.LocalName == "sectionType")
				return top;
			return null;
		}

		private XmlElement TargetObject(XmlElement command)
		{
			XmlElement path = FirstElement(command.SelectSingleNode("object"));
			if (path == null)
				throw new ArgumentException("the " + command.LocalName + " command names no object");
			List<XmlElement> found = Resolve(path, false);
			if (found.Count != 1)
				throw new InvalidOperationException("the object of the " + command.LocalName + " command was not found");
			return found[0];
		}

		private XmlElement TargetCollection(XmlElement command)
		{
			XmlElement target = TargetObject(command);
			if (target.LocalName == "reference")
				target = FindCollection(target.GetAttribute("targetKey"));
			XmlElement collection = OwningCollection(target);
			if (collection == null)
				throw new InvalidOperationException("the " + command.LocalName + " command names no collection");
			return collection;
		}

		#endregion

		#region Answers

		/// <summary>
		/// Copies a stored element for an answer, with what the session's person may know of it.
		/// </summary>
		private XmlElement Render(XmlElement stored, string depth)
		{
			XmlElement copy = (XmlElement)stored.CloneNode(true);
			foreach (XmlNode hidden in copy.SelectNodes("sectionHistory|nodePaths"))
				copy.RemoveChild(hidden);
			// a section type's collection bears the section type's name, owner and flags
			if (stored.LocalName == "sectionType" && copy.SelectSingleNode("collection") is XmlElement)
				foreach (XmlAttribute attribute in stored.Attributes)
					((XmlElement)copy.SelectSingleNode("collection")).SetAttribute(attribute.Name, attribute.Value);
			// each section names the version that created it, as its collection's section history records
			XmlElement owning = OwningCollection(stored);
			foreach (XmlElement section in copy.SelectNodes("descendant-or-self::section[sectionType][not(versionCreated)]"))
			{
				XmlElement created = owning == null ? null : (XmlElement)owning.SelectSingleNode("sectionHistory/version[@change='created'][section/@key='" + section.GetAttribute("key") + "']");
				if (created != null && created.HasAttribute("versionKey"))
					((XmlElement)section.AppendChild(copy.OwnerDocument.CreateElement("versionCreated"))).SetAttribute("key", created.GetAttribute("versionKey"));
			}
			// an in box's sections come with their count, which tells the client that they are all there
			foreach (XmlElement inboxSections in copy.SelectNodes("self::inBox/sections|inBox/sections"))
				inboxSections.SetAttribute("sectionCount", inboxSections.SelectNodes("section").Count.ToString(CultureInfo.InvariantCulture));
			switch (stored.LocalName)
			{
				case "collection":
				case "collectionTypeCollection":
				case "sectionType":
					{
						string key = stored.GetAttribute("key");
						// a collection type's collectionType element carries its own key, as the client writes it: a collection type is of its own type
						if (stored.LocalName == "collectionTypeCollection" && copy.SelectSingleNode("collectionType") is XmlElement)
							((XmlElement)copy.SelectSingleNode("collectionType")).SetAttribute("key", key);
						// a section type's collection is the section type: it bears the type's name, where a rename lands, and its other attributes where it has none
						if (stored.LocalName == "sectionType" && copy.SelectSingleNode("collection") is XmlElement)
						{
							XmlElement typeCollection = (XmlElement)copy.SelectSingleNode("collection");
							foreach (XmlAttribute attribute in copy.Attributes)
								if (!typeCollection.HasAttribute(attribute.Name) || attribute.Name == "name")
									typeCollection.SetAttribute(attribute.Name, attribute.Value);
						}
						copy.SetAttribute("privilegeLevel", ((int)PrivilegeOf(stored)).ToString(CultureInfo.InvariantCulture));
						copy.SetAttribute("hasChildren", References(key).Count > 0 ? "true" : "false");
						copy.SetAttribute("inboxSectionCount", stored.SelectNodes("inBox/sections/section").Count.ToString(CultureInfo.InvariantCulture));
						copy.SetAttribute("noteSectionCount", stored.SelectNodes("noteSections/section").Count.ToString(CultureInfo.InvariantCulture));
						// the container is the reference that places the collection
						XmlElement parent = (XmlElement)mStore.DocumentElement.SelectSingleNode("reference[@targetKey='" + key + "']");
						copy.SetAttribute("containerKey", parent == null ? "0" : parent.GetAttribute("key"));
						copy.SetAttribute("lastActionKey", LastActionKey(stored));
						copy.SetAttribute("autosaveInterval", AutosaveInterval(stored, 0).ToString(CultureInfo.InvariantCulture));
						if (!copy.HasAttribute("lockOwnerKey"))
						{
							copy.SetAttribute("lockOwnerKey", "0");
							copy.SetAttribute("lockSessionKey", "0");
						}
						// a collection read for the offline copy names its latest version
						XmlElement lastAction = (XmlElement)stored.SelectSingleNode("transition[not(@pending)][last()]");
						if (depth == "startup" && lastAction != null)
							copy.SetAttribute("lastActionKey", lastAction.GetAttribute("key"));
						if (depth == "lockInfo" || depth == "save")
						{
							foreach (XmlNode child in copy.SelectNodes("sectionSetView|inBox|transition|noteSections"))
								copy.RemoveChild(child);
						}
						else
						{
							XmlElement collectionType = (XmlElement)mStore.DocumentElement.SelectSingleNode("collectionTypeCollection[@key='" + ChildAttribute(stored, "collectionType", "key") + "']");
							if (collectionType != null)
							{
								// the transition types asked for by themselves come in the collection's element, otherwise in its user element
								XmlElement user = depth == "transitionTypeGrants" ? copy : (XmlElement)copy.AppendChild(copy.OwnerDocument.CreateElement("user"));
								// the transitions that leave the collection's state (the type's first state until one is entered)
								XmlElement state = (XmlElement)collectionType.SelectSingleNode("collectionType/state[@key='" + stored.GetAttribute("stateKey") + "']");
								if (state == null)
									state = (XmlElement)collectionType.SelectSingleNode("collectionType/state");
								if (state != null)
								{
									foreach (XmlElement transitionType in state.SelectNodes("transitionType"))
										((XmlElement)user.AppendChild(copy.OwnerDocument.CreateElement("transitionType"))).SetAttribute("key", transitionType.GetAttribute("key"));
								}
							}
						}
					}
					break;
				case "reference":
					{
						XmlElement target = FindCollection(stored.GetAttribute("targetKey"));
						if (target != null)
						{
							if (!copy.HasAttribute("name"))
								copy.SetAttribute("name", target.GetAttribute("name"));
							XmlElement targetElement = (XmlElement)copy.AppendChild(copy.OwnerDocument.CreateElement("target"));
							XmlElement summary = Render(target, "lockInfo");
							if (summary.LocalName == "sectionType" && summary.SelectSingleNode("collection") is XmlElement)
							{
								// a section type placed in the tree is sent as its collection holding its sectionType
								XmlElement collection = (XmlElement)summary.RemoveChild(summary.SelectSingleNode("collection"));
								foreach (XmlAttribute attribute in summary.Attributes)
									if (!collection.HasAttribute(attribute.Name))
										collection.SetAttribute(attribute.Name, attribute.Value);
								collection.AppendChild(summary);
								summary = collection;
							}
							targetElement.AppendChild(copy.OwnerDocument.ImportNode(summary, true));
						}
					}
					break;
				case "nodePath":
					{
						// an open node of the tree ("/collection/reference/.../"): with the references inside it
						string[] steps = stored.GetAttribute("key").Split('/');
						XmlElement placing = steps.Length > 3 ? (XmlElement)mStore.DocumentElement.SelectSingleNode("reference[@key='" + steps[steps.Length - 2] + "']") : null;
						XmlElement open = FindCollection(placing != null ? placing.GetAttribute("targetKey") : steps.Length > 1 ? steps[1] : "");
						if (open != null)
						{
							foreach (XmlElement reference in ChildReferences(open))
								copy.AppendChild(Render(reference, depth));
						}
					}
					break;
				case "person":
					return PersonData(stored);
				case "session":
					return SessionData(stored);
			}
			return copy;
		}

		/// <summary>
		/// The autosave interval in force for a collection: the shortest of its own maximum and the interval
		/// of the collection that holds it, where either is set (0: none).
		/// </summary>
		private int AutosaveInterval(XmlElement collection, int depth)
		{
			int own;
			int.TryParse(collection.GetAttribute("maxAutosaveInterval"), out own);
			XmlElement reference = (XmlElement)mStore.DocumentElement.SelectSingleNode("reference[@targetKey='" + collection.GetAttribute("key") + "']");
			XmlElement parent = reference == null || depth > 50 ? null : FindCollection(reference.GetAttribute("collectionKey"));
			int inherited = parent == null ? 0 : AutosaveInterval(parent, depth + 1);
			if (inherited > 0 && (own == 0 || inherited < own))
				return inherited;
			return own;
		}

		private XmlElement PersonData(XmlElement person)
		{
			XmlElement copy = (XmlElement)person.CloneNode(false);
			// the password goes only to its owner and to administrators, who send it back when they save the person
			if (mPerson != person && mPerson.GetAttribute("isAdministrator") != "true")
				copy.RemoveAttribute("password");
			return copy;
		}

		private XmlElement SessionData(XmlElement session)
		{
			XmlElement copy = (XmlElement)session.CloneNode(true);
			XmlElement person = (XmlElement)mStore.DocumentElement.SelectSingleNode("people/person[@key='" + session.GetAttribute("ownerKey") + "']");
			if (person != null)
				copy.SetAttribute("personName", person.GetAttribute("name"));
			return copy;
		}

		/// <summary>
		/// The privilege of the session's person on a collection: full for an administrator or the owner,
		/// otherwise the highest of the collection's grants to the person (found through its containers
		/// while it inherits security), read-only when nothing is granted.
		/// </summary>
		private PrivilegeLevel PrivilegeOf(XmlElement collection)
		{
			string personKey = mPerson.GetAttribute("key");
			if (mPerson.GetAttribute("isAdministrator") == "true")
				return PrivilegeLevel.ADMINISTER;
			if (collection.LocalName != "collection")
				return PrivilegeLevel.READ_ONLY;
			Dictionary<string, bool> seen = new Dictionary<string, bool>();
			XmlElement current = collection;
			while (current != null && !seen.ContainsKey(current.GetAttribute("key")))
			{
				seen[current.GetAttribute("key")] = true;
				if (current.GetAttribute("ownerKey") == personKey)
					return PrivilegeLevel.ADMINISTER;
				PrivilegeLevel best = PrivilegeLevel.None;
				foreach (XmlElement grant in current.SelectNodes("collectionGrant[@targetKey='" + personKey + "' or @targetKey='" + mPerson.GetAttribute("homeKey") + "']"))
				{
					XmlElement privilege = (XmlElement)mStore.DocumentElement.SelectSingleNode("globals/privilege[@key='" + grant.GetAttribute("privilegeKey") + "']");
					int level;
					if (privilege != null && int.TryParse(privilege.GetAttribute("level"), out level) && level > (int)best)
						best = (PrivilegeLevel)level;
				}
				if (best != PrivilegeLevel.None)
					return best;
				if (current.GetAttribute("inheritsSecurity") == "false")
					break;
				XmlElement parent = (XmlElement)mStore.DocumentElement.SelectSingleNode("reference[@targetKey='" + current.GetAttribute("key") + "']");
				current = parent == null ? null : FindCollection(parent.GetAttribute("collectionKey"));
			}
			return PrivilegeLevel.READ_ONLY;
		}

		#endregion

		#region Small helpers

		private static IEnumerable<XmlElement> Elements(XmlNode node)
		{
			List<XmlElement> result = new List<XmlElement>();
			if (node != null)
			{
				foreach (XmlNode child in node.ChildNodes)
					if (child is XmlElement)
						result.Add((XmlElement)child);
			}
			return result;
		}

		private static XmlElement FirstElement(XmlNode node)
		{
			foreach (XmlElement element in Elements(node))
				return element;
			return null;
		}

		private XmlElement Child(XmlElement parent, string name)
		{
			XmlElement child = (XmlElement)parent.SelectSingleNode(name);
			if (child == null)
				child = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
			return child;
		}

		private static XmlElement Add(XmlElement parent, string name)
		{
			return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
		}

		private static void Append(XmlElement parent, XmlElement element)
		{
			parent.AppendChild(parent.OwnerDocument.ImportNode(element, true));
		}

		private static string ChildAttribute(XmlElement element, string child, string attribute)
		{
			XmlElement found = (XmlElement)element.SelectSingleNode(child);
			return found == null ? "" : found.GetAttribute(attribute);
		}

		private static string NodeText(XmlNode node)
		{
			return node == null ? "" : node.InnerText;
		}

		private static int Position(XmlElement element)
		{
			int position;
			return int.TryParse(element.GetAttribute("position"), out position) ? position : int.MaxValue;
		}

		/// <summary>Moves element among its same-named siblings to a position counted from 1.</summary>
		private static void Place(XmlElement element, int position)
		{
			XmlElement parent = (XmlElement)element.ParentNode;
			parent.RemoveChild(element);
			XmlNodeList siblings = parent.SelectNodes(element.LocalName);
			if (position >= 1 && position <= siblings.Count)
				parent.InsertBefore(element, siblings[position - 1]);
			else
				parent.AppendChild(element);
		}

		private static void Renumber(XmlElement parent, string name)
		{
			int position = 1;
			foreach (XmlElement element in parent.SelectNodes(name))
				element.SetAttribute("position", (position++).ToString(CultureInfo.InvariantCulture));
		}

		private static void Renumber(List<XmlElement> elements)
		{
			for (int i = 0; i < elements.Count; i++)
				elements[i].SetAttribute("position", (i + 1).ToString(CultureInfo.InvariantCulture));
		}

		#endregion
	}
}
