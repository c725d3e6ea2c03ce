/*
 * Represents one section inside a section set, loaded from XML and kept in step with the central
 * database through XML commands. The constructor records the section type reference, the active
 * and default-data flags, the version-created key and any cached cell nodes. The section type, the
 * cells and the version-created action are resolved lazily on first access. Saving goes through
 * AppendSaveCommand, or AppendCreateCommand for a section with no key and no created flag, and
 * results come back through OnSaved and SetCreatedData, which assign the key, cell data and Saved
 * state. Notes on objects inside the section are kept in a list and always persisted as a whole.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	public sealed class ENCSection : ENOrderedNamedObject, ISection, IENContainer
	{

		/// <summary>
		/// A missing key attribute leaves the key null, which marks the section as not yet in the
		/// database. A missing position places it after the existing sections, so a set of 4 gives
		/// index 4. A given position is one-based, so position="2" gives index 1.
		/// </summary>
		internal ENCSection (ENCConnection connection, ENCSectionSet sectionSet, XmlElement contents)
			: base(connection, sectionSet,
				contents.HasAttribute("key")? new Key(contents.GetAttribute("key")): null,
				contents.GetAttribute("name"),
				contents.HasAttribute("position")? int.Parse(contents.GetAttribute("position"))-1:
				sectionSet.Count)
		{
			mSectionSet = sectionSet;
			mSectionCells = null;
			mSectionType = null;
			mVersionCreated = null;

			// Set the section type information, may be null
			XmlElement vSectionTypeNode = (XmlElement)(contents.SelectSingleNode("sectionType"));
			// Without a sectionType child, both the type key and the type name stay null, and
			// SectionConfiguration then returns null.
			if (vSectionTypeNode != null)
			{
				if (vSectionTypeNode.HasAttribute("key"))
					mSectionTypeKey = new Key(vSectionTypeNode.GetAttribute("key"));
				else
					mSectionTypeKey = null;
				//only interested in using name of section type when key of section type is not available.
				if (vSectionTypeNode.HasAttribute("name"))
					mSectionTypeName = vSectionTypeNode.GetAttribute("name");
				else
					mSectionTypeName = null;
			}

			// The index at load time is the reference point; Saved reports false once the section
			// has moved away from it.
			mSavedIndex = Index;

			// Set if the section is active
			if (contents.HasAttribute("active"))
				mActive = ENXmlConvert.ToBoolean(contents.GetAttribute("active"));
			else
				mActive = true;

			// Set if the section is isDefaultData
			if (contents.HasAttribute("isDefaultData"))
				mIsDefaultData = ENXmlConvert.ToBoolean(contents.GetAttribute("isDefaultData"));
			else
				mIsDefaultData = false;

			// Find the version created information if present
			XmlElement vVersionCreatedNode = (XmlElement)(contents.SelectSingleNode("versionCreated"));
			if (vVersionCreatedNode != null && vVersionCreatedNode.HasAttribute("key"))
			{
				mVersionCreatedKey = new Key(vVersionCreatedNode.GetAttribute("key"));
			}
			else
			{
				mVersionCreatedKey = null;
			}

			// Get section cell nodes if present
			mSectionCellNodeList = contents.SelectNodes("object");
			// An empty node list is stored as null, so null here means there is no cached cell
			// XML.
			if (mSectionCellNodeList.Count == 0)
			{
				mSectionCellNodeList = null;
			}
		}

		internal int SavedIndex
		{
			get { return mSavedIndex; }
			set { mSavedIndex = value; }
		}

		#region Variables and Properties

		ENCSectionSet mSectionSet;

		// One section view form is allowed for each section type
		// (multiple forms with different configurations not allowed)
		internal ISectionForm ViewForm
		{
			get { return SectionConfiguration.SectionForms[0]; }
		}

		Key mSectionTypeKey;
		string mSectionTypeName;
		ENCSectionType mSectionType;
		ENCSectionCells mSectionCells;

		/// <summary>
		/// Set by the "created" data paths or by the Created setter; together with Key it decides
		/// NeedChangesAppended and whether SectionCells may fetch from the database.
		/// </summary>
		bool mCreated = false;
		int mSavedIndex;
		bool mActive;
		bool mIsDefaultData;
		Key mVersionCreatedKey;
		IAction mVersionCreated;

		/// <summary>
		/// Holds cell XML from the constructor until SectionCells first builds cells from it; while
		/// it is non-null, Saved and AppendSaveCommand skip the cell tags.
		/// </summary>
		XmlNodeList mSectionCellNodeList;
		#endregion

		#region Pseudo-Private: Methods for ENCSectionSet


		/// <summary>
		/// Builds a create command for the section set with a data element carrying the name, the
		/// one-based position, the section type reference and each cell's export data, plus a
		/// target path ending in a section node at the same position; for index 0, both positions
		/// are written as "1".
		/// </summary>
		void AppendCreateCommand (XmlDocument doc)
		{
			XmlElement vCreateCommand = XmlCommand.CreateCreateCommand(doc, mSectionSet.SectionNodeName, "end", mSectionSet);
			XmlElement vDataNode = (XmlElement)(vCreateCommand.AppendChild(doc.CreateElement("data")));
			vDataNode.SetAttribute("name", Name);
			vDataNode.SetAttribute("position", (Index + 1).ToString());
			SectionConfiguration.AppendReference(vDataNode, "create");
			// Reading SectionCells here may build the cells lazily; for a section that was never
			// saved, they start out as an empty set.
			foreach (ENCSectionCell vSectionCell in SectionCells)
			{
				vSectionCell.AppendData(vDataNode, "export");
			}
			XmlElement vTargetPathNode = (XmlElement)(vCreateCommand.AppendChild(doc.CreateElement("targetPath")));
			XmlElement vSectionNode = (XmlElement)(mSectionSet.AppendPath(vTargetPathNode).
				AppendChild(doc.CreateElement(mSectionSet.SectionNodeName)));
			vSectionNode.SetAttribute("position", (Index + 1).ToString());
		}

		// AppendCreateCommand is called instead if this section was created in this session:
		internal void AppendSaveCommand (XmlDocument doc)
		{
			// A section with neither a key nor the created flag does not yet exist on the server,
			// so a full create command replaces the save command.
			if (!NeedChangesAppended) {
				AppendCreateCommand(doc);
				return;
			}

			// The section's own save command is skipped only when the base flag is set and the
			// index is unchanged since the last save; a move alone, such as from index 2 to 3, is
			// enough to write it.
			if (!(base.Saved && mSavedIndex == Index))
				XmlCommand.AppendSaveCommand(this, doc);

			// Cell tags are visited only after the cached XML has been turned into cells, and only
			// tags already checked get their own save commands.
			if (mSectionCellNodeList == null)
			{
				// update any cell tags that need it
				foreach (ENCSectionCell vSectionCell in SectionCells)
				{
					if (vSectionCell.IsTagChecked)
						vSectionCell.Tag.AppendSaveCommand(doc);
				}
			}
		}

		/// <summary>
		/// Adds a getData command with the requested depth, addressed by this section's path.
		/// </summary>
		internal void AppendGetDataCommand (XmlDocument doc, string depth)
		{
			XmlElement vGetDataCommand = XmlCommand.AppendCommand(doc, "getData");
			vGetDataCommand.SetAttribute("depth", depth);
			AppendPath(vGetDataCommand);
		}

		// Called by SectionSet.SetData:
		internal void CreateSectionCells(XmlNodeList newData)
		{
			// Builds cells from the supplied nodes, replacing whichever cell set was held before.
			mSectionCells = new ENCSectionCells(Connection, this, newData);
		}

		/// <summary>
		/// Reports whether every field of the section type has a cached cell whose tag is checked.
		/// </summary>
		internal bool AreSectionCellsChecked
		{
			get
			{
				// A keyless section or a disconnected connection counts as checked, since there is
				// nothing that could be fetched.
				if (Key == null || !((ENCConnection)Connection).IsConnected)
					return true;

				// A cached cell set whose size differs from the field count is dropped; for
				// example, 5 fields and 4 cells drop the cache, and the result becomes false.
				if (null != mSectionCells && mSectionCells.Count != SectionConfiguration.Fields.Count)
					mSectionCells = null;

				// If no cell nodes are in the cache:
				if (mSectionCells == null)
					return false;

				// Check the cached cells:
				foreach (ENCField vField in SectionConfiguration.Fields)
				{
					if (!mSectionCells.ContainsKey(vField) || !((ENCSectionCell)mSectionCells[vField]).IsTagChecked)
						return false;
				}
				return true;
			}

		}

		#endregion

		#region ISection Members

		/// <summary>
		/// Lets the section type cancel the rename or replace the name, then checks length and
		/// case-insensitive uniqueness within the set, and raises the changing, caching, renamed
		/// and changed notifications around the assignment.
		/// </summary>
		public void Rename (string newName)
		{
			// The description is captured before renaming, so the change text names the section as
			// it was.
			string vDescription = "Rename " + Description();

			// Notify type, can cancel or change name:
			SectionRenamingEventArgs vSectionRenamingEventArgs = new SectionRenamingEventArgs(this, newName);
			((ENCSectionType)SectionConfiguration).OnRenamingSection(vSectionRenamingEventArgs);
			if (vSectionRenamingEventArgs.Cancel)
				return;
			// From here on the name comes from the event args, so a replacement supplied by the
			// section type is what gets validated.
			newName = vSectionRenamingEventArgs.NewName;

			// Here an over-long name is rejected, whereas assigning Name directly would truncate
			// it instead.
			if (newName.Length > 255)
				throw new System.ArgumentException("the name \"" + newName + "\" is too long (the name of a section cannot be more than "
					+ 255.ToString() + " characters)");

			foreach (ENCSection vOldSection in SectionSet)
			{
				// Both names are lowercased, so "Notes" and "notes" clash; the section itself is
				// excluded, so a change of casing of its own name is allowed.
				if (!object.ReferenceEquals(vOldSection, this) && vOldSection.Name.ToLower() == newName.ToLower())
					throw new System.ArgumentException("the name \"" + newName + "\" is already in use");
			}

			((ENCConnection)Connection).OnContentChanging(this);
			((ENCConnection)Connection).OnContentCaching(this);

			Name = newName;
			((ENCConnection)Connection).OnSectionRenamed(this);

			SectionEventArgs vSectionEventArgs = new SectionEventArgs(this);
			((ENCSectionType)SectionConfiguration).OnRenamedSection(vSectionEventArgs);

			((ENCConnection)Connection).OnContentChanged(this, vDescription + " to \"" + Name + "\"");
		}

		public ISectionCell VersionSectionCell (ISectionCell sectionCell, IAction version)
		{
			// The section set makes a versioned copy of this section, and the cell for the same
			// field is returned from that copy, not from this section.
			ISection vNewSection = ((ENCSectionSet)SectionSet).VersionSection(this, version);
			return vNewSection.SectionCells[sectionCell.Field];
		}

		/// <summary>
		/// Saved requires the base flag and an index unchanged since the last save. Once cells have
		/// been built, every checked cell tag must also be saved; unchecked tags do not count.
		/// </summary>
		public override bool Saved
		{
			get
			{
				if (!base.Saved)
					return false;

				if (mSavedIndex != Index)
					return false;

				// Are the Tags all saved? If section cells are not in cache, don't call them "unsaved":
				if (mSectionCellNodeList == null)
				{
					foreach (ENCSectionCell vSectionCell in SectionCells)
					{
						if (vSectionCell.IsTagChecked && !vSectionCell.Tag.Saved)
							return false;
					}
				}
				return true;
			}
			set
			{
				base.Saved = value;
				// Setting false clears only the base flag and leaves the tags and the saved index
				// untouched.
				if (value)
				{
					// Set the cell Tag's Saved state also:
					if (mSectionCells != null)
					{
						// Cells are visited only when they already exist, so marking the section
						// saved never triggers a lazy load.
						foreach (ENCSectionCell vSectionCell in SectionCells)
						{
							if (vSectionCell.IsTagChecked)
								vSectionCell.Tag.Saved = true;
						}
					}
					mSavedIndex = Index;
				}
			}
		}

		/// <summary>
		/// Builds a new command document that holds one getHistory command for this section.
		/// </summary>
		XmlDocument GetHistoryCommand()
		{
			XmlDocument vDatabaseCommandsDoc = new XmlDocument();
			XmlElement vGetHistoryCommand = XmlCommand.AppendCommand(vDatabaseCommandsDoc, "getHistory");
			XmlCommand.AppendObjectNode(this, vGetHistoryCommand);
			return vDatabaseCommandsDoc;
		}

		public XmlElement History
		{
			get
			{
				// Every read sends a command to the server, with no caching, and returns the
				// getHistory element of the results, or null if there is none.
				XmlElement vDatabaseResultsRoot = ((ENCConnection)Connection).DoCommands(GetHistoryCommand());
				return (XmlElement)(vDatabaseResultsRoot.SelectSingleNode("getHistory"));
			}
		}

		/// <summary>
		/// "create" copies the name and per-cell data from an export-style element, while "created"
		/// records the outcome of a create; any other format does nothing.
		/// </summary>
		internal void SetData (string format, XmlElement contents)
		{
			switch (format)
			{
				case "create":
				{
					if (contents.HasAttribute("name"))
						Name = contents.GetAttribute("name");

					foreach (XmlElement vObjectNode in contents.SelectNodes("object"))
					{
						XmlElement vFieldNode = (XmlElement)(vObjectNode.SelectSingleNode("field"));
						IField vField;
						// A field is found by name when the section type knows that name, and
						// otherwise by key; an object node with no field element, or with neither
						// attribute, is skipped.
						if (vFieldNode != null && vFieldNode.HasAttribute("name")
							&& SectionConfiguration.Fields.ContainsName(vFieldNode.GetAttribute("name")))
							vField = SectionConfiguration.Fields[vFieldNode.GetAttribute("name")];
						else if (vFieldNode != null && vFieldNode.HasAttribute("key"))
							vField = SectionConfiguration.Fields[new Key(vFieldNode.GetAttribute("key"))];
						else
							vField = null;

						if (vField != null)
						{
							ENCSectionCell vSectionCell = (ENCSectionCell)SectionCells[vField];
							vSectionCell.SetData("create", vObjectNode);
						}
					}
					break;
				}

				case "created":
				{
					// The flag is set first, so the section counts as existing even when it was
					// created without being saved.
					mCreated = true;

					// If contents is null, this section was created without being saved
					if (contents == null)
					{
						// Each cell is told that it was created with no data.
						foreach (ENCSectionCell vSectionCell in SectionCells)
						{
							vSectionCell.SetData("created", null);
						}
					}

						// Otherwise the section was saved; set its information
					else
					{
						if (contents.HasAttribute("key"))
							Key = new Key(contents.GetAttribute("key"));

						// The section set is told only after the key has been assigned.
						mSectionSet.CreatedSection(this);

						XmlElement vVersionCreatedNode = (XmlElement)(contents.SelectSingleNode("versionCreated"));
						if (vVersionCreatedNode != null && vVersionCreatedNode.HasAttribute("key"))
						{
							mVersionCreatedKey = new Key(vVersionCreatedNode.GetAttribute("key"));
							// Clearing the cached action makes VersionCreated look up the new key
							// on its next read.
							mVersionCreated = null;
						}

						foreach (XmlElement vObjectNode in contents.SelectNodes("object"))
						{
							// Find field of section cell
							XmlElement vFieldNode = (XmlElement)(vObjectNode.SelectSingleNode("field"));
							IField vField;
							if (vFieldNode != null && vFieldNode.HasAttribute("name")
								&& SectionConfiguration.Fields.ContainsName(vFieldNode.GetAttribute("name")))
								vField = SectionConfiguration.Fields[vFieldNode.GetAttribute("name")];
							else if (vFieldNode != null && vFieldNode.HasAttribute("key"))
								vField = SectionConfiguration.Fields[new Key(vFieldNode.GetAttribute("key"))];
							else
								vField = null;

							// Set data on the section cell:
							if (vField != null)
							{
								ENCSectionCell vSectionCell = (ENCSectionCell)SectionCells[vField];
								// Each cell receives the version-created key before its data; when
								// the result has no versionCreated, the previously held key is
								// passed instead.
								vSectionCell.AppendVersionKey(mVersionCreatedKey);
								vSectionCell.SetData("created", vObjectNode);
							}
						}
					}
					// Recording the index and setting Saved marks both the section and its checked
					// cell tags as saved.
					mSavedIndex = Index;
					Saved = true;
					break;
				}
			}
		}

		/// <summary>
		/// Follows the same steps as the "created" case of SetData, but is stricter. An object node
		/// without a field element, or a field element with neither name nor key, throws a
		/// FrameworkException, and a name is looked up without first checking that the type has it.
		/// The null case walks the type's fields rather than the cells.
		/// </summary>
		private void SetCreatedData(XmlElement contents)
		{
			mCreated = true;

			// If contents is null, this section was created without being saved
			if (contents == null)
			{
				foreach (IField vField in SectionConfiguration.Fields)
				{
					((ENCSectionCell)SectionCells[vField]).SetData("created", null);
				}
			}
				// Otherwise the section was saved; set its information
			else
			{
				if (contents.HasAttribute("key"))
					Key = new Key(contents.GetAttribute("key"));

				mSectionSet.CreatedSection(this);

				XmlElement vVersionCreatedNode = (XmlElement)(contents.SelectSingleNode("versionCreated"));
				if (vVersionCreatedNode != null && vVersionCreatedNode.HasAttribute("key"))
				{
					mVersionCreatedKey = new Key(vVersionCreatedNode.GetAttribute("key"));
					mVersionCreated = null;
				}

				foreach (XmlElement vObjectNode in contents.SelectNodes("object"))
				{
					// Find field of section cell
					XmlElement vFieldNode = (XmlElement)(vObjectNode.SelectSingleNode("field"));
					if (vFieldNode == null)
						throw new FrameworkException("there is no field specification for an object");

					IField vField;
					if (vFieldNode.HasAttribute("name"))
						vField = SectionConfiguration.Fields[vFieldNode.GetAttribute("name")];
					else if (vFieldNode.HasAttribute("key"))
						vField = SectionConfiguration.Fields[new Key(vFieldNode.GetAttribute("key"))];
					else
						throw new FrameworkException("the field node has no name nor key attribute");

					// Set data on the section cell:
					ENCSectionCell vSectionCell = (ENCSectionCell)SectionCells[vField];
					vSectionCell.AppendVersionKey(mVersionCreatedKey);
					vSectionCell.SetData("created", vObjectNode);
				}
			}
			mSavedIndex = Index;
			Saved = true;
		}

		// Called by SectionCell when it changes:
		public void OnContentChanged (IENContentObject contentObject, string description)
		{
			// A change from a cell clears the default-data flag, which marks the section unsaved
			// if the flag was set, and then forwards the change to the section set's container.
			IsDefaultData = false;
			mSectionSet.Container.OnContentChanged(contentObject, description);
		}

		// Called by SectionCell before it's about to change:
		public void OnContentChanging (IENContentObject contentObject)
		{
			// Clears the same flag, but forwards to the section set itself rather than to its
			// container.
			IsDefaultData = false;
			mSectionSet.OnContentChanging(contentObject);
		}

		public ISectionConfiguration SectionConfiguration
		{
			get
			{
				// Resolved lazily and cached: by key when it is known, otherwise by name, in which
				// case the found type's key is remembered. If neither is known, or the name lookup
				// yields null, null is returned and the next read tries again.
				if (mSectionType == null)
				{
					if (mSectionTypeKey != null)
						mSectionType = (ENCSectionType)Connection.SectionTypes[mSectionTypeKey];
					else if (mSectionTypeName!=null)
					{
						mSectionType = (ENCSectionType)Connection.SectionTypes[mSectionTypeName];
						if (mSectionType != null)
							mSectionTypeKey = mSectionType.Key;
					}
				}

				return mSectionType;
			}
		}

		public bool IsEditable
		{
			get {return mSectionSet.IsEditable(this);}
		}

		#endregion

		#region IENCollectionObject Members
		/// <summary>
		/// Marks the section saved, then reads the result. A section node with a key is applied as
		/// created data, and a node without a key adds nothing more. No node, or no result at all,
		/// is handled as a section created without being saved.
		/// </summary>
		void IENCollectionObject.OnSaved(XmlElement resultParent)
		{
			Saved = true;
			mSavedIndex = Index;
			if (resultParent != null
				&& resultParent.SelectSingleNode(mSectionSet.SectionNodeName) != null)
			{
				XmlElement vSavedNode = (XmlElement)(resultParent.SelectSingleNode(mSectionSet.SectionNodeName));
				if (vSavedNode.HasAttribute("key"))
				{
					SetCreatedData(vSavedNode);
				}
			}
			else
			{
				SetCreatedData(null);
			}
		}
		#endregion

		#region ISection Members

		public ISectionSet SectionSet
		{
			get { return mSectionSet; }
		}

		public bool IsActive
		{
			get
			{
				return mActive;
			}
			set
			{
				// Only a real change marks the section unsaved; assigning the same value leaves
				// Saved alone, and IsDefaultData follows the same rule.
				if (mActive != value)
				{
					mActive = value;
					Saved = false;
				}
			}
		}

		public bool IsDefaultData
		{
			get
			{
				return mIsDefaultData;
			}
			set
			{
				if (mIsDefaultData != value)
				{
					mIsDefaultData = value;
					Saved = false;
				}
			}
		}

		public IAction Version
		{
			get { return mSectionSet.Version; }
		}

		/// <summary>
		/// Prefers the key of the resolved action and otherwise falls back to the stored key, so it
		/// works before the action has been looked up.
		/// </summary>
		internal Key VersionCreatedKey
		{
			get
			{
				if (mVersionCreated != null)
					return mVersionCreated.Key;
				else if (mVersionCreatedKey != null)
					return mVersionCreatedKey;
				else
					return null;
			}
		}

		public IAction VersionCreated
		{
			get
			{
				// The action is looked up only when a key is stored and the section set has a
				// collection; with no collection it stays null, and the lookup is retried on the
				// next read.
				if (mVersionCreated == null && mVersionCreatedKey != null)
				{
					if (mSectionSet.Collection != null)
					{
						mVersionCreated = mSectionSet.Collection.Actions[mVersionCreatedKey];
					}
					else
					{
						mVersionCreated = null;
					}
				}
				return mVersionCreated;
			}
		}

		/// <summary>
		/// True when cell data is held locally, either as unprocessed XML or as built cells.
		/// </summary>
		internal bool CheckLocalSectionDataCache ()
		{
			if (mSectionCellNodeList != null || mSectionCells != null)
				return true;
			return false;
		}

		public ISectionCells SectionCells
		{
			get
			{
				// Builds cells from the first available source: the cached XML, which is then
				// released; a database fetch at "initialize" depth when the section is created,
				// keyed and connected; or otherwise an empty set.
				if (mSectionCells == null)
				{
					// Is there data in the XML cache?
					if (mSectionCellNodeList != null && mSectionCellNodeList.Count > 0)
					{
						mSectionCells = new ENCSectionCells(Connection, this, mSectionCellNodeList);
						mSectionCellNodeList = null;
					}

					// If this section exists in the database, get the data from there:
					else if (mCreated && Key!=null && ((ENCConnection)Connection).IsConnected)
					{
						// This fetch runs again whenever the cells have been dropped, as
						// AreSectionCellsChecked and Dispose can do.
						XmlNodeList vObjectNodes = XmlCommand.GetData(this, Connection, "initialize").SelectNodes("object");
						mSectionCells = new ENCSectionCells(Connection, this, vObjectNodes);
					}

					// Otherwise, this section was created without being saved:
					else
					{mSectionCells = new ENCSectionCells(Connection, this);}
				}

				return mSectionCells;
			}
		}

		#endregion

		#region IObject Members

		protected override string DescriptionNoun
		{
			get { return "section"; }
		}

		protected override string NodeName
		{
			get { return mSectionSet.SectionNodeName; }
		}

		protected override string TitleNoun
		{
			get { return "Section"; }
		}

		/// <summary>
		/// Builds the noun and the quoted name, capitalising the noun only under CaseModify, and
		/// appends " of " plus the set's description unless the set is missing, Unqualified is set,
		/// or Simple is set while the set's collection is its container. For example, noun
		/// "Section", name "A" and flags 0 give section "A" of the set's description.
		/// </summary>
		public override string Description (DescriptionUsages flags)
		{
			string vContainerPrefix, vContainerTitleNoun;
			if (SectionSet == null)
			{
				vContainerPrefix = "";
				vContainerTitleNoun = "Section";
			}
			else
			{
				vContainerPrefix = SectionSet.Description(flags);
				vContainerTitleNoun = SectionSet.Container.SectionTitleNoun;
			}

			string vDescriptionString;
			if (((flags & DescriptionUsages.CaseModify) != 0))
				vDescriptionString = vContainerTitleNoun + " \"" + Name + "\"";
			else
				vDescriptionString = vContainerTitleNoun.ToLower() + " \"" + Name + "\"";

			if (SectionSet == null)
				return vDescriptionString;
			if ((flags & DescriptionUsages.Unqualified) == DescriptionUsages.Unqualified)
				return vDescriptionString;
			if ((flags & DescriptionUsages.Simple) == 0 || (!object.ReferenceEquals(SectionSet.Collection, SectionSet.Container)))
				return vDescriptionString + " of " + vContainerPrefix;
			else
				return vDescriptionString;
		}

		public override XmlElement AppendData (XmlElement rootNode, string depth)
		{
			XmlElement vObjectNode = base.AppendData(rootNode, depth);
			// active is written at every depth, while versionCreated and isDefaultData are left
			// out of "export" output.
			vObjectNode.SetAttribute("active", XmlConvert.ToString(mActive));
			if (depth != "export")
			{
				if (mVersionCreatedKey != null)
				{
					XmlElement vVersionCreatedNode = (XmlElement)(vObjectNode.AppendChild(
						rootNode.OwnerDocument.CreateElement("versionCreated")));
					vVersionCreatedNode.SetAttribute("key", mVersionCreatedKey.ToString());
				}
				// Don't output mIsDefaultData for "export", it would never exist
				vObjectNode.SetAttribute("isDefaultData", XmlConvert.ToString(mIsDefaultData));
			}
			SectionConfiguration.AppendReference(vObjectNode, depth);

			// Input data contains no child data:
			if (depth != "initializeContainers" && depth != "save")
			{
				// Skipping cells for "initializeContainers" and "save" also avoids a lazy cell
				// load at those depths.
				foreach (ISectionCell vSectionCell in SectionCells)
				{
					vSectionCell.AppendData(vObjectNode, depth);
				}
			}
			return vObjectNode;
		}

		public override XmlElement	AppendPath (XmlElement rootNode)
		{
			return AppendPath(rootNode, false);
		}

		/// <summary>
		/// A keyless section is addressed by one-based position and a saved one by key; for
		/// example, index 0 with no key gives position="1". The node is attached under the
		/// container's path and returned, so callers can append further steps.
		/// </summary>
		public override XmlElement	AppendPath (XmlElement rootNode, bool isPersistent)
		{
			XmlElement sectionNode = rootNode.OwnerDocument.CreateElement(mSectionSet.SectionNodeName);
			if (Key == null)
				sectionNode.SetAttribute("position", (Index + 1).ToString());
			else
				sectionNode.SetAttribute("key", Key.ToString());
			mSectionSet.Container.AppendPath(rootNode, isPersistent).AppendChild(sectionNode);
			return sectionNode;
		}

		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				// Names over 255 characters are cut to 252 characters plus "...", giving exactly
				// 255; a 300-character name keeps its first 252.
				if (value.Length > 255)
					base.Name = value.Substring(0, 252) + "...";
				else
					base.Name = value;
			}
		}


		/// <summary>
		/// Resolves an "object" path step to a cell by field key, by one-based field position or by
		/// field name, and position "all" returns a new list of all cells; any other step or type
		/// throws ResolveException.
		/// </summary>
		public IENObject Resolve(string toType, XmlNode whoseNode)
		{
			switch (toType)
			{
				case "object":
				{
					if (whoseNode.LocalName == "key")
						return SectionCells[SectionConfiguration.Fields[new Key(whoseNode.InnerText)]];
					else if (whoseNode.LocalName == "position")
					{
						if (whoseNode.InnerText == "all")
						{
							ENList<ISectionCell> sectionCells = new ENList<ISectionCell>();
							foreach (ISectionCell cell in this.SectionCells)
								sectionCells.Add(cell);
							return sectionCells;
						}
						try
						{
							// The position is one-based, so "1" maps to the first field; text that
							// is not a number is turned into a ResolveException.
							return SectionCells[SectionConfiguration.Fields[int.Parse(whoseNode.InnerText)-1]];
						}
						catch (FormatException)
						{
							throw new ResolveException("the position \"" + whoseNode.InnerText + "\" is not recognized");
						}
					}
					else if (whoseNode.LocalName == "name")
					{
						IField cellField = SectionConfiguration.Fields[whoseNode.InnerText];
						if (cellField == null)
							throw new ResolveException("the field name \"" + whoseNode.InnerText + "\" is not recognized");
						return SectionCells[cellField];
					}
					else
						throw new ResolveException(toType, this);
				}
				default:
					throw new ResolveException(toType, this);
			}
		}

		#endregion

		internal bool Created
		{
			set { mCreated = value; }
		}

		/// <summary>
		/// False means the section has neither a key nor the created flag, and AppendSaveCommand
		/// then sends a create command.
		/// </summary>
		public bool NeedChangesAppended
		{
			get { return Key != null || mCreated; }
		}

		/// <summary>
		/// Finds the section for an object: the object itself if it is a section, the first section
		/// of a section set, of a collection's set or of a reference target's set, or the section
		/// of a section-cell object. Empty sets and any other kind of object throw
		/// ArgumentException.
		/// </summary>
		public static ISection GetSection(IENObject obj)
		{
			if (obj is ISection)
				return (ISection)obj;

			if (obj is ISectionSet)
			{
				ISectionSet sectionSet = (ISectionSet)obj;
				if (sectionSet.Count == 0)
					throw new System.ArgumentException(string.Format("{0} contains no sections", obj.Description()));
				return sectionSet[0];
			}

			if (obj is ICollection)
			{
				ISectionSet sectionSet = ((IENSectionSetHost)obj).SectionSet;
				if (sectionSet.Count == 0)
					throw new System.ArgumentException(string.Format("{0} contains no sections", obj.Description()));
				return sectionSet[0];
			}

			if (obj is IReference)
			{
				ISectionSet sectionSet = ((IENSectionSetHost)((IReference)obj).Target).SectionSet;
				if (sectionSet.Count == 0)
					throw new System.ArgumentException(string.Format("{0} contains no sections", obj.Description()));
				return sectionSet[0];
			}

			if (obj is IENSectionCellObject)
				return ((IENSectionCellObject)obj).SectionCell.Section;

			throw new System.ArgumentException(string.Format("sections can not be identified from {0}", obj.Description()));
		}

		#region Section Notes

		/// <summary>
		/// Holds the objects in this section that carry a note; the collection is told when this
		/// list becomes non-empty or empty.
		/// </summary>
		List<IENNotedObject> notedObjects = new List<IENNotedObject>();

		// Called by order object when it has retrieved its note
		internal void LoadNotes(XmlElement notesElement)
		{
			// Each note's path is resolved through the connection. Notes whose object cannot be
			// resolved, or is not a noted object, are dropped silently; the rest give their object
			// the note node and join the list.
			foreach (XmlElement note in notesElement.SelectNodes("note"))
			{
				try
				{
					IENObject obj = Connection.Resolve(((XmlElement)note.SelectSingleNode("path/*")), null);
					if (obj is IENNotedObject)
					{
						((IENNotedObject)obj).NoteNode = note;
						notedObjects.Add((IENNotedObject)obj);
					}
				}
				catch (ResolveException)
				{
					// The noted object is not in the configuration:
				}
				catch (KeyNotFoundException) {}
			}
		}

		// Called by order object, its child objects, and Add/Remove Notes
		internal void SaveNotes ()
		{
			// Sends every note of the section in one saveNotes command, so each add, change or
			// remove rewrites all the notes.
			XmlDocument doc = new XmlDocument();
			XmlElement command = XmlCommand.AppendCommand(doc, "saveNotes");
			XmlCommand.AppendObjectNode(this, command);
			XmlElement sectionNode = (XmlElement)command.AppendChild(doc.CreateElement("section"));
			XmlElement pathNode = (XmlElement)sectionNode.AppendChild(doc.CreateElement("path"));
			XmlElement notesNode = (XmlElement)sectionNode.AppendChild(doc.CreateElement("notes"));
			AppendPath(pathNode);
			// Reading NotedObjects first synchronizes with the collection, and each note node is
			// imported because it belongs to another document.
			foreach (IENNotedObject obj in NotedObjects)
			{
				notesNode.AppendChild(doc.ImportNode(obj.NoteNode, true));
			}
			((ENCConnection)Connection).DoCommands(doc);
		}

		/// <summary>
		/// Only sections held by a collection and already saved with a key can take notes, and each
		/// object can carry only one note.
		/// </summary>
		public void AddNote(IENNotedObject obj, XmlElement noteNode)
		{
			if (!(SectionSet.RootContainer is ICollection))
				throw new System.InvalidOperationException("notes can only be added to sections contained in collections");
			if (Key == null)
				throw new System.InvalidOperationException("notes can only be added to sections that have been saved in the central database");
			if (obj.NoteNode == null)
			{
				// Append the path of the object
				if (noteNode.SelectSingleNode("path") == null)
				{
					// The object's path is added only when the note has none, so that LoadNotes
					// can later resolve it.
					XmlElement pathNode = (XmlElement)noteNode.AppendChild(noteNode.OwnerDocument.CreateElement("path"));
					obj.AppendPath(pathNode);
				}

				// Add a note onto the object:
				obj.NoteNode = noteNode;
				// The first note registers the section with the collection before the object is
				// added to the list.
				if (notedObjects.Count == 0)
					((ENCCollection)SectionSet.Collection).AddNotedSection(this);
				notedObjects.Add(obj);

				// Save notes and notify connection:
				SaveNotes();
				((ENCConnection)Connection).OnNoteAdded(this, obj);
			}
			else
				throw new System.InvalidOperationException("the specified object already has an associated note");
		}

		public void ChangeNote(IENNotedObject obj, XmlElement noteNode)
		{
			// Replaces the note of an object that already has one and rewrites all notes; unlike
			// AddNote, it does not check for a key.
			if (!(SectionSet.RootContainer is ICollection))
				throw new System.InvalidOperationException("Notes can only be added to sections contained in collections");
			if (obj.NoteNode != null)
			{
				// Change the note on the object:
				obj.NoteNode = noteNode;

				// Save notes and notify connection:
				SaveNotes();
				((ENCConnection)Connection).OnNoteChanged(this, obj);
			}
			else
				throw new System.InvalidOperationException("the specified object does not contain a note");
		}

		public void RemoveNote(IENNotedObject obj)
		{
			if (!(SectionSet.RootContainer is ICollection))
				throw new System.InvalidOperationException("Notes can only be added to sections contained in collections");
			// An object without a note is ignored, and removing the last note unregisters the
			// section from the collection.
			if (obj.NoteNode != null)
			{
				notedObjects.Remove(obj);
				if (notedObjects.Count == 0)
					((ENCCollection)SectionSet.Collection).RemoveNotedSection(this);
				obj.NoteNode = null;
				SaveNotes();
				((ENCConnection)Connection).OnNoteRemoved(this, obj);
			}
		}

		public IList<IENNotedObject> NotedObjects
		{
			get
			{
				if (SectionSet.Collection != null)
				{
					// Synchronize the list before returning
					((ENCCollection)SectionSet.Collection).CheckNotes();
				}
				// A read-only view of the live list, so later adds and removes show through it.
				return notedObjects.AsReadOnly();
			}
		}

		/// <summary>
		/// Clears the notes locally and raises the cleared event, without sending a saveNotes
		/// command.
		/// </summary>
		internal void ClearNotes()
		{
			if (notedObjects != null)
			{
				foreach (IENNotedObject obj in notedObjects)
				{
					obj.NoteNode = null;
				}
				notedObjects.Clear();
				((ENCConnection)Connection).OnNotesCleared(this);
			}
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Releases the built cells; a later SectionCells read builds them again from whichever
		/// source is still available.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (mSectionCells != null)
			{
				mSectionCells.Dispose();
				mSectionCells = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
