/*
 * Represents a document built from XML that has no stored identity. Both constructors read the
 * 'sectionSetView' element into an ENCSectionSet and look up the collection type by the key
 * attribute of the 'collectionType' element. Both creation and modified dates are set to the
 * current time. The section-container members answer so that nothing can be added, deleted,
 * renamed or edited, and change notifications are ignored; the key and version are null.
 * Serialising writes a 'collection' element holding a collection type name and the section set's
 * data. Showing a section set is forwarded to the collection type's section-view add-ins.
 */
using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System.Web.Services;

namespace LanveTec.ENFramework.Client
{
	internal class OfflineDocument : IENKeyedObject, IENObject, IENSectionContainer, IENSectionSetHost, IENCSectionContainer
	{
		private ISectionSet mSectionSet;
		private IConnection mConnection;
		private BiasedDate mCreationDate;
		private BiasedDate mModifiedDate;
		private ICollectionType mCollectionType;
		private string mCollectionTypeName;
		
		/// <summary>
		/// Builds from an element already inside a document; the string constructor below repeats
		/// the same steps after parsing.
		/// </summary>
		internal OfflineDocument(IConnection connection, XmlElement documentElement)
		{
			mConnection = connection;
			// The section set receives this object as its owner before the date and collection
			// type fields are set.
			mSectionSet = new ENCSectionSet(mConnection, (IENKeyedObject)this, (XmlElement)documentElement.SelectSingleNode("sectionSetView"));
			mCreationDate = new BiasedDate(DateTime.Now, BiasedDate.CurrentTimeZoneBias);
			mModifiedDate = mCreationDate;
			XmlElement collTypeElem = (XmlElement)documentElement.SelectSingleNode("collectionType");
			// Without a collectionType element or key attribute the type stays null, which makes
			// ShowingSectionSet do nothing.
			if (collTypeElem != null && collTypeElem.HasAttribute("key"))
				mCollectionType = mConnection.CollectionTypes[new Key(collTypeElem.GetAttribute("key"))];
			else
				mCollectionType = null;
			// Not assigned anywhere else in this class, so AppendData writes an empty name
			// attribute.
			mCollectionTypeName = "";
		}

		internal OfflineDocument(ENCConnection connection, string xml)
		{
			XmlDocument doc = new XmlDocument();
			// LoadXml throws on malformed input before any field is set.
			doc.LoadXml(xml);
			mConnection = connection;
			mSectionSet = new ENCSectionSet(mConnection, (IENKeyedObject)this, (XmlElement)doc.DocumentElement.SelectSingleNode("sectionSetView"));
			mCreationDate = new BiasedDate(DateTime.Now, BiasedDate.CurrentTimeZoneBias);
			mModifiedDate = mCreationDate;
			XmlElement collTypeElem = (XmlElement)doc.DocumentElement.SelectSingleNode("collectionType");
			if (collTypeElem != null && collTypeElem.HasAttribute("key"))
				mCollectionType = mConnection.CollectionTypes[new Key(collTypeElem.GetAttribute("key"))];
			else
				mCollectionType = null;
			mCollectionTypeName = "";
		}

		#region IENKeyObject Members

		Key IENKeyedObject.Key
		{
			// Null key: the document has no stored identity.
			get { return null; }
		}

		#endregion

		#region IENObject Members

		string IENObject.Description()
		{
			return "this document";
		}

		string IENObject.Description(DescriptionUsages flags)
		{
			return "this document";
		}

		XmlElement IENObject.AppendData(XmlElement rootNode, string depth)
		{
			// Output shape: a 'collection' element containing a 'collectionType' element with an
			// empty name attribute, followed by whatever the section set appends inside the
			// collection element.
			XmlElement elementNode = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("collection"));
			XmlElement collTypeNameElem = (XmlElement)elementNode.AppendChild(rootNode.OwnerDocument.CreateElement("collectionType"));
			collTypeNameElem.SetAttribute("name", mCollectionTypeName);
			((IENObject)mSectionSet).AppendData(elementNode, depth);
			return elementNode;
		}

		XmlElement IENObject.AppendPath(XmlElement rootNode)
		{
			return (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("collection"));
		}

		XmlElement IENObject.AppendPath(XmlElement rootNode, bool isPersistent)
		{
			return (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("collection"));
		}

		#endregion

		#region IENSectionContainer Members

		/// <summary>
		/// Every Can… query answers false, so the container permits no structural changes to its
		/// sections.
		/// </summary>
		bool IENSectionContainer.CanAddDefaultSection()
		{
			return false;
		}

		bool IENSectionContainer.CanAddSection(ISectionConfiguration sectionConfiguration)
		{
			return false;
		}

		bool IENSectionContainer.CanDeleteSection(ISection section)
		{
			return false;
		}

		bool IENSectionContainer.CanRenameSection(ISection section)
		{
			return false;
		}

		ICollection IENSectionContainer.Collection
		{
			get { return null; }
		}

		string IENSectionContainer.ContainerTypeName
		{
			get { return "document"; }
		}

		/// <summary>
		/// Section and content notifications are accepted and ignored.
		/// </summary>
		void IENSectionContainer.OnSectionAdding(ISectionSet sectionSet)
		{
		}

		void IENSectionContainer.OnContentChanging(IENContentObject contentObject)
		{
		}

		void IENSectionContainer.OnContentChanged(IENContentObject contentObject, string description)
		{
		}

		void IENSectionContainer.OnContentUnchanged(IENContentObject contentObject)
		{
		}

		bool IENSectionContainer.IsSectionEditable(ISection section)
		{
			return false;
		}

		string IENSectionContainer.SectionNodeName
		{
			get { return "section"; }
		}

		string IENSectionContainer.SectionSetNodeName
		{
			get { return "sectionSetView"; }
		}

		string IENSectionContainer.SectionTitleNoun
		{
			get { return "Section"; }
		}

		IAction IENSectionContainer.Version
		{
			get { return null; }
		}

		ISectionSet IENSectionContainer.VersionSectionSet(ISectionSet sectionSet, IAction action)
		{
			// There is no versioning: the given set is returned unchanged, whatever action is
			// passed.
			return sectionSet;
		}

		#endregion
		#region IENSectionSetHost Members

		public ISectionSet SectionSet
		{
			get { return mSectionSet; }
		}

		#endregion

		void IENCSectionContainer.ShowingSectionSet(ISectionView sectionView)
		{
			if (mCollectionType != null)
			{
				foreach (IAddinHost addin in mCollectionType.CollectionListeners)
				{
					// Only add-ins whose Tag implements IENSectionViewAddin are notified; the 'is'
					// test already rejects a null Tag.
					if (addin.Tag != null && addin.Tag is IENSectionViewAddin)
					{
						((IENSectionViewAddin)addin.Tag).ShowingSectionSet(sectionView);
					}
				}
			}
		}
	}
}
