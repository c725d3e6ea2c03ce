using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Creates SectionPicker and CellObjectPicker windows to allow picking a section 
	/// or collection.
	/// </summary>
	public static class ObjectPicker
	{
		#region This version only select either collections or the cells in sections
		/// <summary>
		/// Allow a user to pick a section in a task or finished document.  This 
		/// version does not enable picking collections.  This picker will not do any 
		/// data retrieval if it doesn't have to.
		/// </summary>
		/// <returns>
		/// The section that the user selected, or null if the user canceled.
		/// </returns>
		public static ISection PickSection(IConnection connection, 
			ref ICollection rootCollection, IENPickSectionFilter sectionFilter, 
			string nodePathPrefix, string title, string okText, 
			bool readOnlyCollections, bool readOnlyCollectionContents, 
			ref IReference currentTaskReference, ref string selectedPath)
		{
			// The picker is disposed when this block ends, so every result must be read from it
			// before returning.
			using(frmSectionPicker picker = new frmSectionPicker())
			{
				picker.Text = title;
				((ENCConnection)connection).InitializeFormControlIcon(picker);
				// This requires connection to be an ENCConnection; any other IConnection makes the
				// cast throw before the dialog opens. The current task reference and selected path
				// are passed in so the dialog can start where the previous pick left off.
				picker.Initialize(connection, rootCollection, nodePathPrefix, okText, true, 
					readOnlyCollections, readOnlyCollectionContents,
					currentTaskReference, selectedPath);
				picker.SectionFilter = sectionFilter;
				if (picker.ShowDialog() == DialogResult.OK)
				{
					// The caller's root collection is replaced only when the picker reports a
					// selected collection; otherwise the value passed in is kept.
					if (picker.SelectedCollection != null)
						rootCollection = picker.RootCollection;
					// These ref values are written only on OK, so the caller can pass them back
					// into the next call to reopen the same task and path.
					currentTaskReference = picker.CurrentTaskReference;
					selectedPath = picker.SelectedPath;
					return picker.SelectedSection;
				}
				else
				{
					// On cancel, none of the ref arguments are changed, so the caller keeps its
					// earlier root collection, task reference and path.
					return null;
				}
			}
		}

		/// <summary>
		/// Allow a user to pick a section in a task or finished document.  This 
		/// version does not enable picking collections.  This picker will not do any 
		/// data retrieval if it doesn't have to.
		/// </summary>
		/// <returns>
		/// The section that the user selected, or null if the user canceled.
		/// </returns>
		public static ISection PickSection(IConnection connection, 
			ref ICollection rootCollection, IENPickSectionFilter sectionFilter, 
			string nodePathPrefix, string title, string okText)
		{
			// These start empty, so the dialog opens with no previous task or path, and whatever
			// it returns is discarded. Both read-only flags are passed as true.
			IReference currentTaskReference = null;
			string selectedPath = null;
			return PickSection(connection, ref rootCollection, sectionFilter, 
				nodePathPrefix, title, okText, true, true,
				ref currentTaskReference, ref selectedPath);
		}

		/// <summary>
		/// Allow a user to pick a section in a task or finished document.  This 
		/// version does not enable picking collections.  This picker will not do any 
		/// data retrieval if it doesn't have to.
		/// </summary>
		/// <returns>
		/// The section that the user selected, or null if the user canceled.
		/// </returns>
		public static ISection PickSection(IConnection connection, 
			ref ICollection rootCollection, IENPickSectionFilter sectionFilter, 
			string nodePathPrefix)
		{
			// This uses the same defaults as the overload above, plus the title "Choose Section"
			// and the button text "OK".
			IReference currentTaskReference = null;
			string selectedPath = null;
			return PickSection(connection, ref rootCollection, sectionFilter, 
				nodePathPrefix, "Choose Section", "OK", true, true,
				ref currentTaskReference, ref selectedPath);
		}

		/// <summary>
		/// Allow a user to pick a cell object (cell or section) in a task or 
		/// finished document.  This picker will not do any data retrieval if 
		/// it doesn't have to.
		/// </summary>
		public static IENObject PickSectionCellObject(IConnection connection, 
			ref ICollection rootCollection, IENPickSectionFilter sectionFilter, 
			string nodePathPrefix, string title, string okText,
			bool readOnlyCollections, bool readOnlyCollectionContents, 
			ref IReference currentTaskReference, ref string selectedPath)
		{
			using (frmSectionPicker picker = new frmSectionPicker())
			{
				picker.Text = title;
				((ENCConnection)connection).InitializeFormControlIcon(picker);
				// This sets the picker up the same way as PickSection, but returns SelectedObject,
				// which may be a cell or a section.
				picker.Initialize(connection, rootCollection, nodePathPrefix, okText, true, 
					readOnlyCollections, readOnlyCollectionContents,
					currentTaskReference, selectedPath);
				picker.SectionFilter = sectionFilter;
				if (picker.ShowDialog() == DialogResult.OK)
				{
					// Here the root collection is replaced when a section is selected, not when a
					// collection is selected as in PickSection.
					if (picker.SelectedSection != null)
                        rootCollection = picker.RootCollection;
					currentTaskReference = picker.CurrentTaskReference;
					selectedPath = picker.SelectedPath;
					return picker.SelectedObject;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Allow a user to pick a cell or section in a task or finished document.  
		/// This picker will not do any data retrieval if it doesn't have to.
		/// </summary>
		/// <returns>
		/// The item that the user selected, or null if the user canceled.
		/// </returns>
		public static IENObject PickSectionCellObject(IConnection connection, 
			ref ICollection rootCollection, IENPickSectionFilter sectionFilter, 
			string nodePathPrefix, string title, string okText)
		{
			// The task reference and path start empty and are discarded afterwards; both read-only
			// flags are true.
			IReference currentTaskReference = null;
			string selectedPath = null;
			return PickSectionCellObject(connection, 
				ref rootCollection, sectionFilter, 
				nodePathPrefix, title, okText, true, true,
				ref currentTaskReference, ref selectedPath);
		}

		/// <summary>
		/// Allow a user to pick a cell or section in a task or finished document.  
		/// This picker will not do any data retrieval if it doesn't have to.
		/// </summary>
		/// <returns>
		/// The item that the user selected, or null if the user canceled.
		/// </returns>
		public static IENObject PickSectionCellObject(IConnection connection, 
			ref ICollection rootCollection, IENPickSectionFilter sectionFilter, 
			string nodePathPrefix)
		{
			IReference currentTaskReference = null;
			string selectedPath = null;
			return PickSectionCellObject(connection,
				ref rootCollection, sectionFilter, 
				nodePathPrefix, "Choose Item", "OK", true, true,
				ref currentTaskReference, ref selectedPath);
		}
		#endregion

		#region This version only select collections
		/// <summary>
		/// Allow a user to pick a collection in a task or finished document.  
		/// This picker will not do any data retrieval if it doesn't have to.
		/// </summary>
		/// <returns>
		/// The collection that the user selected, or null if the user canceled.
		/// </returns>
		public static ICollection PickCollection(IConnection connection, 
			ref ICollection rootCollection, IENPickCollectionFilter collectionFilter, 
			string nodePathPrefix, string title, string okText, 
			bool readOnlyCollections, bool readOnlyCollectionContents, 
			ref IReference currentTaskReference, ref string selectedPath)
		{
			using (frmSectionPicker picker = new frmSectionPicker())
			{
				picker.Text = title;
				((ENCConnection)connection).InitializeFormControlIcon(picker);
				// Passing false here, with CollectionFilter set instead of SectionFilter, is what
				// separates this picker from the section pickers.
				picker.Initialize(connection, rootCollection, nodePathPrefix, okText, false, 
					readOnlyCollections, readOnlyCollectionContents,
					currentTaskReference, selectedPath);
				picker.CollectionFilter = collectionFilter;
				if (picker.ShowDialog() == DialogResult.OK)
				{
					if (picker.SelectedCollection != null)
						rootCollection = picker.RootCollection;
					currentTaskReference = picker.CurrentTaskReference;
					selectedPath = picker.SelectedPath;
					return picker.SelectedCollection;
				}
				else
				{
					// On cancel, this returns null and leaves rootCollection, currentTaskReference
					// and selectedPath as the caller passed them.
					return null;
				}
			}
		}

		/// <summary>
		/// Allow a user to pick a collection in a task or finished document.  
		/// This picker will not do any data retrieval if it doesn't have to.
		/// </summary>
		/// <returns>
		/// The collection that the user selected, or null if the user canceled.
		/// </returns>
		public static ICollection PickCollection(IConnection connection, 
			ref ICollection rootCollection, IENPickCollectionFilter collectionFilter, 
			string nodePathPrefix, string title, string okText)
		{
			// Starting with no task or path means each call opens fresh; any navigation the user
			// does is not kept.
			IReference currentTaskReference = null;
			string selectedPath = null;
			return PickCollection(connection, 
				ref rootCollection, collectionFilter, 
				nodePathPrefix, title, okText, true, true,
				ref currentTaskReference, ref selectedPath);
		}

		/// <summary>
		/// Allow a user to pick a collection in a task or finished document.  
		/// This picker will not do any data retrieval if it doesn't have to.
		/// </summary>
		/// <returns>
		/// The collection that the user selected, or null if the user canceled.
		/// </returns>
		public static ICollection PickCollection(IConnection connection, 
			ref ICollection rootCollection, IENPickCollectionFilter collectionFilter, 
			string nodePathPrefix)
		{
			IReference currentTaskReference = null;
			string selectedPath = null;
			return PickCollection(connection, 
				ref rootCollection, collectionFilter, 
				nodePathPrefix, "Choose Collection", "OK", true, true,
				ref currentTaskReference, ref selectedPath);
		}
		#endregion
	}
}
