/*
 * Describes a browsable view of collections. It has a settable root and selection, selection by
 * path string, navigation to a collection or path, and two read-only flags. It can also add a
 * collection under a container from an owner key, a type, a name and XML data.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	public interface ICollectionView
	{
		ICollection AddCollection(ICollection container, Key ownerKey, ICollectionType collectionType, bool isTemplate, string newName, XmlElement newData);
		void BrowseToCollection(ICollection collection);
		bool ReadOnly { get; }
		bool ReadOnlyCollectionContents { get; }
		ICollection RootCollection { get; set; }
		ICollection SelectedCollection { get; set; }
		string SelectedPath { get; set; }
		void ShowPath(string path, bool createNewWindow);
	}

}
