/*
 * Holds a field type record read from an XML element, tracking edits to its active flag and
 * factory identifier through the Saved flag. Rename runs through UpdateName, which saves at once,
 * puts the old name back if saving throws, and only after a successful save tells the connection's
 * field type collection about the change.
 */
using System;
using System.Xml;

using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	internal class ENCFieldType : ENNamedObject, IENKeyedObject, IENRootObject
	{
		private int mPosition;
		private bool mActive;
		private string mFieldTypeName;

		#region Object Creation

		/// <summary>
		/// The key, name, position, active flag and factory identifier all come from attributes of
		/// the given element; a missing or non-numeric position makes int.Parse throw.
		/// </summary>
		internal ENCFieldType (ENCConnection connection, System.Xml.XmlElement contents) : base (connection, new Key (contents.GetAttribute ("key")), contents.GetAttribute ("name"))
		{
			mPosition = int.Parse (contents.GetAttribute ("position"));
			mActive = ENXmlConvert.ToBoolean (contents.GetAttribute ("active"));
			mFieldTypeName = NonNull.NonNullString (contents.GetAttribute ("factoryProgID"));
		}

		#endregion

		#region Property Access

		public string FieldTypeName
		{
			get
			{
				return mFieldTypeName;
			}
			set
			{
				// Only a real change clears Saved, so assigning the current value does not force a
				// save.
				if (mFieldTypeName != value)
				{
					mFieldTypeName = value;
					Saved = false;
				}
			}
		}

		public bool Active
		{
			get
			{
				return mActive;
			}
			set
			{
				if (mActive != value)
				{
					mActive = value;
					Saved = false;
				}
			}
		}

		#endregion

		#region Inquiries

		protected override string DescriptionNoun
		{
			get
			{
				return "field type";
			}
		}

		protected override string NodeName
		{
			get
			{
				return "fieldType";
			}
		}

		protected override string TitleNoun
		{
			get
			{
				return "Field Type";
			}
		}

		#endregion

		#region XML Services

		public override System.Xml.XmlElement AppendData (System.Xml.XmlElement rootNode, string depth)
		{
			System.Xml.XmlElement node = base.AppendData (rootNode, depth);

			// Position is left out of export output but written for every other depth.
			if (depth != "export")
				node.SetAttribute ("position", mPosition.ToString ());
			node.SetAttribute ("active", XmlConvert.ToString (mActive));
			node.SetAttribute ("factoryProgID", mFieldTypeName);
			return node;
		}

		#endregion

		#region IENRootObject Members

		void IENRootObject.UpdateName (string newName)
		{
			string oldName = Name;

			Name = newName;
			try
			{
				((IENRootObject)this).Save ();
			}
			catch (Exception e)
			{
				// Restoring the name keeps the object from holding a name that was never stored.
				Name = oldName;
				throw e;
			}
			((ENCConnection)Connection).FieldTypes.NameChanged (this, oldName);
		}

		void IENRootObject.Save ()
		{
			if (! Saved)
			{
				XmlCommand.Save (this);
			}
		}

		void IENRootObject.OnSaved (System.Xml.XmlElement resultParent)
		{
			// Marks the object as matching stored data, so the next Save call does nothing until
			// an edit clears Saved.
			Saved = true;
		}

		#endregion
	}
}
