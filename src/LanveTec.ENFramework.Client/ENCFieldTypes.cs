/*
 * Holds the field types loaded from a list of XML elements and lets callers create or delete them
 * through server commands on the connection. The constructor hands the nodes to the base
 * collection, which builds each entry through CreateENObject. Add sends a create command, builds
 * the object from the server's reply and stores it locally. The explicit interface members let
 * root-object callers use the typed collection by forwarding to the base lookups.
 */
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	internal class ENCFieldTypes: ENCObjectCollection<ENCFieldType>, IRootCollection, INamedCollection<IENRootObject>, IEnumerable<IENRootObject>
	{
		internal ENCFieldTypes(ENCConnection connection, XmlNodeList newData)
			: base (connection, "fieldType", null)
		{
			LoadXmlNodeList(newData);
		}
		
		/// <summary>
		/// Called by the base collection for each loaded element; wraps it in a field type bound to
		/// the same connection.
		/// </summary>
		protected override ENCFieldType CreateENObject(XmlElement contents)
		{
			return new ENCFieldType((ENCConnection)Connection, contents);
		}
		
		internal void NameChanged(IENNamedObject i, string oldName)
		{
		}

		/// <summary>
		/// The object is built from the element the server returns under create/fieldType, not from
		/// the arguments, so the stored values are whatever the server sent back; it is then stored
		/// locally with a position argument of -1.
		/// </summary>
		public ENCFieldType Add(string name, string fieldTypeName, string fieldCtlTypeName, string licenseKey, bool isActive)
		{
			XmlDocument lCommandDocument = GetAddCommand(name, fieldTypeName, fieldCtlTypeName, licenseKey, isActive);
			XmlElement lResultsDocElement = ((ENCConnection)Connection).DoCommands(lCommandDocument);
			XmlElement lFieldElement = (XmlElement) lResultsDocElement.SelectSingleNode("create/fieldType");
			ENCFieldType lField = new ENCFieldType((ENCConnection)Connection, lFieldElement);
			Add(lField, -1);
			return lField;
		}
		
		private XmlDocument GetAddCommand(string name, string fieldTypeName, string fieldCtlTypeName, string licenseKey, bool isActive)
		{
			XmlDocument lDocument = new XmlDocument();
			// A create command for "fieldType" placed at "end"; the three identifiers and the
			// license key travel as attributes of a data element, and isActive is written through
			// XmlConvert as "true" or "false".
			XmlElement lCommand = XmlCommand.CreateCreateCommand(lDocument, "fieldType", "end", null);
			XmlElement lData = (XmlElement) lCommand.AppendChild(lDocument.CreateElement("data"));
			lData.SetAttribute("name", name);
			lData.SetAttribute("factoryProgID", fieldTypeName);
			lData.SetAttribute("controlProgID", fieldCtlTypeName);
			lData.SetAttribute("controlLicenseKey", licenseKey);
			lData.SetAttribute("active", XmlConvert.ToString(isActive));
			return lDocument;
		}

		IENRootObject IRootCollection.Add()
		{
			// A new field type gets the name "Untitled FieldType", empty identifiers and license
			// key, and is active.
			return Add("Untitled FieldType", "", "", "", true);
		}
		
		void IRootCollection.Remove(IENRootObject oldObject)
		{
			// The server delete runs first; if it throws, the local Remove is never reached and
			// the entry stays in the collection.
			XmlCommand.DeleteObject(oldObject, null, (ENCConnection)Connection);
			Remove(((IENKeyedObject)oldObject).Key);
		}
		
		bool INamedCollection<IENRootObject>.TryGet(string name, out IENRootObject result)
		{
			ENCFieldType lFieldType;
			
			if (TryGet(name, out lFieldType))
			{
				result = lFieldType;
				return true;
			}
			else
			{
				result = null;
				return false;
			}
		}
		
		bool INamedCollection<IENRootObject>.ContainsName(string name)
		{
			return ContainsName(name);
		}
		
		IENRootObject INamedCollection<IENRootObject>.this[string name]
		{
			get
			{
				return this[name];
			}
		}

		IEnumerator<IENRootObject> IEnumerable<IENRootObject>.GetEnumerator()
		{
			// Wraps the typed enumerator so callers of this interface see each field type as a
			// root object.
			return new RootObjectEnumerator(GetEnumerator()); 
		}
	}
}
