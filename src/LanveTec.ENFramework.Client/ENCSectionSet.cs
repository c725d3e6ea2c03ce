using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using System.Collections;

namespace LanveTec.ENFramework.Client
{
    /// <summary>
    /// A collection of <see cref="ENCSection"/> object contained in a <see cref="ENCCollection"/>.
    /// The <see cref="ENCObjectCollection&lt;LanveTec.ENFramework.Client.ENCSection&gt;.Resolve"/> method
    /// is overridden to handle resolving deleted sections.
    /// </summary>
    public class ENCSectionSet : ENCObjectCollection<ISection>, ISectionSet, IENContainer
    {
    	private ENCConnection mConnection;
    	private Key mKey;
    	private IENSectionContainer mContainer;
    	private bool mAreSectionsPreloaded = false;
    	private bool mSaved;
		/// <summary>
		/// Holds removed sections until the next save, so their delete commands can be sent and
		/// Resolve can report them as deleted.
		/// </summary>
		private List<ISection> mDeletedObjects;

        #region constructors
    	/// <summary>
    	/// Constructor used when no XML has yet been retrieved from the EN server.
    	/// </summary>
    	/// <param name="connection">The connection object used to communicate with ENServer</param>
    	/// <param name="container">The object that contains this section set</param>
        public ENCSectionSet(IConnection connection, IENKeyedObject container)
            : base(connection, ((IENSectionContainer)container).SectionNodeName, container)
        {
            mConnection = (ENCConnection) connection;
        	mContainer = ((IENSectionContainer) container);
        	mKey = container.Key;
        	mSaved = true;
        }

    	internal void InitializeSections(XmlNodeList newData)
    	{
    	    // Positions are rewritten from document order, 1-based, so each index follows the
    	    // order of the elements. For example, the third element gets position "3" and index 2.
    	    for (int i = 0; i < newData.Count; i++)
    	    {
    	        ((XmlElement) (newData[i])).SetAttribute("position", (i + 1).ToString());
    	    }
    		LoadXmlNodeList(newData);
    		mAreSectionsPreloaded = true;
    		// Sections loaded from server data already exist there, so they are marked as created.
    		foreach (ENCSection s in this)
    			s.Created = true;
    	}

    	private void SetInitialData(XmlElement contents)
    	{
    		// The sectionCount attribute marks data that includes the sections. Without it, the
    		// sections stay unloaded until CheckSections fetches them.
    		if (contents.HasAttribute("sectionCount"))
    		{
				InitializeSections(contents.SelectNodes(mContainer.SectionNodeName));
    		}
    	}

    	/// <summary>
    	/// Constructor used when section set XML has been retrieved from the EN server.
    	/// </summary>
    	/// <param name="connection">The connection object used to communicate with ENServer</param>
    	/// <param name="container">The object that contains this section set</param>
    	/// <param name="sectionSetElement">The section set element retrieved from the EN server</param>
        public ENCSectionSet(IConnection connection, IENKeyedObject container, XmlElement sectionSetElement)
            : base(connection, ((IENSectionContainer)container).SectionNodeName, container)
        {
            mConnection = (ENCConnection) connection;
        	mContainer = ((IENSectionContainer) container);
        	mKey = container.Key;
        	mSaved = true;
        	if (sectionSetElement != null)
        		SetInitialData(sectionSetElement);
        }

    	internal void CreatedSection(ENCSection sec)
    	{
    		OnSetKey(sec);
    	}
        #endregion

        #region IENCollectionObject methods and properties
        /// <summary>
        /// Copies data extracted from an XmlElement into the current instance.
        /// </summary>
        /// <param name="format">"initialize", indicating the XmlElement (contents) is for initialiation data 
        /// in which just the name, key, and series sets are provided or "cache", indicating content
        /// data for all the properties is provided, or "created" indicating that additional data
        /// (such as automatically generate primary key) is provided after creating a new object</param>
        /// <param name="contents">The XmlElement that contains the data.</param>
        public void SetData(string format, object contents)
        {
            switch (format)
            {
                // "initialize" loads sections only when they are present, "cache" always loads,
                // "created" passes server results to the sections, and "create" adds new sections.
                case "initialize":
                    if (contents != null)
                    {
            	        XmlElement data = (XmlElement) contents;
            	        if(data.HasAttribute("sectionCount"))
                			InitializeSections(data.SelectNodes(this.SectionNodeName));
                    }
                    break;
                case "cache":
                	InitializeSections(((XmlElement) contents).SelectNodes(this.SectionNodeName));
                    break;
                case "created":
                    if (contents == null)
                    {
                        foreach (ENCSection obj in this)
                        {
                            obj.SetData(format, null);
                        }
                    }
                    else
                    {
	                    XmlElement data = (XmlElement) contents;
                        foreach (XmlElement element in data.SelectNodes(this.SectionNodeName))
                        {
        					// Each result is matched to its section by its 1-based position
        					// attribute.
        					ISection sec = this[NonNull.NonNullNumber(element.GetAttribute("position")) - 1];
							((ENCSection)sec).SetData(format, element);
                        }
                    }
                    break;
				case "create":
					XmlElement newData = (XmlElement) contents;
					foreach(XmlElement e in newData.SelectNodes(this.SectionNodeName))
					{
						XmlElement typeElement = (XmlElement) e.SelectSingleNode("sectionType");
						if(typeElement == null)
							throw new ArgumentException("the specified section node does not have a contained specified section type");
						ISectionType sectionType;
						if(typeElement.HasAttribute("name"))
						{
							// A name that is not found gets a descriptive error. A key goes
							// straight to the indexer.
							if(!this.Connection.SectionTypes.TryGet(typeElement.GetAttribute("name"), out sectionType))
								throw new ArgumentException("the section type name \"" + typeElement.GetAttribute("name") + "\" is not recognized");
						}
						else if(typeElement.HasAttribute("key"))
							sectionType = this.Connection.SectionTypes[new Key(typeElement.GetAttribute("key"))];
						else
							throw new ArgumentException("the specified section type node does not contain a name or key attribute");
						// New sections are copied from the first section of their section type's
						// own set and appended at the end, because -1 means append.
						DuplicateSection(sectionType.SectionSet[0], e, -1);
					}
                    break;
            }
        }
        #endregion

        #region methods and properties generated at design time
        /// <summary>
        /// Factory Method for <see cref="ENCSection"/> objects.
        /// </summary>
        /// <param name="contents">The XmlNode from which the new object will take its data.</param>
        /// <returns>A new <see cref="ENCSection"/> object.</returns>
        protected override ISection CreateENObject(XmlElement contents)
        {
        	return new ENCSection((ENCConnection) Connection, this, contents);
        }
    
		internal void AppendInitializeCommand(XmlDocument src, string depth)
		{
			// Adds nothing when the sections are already loaded, so the command document may stay
			// empty.
			if(!mAreSectionsPreloaded)
			{
				XmlElement commandNode = XmlCommand.AppendCommand(src, "getData");
				commandNode.SetAttribute("depth", depth);
				XmlElement getNode = src.CreateElement(this.Container.SectionSetNodeName);
				((IENObject)this.Container).AppendPath(commandNode).AppendChild(getNode);
			}
		}

		internal void AppendGetSectionsCommand(XmlDocument src, string depth)
		{
			XmlElement commandNode = XmlCommand.AppendCommand(src, "getData");
			commandNode.SetAttribute("depth", depth);
			XmlElement getNode = src.CreateElement(this.Container.SectionNodeName);
			// "all" asks for every section, not just one position.
			getNode.SetAttribute("position", "all");
			((IENObject)this.Container).AppendPath(commandNode).AppendChild(getNode);
		}

	    internal void CheckSections(string depth)
		{
	        // Sections are loaded at most once.
	        if (mAreSectionsPreloaded) { return; }
            // Offline, only a set that belongs to a collection can be filled, from the offline
            // cache. The set is marked loaded even when the cache has no entry.
            if (!((ENCConnection) Connection).IsConnected && Collection != null)
			{
                XmlElement cache = mConnection.OfflineConnection.LoadSectionSetElement((ENCCollection)Collection);
				if (cache != null)
				{
                    // The collection's own set and nested sets read different element names. A
                    // nested set of a collection type cannot be filled offline.
                    if (this == ((IENSectionSetHost)Collection).SectionSet)
                        InitializeSections(cache.SelectNodes(mContainer.SectionNodeName));
                    else
                    {
                        if ((Collection) is ICollectionType)
                            throw new FrameworkException("an unexpected collection type section set needs to be loaded from the offline database");
                        else
                            InitializeSections(cache.SelectNodes(this.SectionNodeName));
                    }
				}
			}
            else if (!((ENCConnection)Connection).IsConnected)
            {
                //we're offline and not an object passed for offline caching
                this.Count = 0;
            }
            else if (depth == "initialize")
            {
                // The collection's own set is filled through the collection's display data rather
                // than by a separate command.
                if (this.Collection == this.Container)
                {
                    ((ENCCollection)Collection).CheckDisplayData();
                }
                else
                {
                    XmlDocument doc = new XmlDocument();
                    AppendInitializeCommand(doc, depth);
                    XmlElement results = ((ENCConnection)Connection).DoCommands(doc);
                    // The answer to the single command sits under its first result element.
                    XmlElement sectionResults = (XmlElement)results.SelectSingleNode("*").SelectSingleNode(this.Container.SectionSetNodeName);
                    InitializeSections(sectionResults.SelectNodes(this.SectionNodeName));
                }
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                AppendGetSectionsCommand(doc, depth);
                XmlElement results = ((ENCConnection)Connection).DoCommands(doc);
                XmlNodeList sectionResults = results.SelectSingleNode("*").SelectNodes(this.SectionNodeName);
                InitializeSections(sectionResults);
            }
            mAreSectionsPreloaded = true;
		}

        public void CheckSections(ICollection<ISection> sections, string depth)
        {
            // Offline, sections keep unchecked cells.
            if (!((ENCConnection)Connection).IsConnected) { return; }

            List<ENCSection> requestedSections = new List<ENCSection>();
            XmlDocument doc = new XmlDocument();
            foreach (ENCSection sec in sections)
            {
                // Only sections whose cells are not yet checked are asked for, so a repeat call
                // sends no command.
                if (!sec.AreSectionCellsChecked)
                {
                requestedSections.Add(sec);
                    sec.AppendGetDataCommand(doc, depth);
                }
            }
            if (requestedSections.Count > 0)
            {
                XmlElement results = ((ENCConnection)Connection).DoCommands(doc);
                XmlNodeList getResults = results.SelectNodes("*");
                for (int i = 0; i < requestedSections.Count; i++)
                {
                    // The i-th result is taken as the answer for the i-th requested section, so
                    // each section must add exactly one command.
                    requestedSections[i].CreateSectionCells(getResults[i].SelectNodes(SectionNodeName + "/object"));
                }
            }
        }

        public void CheckSections(int firstIndex, int lastIndex, string depth)
        {
            List<ISection> sections = new List<ISection>();
            // Both ends are included. For example, 2 to 4 checks three sections.
            for (int i = firstIndex; i <= lastIndex; i++)
            {
                sections.Add(this[i]);
            }
            this.CheckSections(sections, depth);
        }

        internal bool AreSectionsChecked
    	{
    		get
    		{
    			return mAreSectionsPreloaded;
    		}
    	}

	    /// <summary>
	    /// Reading the count loads the sections at "initialize" depth.
	    /// </summary>
	    protected override void InitializeCount()
		{
            this.CheckSections("initialize");
		}

        private XmlDocument GetAttributesCommand()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement command = XmlCommand.AppendCommand(doc, "getData");
            command.SetAttribute("depth", "save");
            this.AppendPath(command);
            return doc;
        }
        #endregion

        #region ISectionSet members
        /// <summary>
        /// Determines if a new ISection object can be added to the SectionSet
        /// The implementation of this property simply calls the container's CanAddSection
        /// </summary>
		public bool CanAddSection(ISectionConfiguration sectionConfiguration)
		{
            // With no container, nothing can be added. A null configuration passes without raising
            // the section type's event, and otherwise the event's handlers decide.
            if(this.Container == null) return false;
            if(!Container.CanAddSection(sectionConfiguration)) return false;
            if(sectionConfiguration == null) return true;
            SectionAddEnabledEventArgs e = new SectionAddEnabledEventArgs(this, sectionConfiguration);
            ((ENCSectionType)sectionConfiguration).OnAddSectionEnabled(e);
            return e.Response;
		}

        /// <summary>
        /// Determines if an ISection object can be deleted from the SectionSet
        /// The implementation of this simply calls the container's CanDeleteSection
        /// </summary>
		public bool CanDeleteSection(ISection section)
		{
			return Container.CanDeleteSection(section);
		}

	    public bool CanRenameSection(ISection section)
	    {
            return Container.CanRenameSection(section); 
	    }
        /// <summary>
        /// Determines if an ISection object can be edited.
        /// The implementation of this simply calls the container's IsSectionEditable method.
        /// </summary>
        /// <param name="section">The section to test, passed on to the container</param>
		public bool IsEditable(ISection section)
		{
			return Container.IsSectionEditable(section);
		}

        /// <summary>
        /// Notifies the instance that the <paramref name="contentObject"/> is about to change. This
        /// method can be overridden to perform edit operations against the contentObject when an edit
        /// is about to take place. In the default implementation, this call is delegated to the parent
        /// container
        /// </summary>
        /// <param name="contentObject">A IENContentObject that is about to change (data about to be
        /// changed or deleted)</param>
        public void OnContentChanging(IENContentObject contentObject)
        {
            Container.OnContentChanging(contentObject);
        }
        void IENCollectionObject.OnSaved(System.Xml.XmlElement resultParent)
        {
            Saved = true; 
        }
        ISectionSet IENContentObject.SectionSet
        {
            get { return this; }
        }

        public bool Saved
        {
            get
            {
                // Unsaved if the set itself changed, if a removed section exists on the server
                // (has a key), or if any loaded section is unsaved. Only loaded sections are
                // checked, so this never forces loading.
                if (!mSaved) return false;
                if (mDeletedObjects != null)
                {
                    foreach (ISection obj in mDeletedObjects)
                    {
                        if (obj.Key != null) return false;
                    }
                }
                foreach (ENCSection obj in this.LoadedItemsByPosition)
                {
                    if (!obj.Saved) return false;
                }
                return true;
            }
            set
            {
                mSaved = value;
                // Marking the set saved forgets removed sections and makes the current positions
                // the saved ones.
                if (mSaved) this.ClearDeletedItems();
            }
        }

        private ENCSection InsertSection(ISection section, XmlElement newData, int index)
		{
			// A negative index appends the new section at the end.
			if(index < 0) index = this.Count;
			XmlElement doc = new XmlDocument().CreateElement("data");
            
			ENCSection dup = new ENCSection((ENCConnection)Connection, this, 
//new sections take the section configuration of the section from which they are created, so that a newly
//added section that is edited uses the configuration of the section it was copied from
                ((IENObject)section).AppendData(doc, "export"));
            // The new data is applied after the copied data, so its values, including the name,
            // take precedence.
            dup.SetData("create", newData);
            dup.Index = index;
			// "Copy of " is added until the name is unique. For example, "A" becomes "Copy of A",
			// then "Copy of Copy of A".
			while(this.ContainsName(dup.Name))
			{
				dup.Name = "Copy of " + dup.Name;
			}
			((ENNamedObject)dup).Saved = false;
			this.Add(dup, dup.Index);
			return dup;
		}

        public ISection DuplicateSection(ISection section, XmlElement newData, int index)
        {
            if(section == null) throw new ArgumentNullException("section");
            ((ENCConnection)Connection).ValidateCollection(section.SectionSet.Collection);

			string newName;
            // With no new data, an empty element is made and the copy keeps the source's name.
            if(newData == null)
            {
                newData = new XmlDocument().CreateElement(this.SectionNodeName);
                newName = section.Name;
            }
            else if(newData.HasAttribute("name")) newName = newData.GetAttribute("name");
            else newName = section.Name;
            ICollection collection = Collection;
			// While the collection's state allows no annotation level for new content, nothing can
			// be added.
			if(collection != null && collection.State != null && collection.State.NewAnnotationLevel == AnnotationLevel.None)
			{
				throw new InvalidOperationException("sections can not be added to " + ((IENObject)collection).Description() + " in its current state");
			}
            // Containers that are collection types skip the CanAddSection check.
            if(!(this.Container is ICollectionType) && !CanAddSection(null))
            {
                throw new InvalidOperationException("the " + this.Description(DescriptionUsages.ForContentView) + " can not contain a new section");
            }
			// Handlers may cancel, or change the name and index. The name is written into newData
			// afterwards so the new section takes it.
			BeforeDuplicate(section, ref newName, ref index, newData);
            ((ENCConnection)Connection).OnSectionAdding(this);
            this.Container.OnSectionAdding(this);
            newData.SetAttribute("name", newName);
            ENCSection newSection = InsertSection(section, newData, index);
            newSection.IsDefaultData = true;
			AfterDuplicate(section, newSection, newData);
			((ENCConnection)this.Connection).OnContentCaching(newSection);
			// Copying the configuration's default data counts as adding a section. Copying any
			// other section counts as duplicating it.
			if(section == newSection.SectionConfiguration.DefaultData)
			    ((ENCConnection) Connection).OnContentChanged(newSection, "Add [Object]");
			else ((ENCConnection) Connection).OnContentChanged(newSection, "Duplicate " 
                    + section.Description(DescriptionUsages.ForContentView) + " to [Object]");
            ((ENCConnection)Connection).OnSectionAdded(newSection, newData);
            return newSection;
        }
        
		private void BeforeDuplicate(ISection section, ref string newName, ref int index, XmlElement newData)
		{
			// The default-data source raises the adding events, and any other source raises the
			// duplicating events, matching AfterDuplicate.
			if(section == section.SectionConfiguration.DefaultData)
			{
				SectionAddingEventArgs e = new SectionAddingEventArgs(this, section.SectionConfiguration, newName, index, newData);
                ((ENCSectionType)section.SectionConfiguration).OnAddingSection(e);
				if(e.Cancel) throw new OperationCanceledException();
				newName = e.NewName;
				index = e.Index;
			}
			else
			{
				SectionDuplicatingEventArgs e = new SectionDuplicatingEventArgs(this, 
					section, newName, index, newData);
                ((ENCSectionType)section.SectionConfiguration).OnDuplicatingSection(e);
				if(e.Cancel) throw new OperationCanceledException();
				newName = e.NewName;
				index = e.Index;
			}
		}

        private void AfterDuplicate(ISection src, ISection targetSection, XmlElement newData)
		{
			if(src == src.SectionConfiguration.DefaultData)
			{
				SectionAddedEventArgs e = new SectionAddedEventArgs(this, 
					targetSection, newData);
                ((ENCSectionType)src.SectionConfiguration).OnAddedSection(e);
			}
			else
			{
				SectionDuplicatedEventArgs e = new SectionDuplicatedEventArgs(this, 
					src, targetSection, newData);
                ((ENCSectionType)src.SectionConfiguration).OnDuplicatedSection(e);
			}
		}

        public void MoveSection(ISection section, int delta)
        {
        	if(!Container.IsSectionEditable(null))
        	{
        		throw new InvalidOperationException("sections can not be moved within " + Description());
        	}
			((ENCConnection)Connection).ValidateCollection((ENCCollection)section.SectionSet.Collection);
			((ENCConnection)Connection).OnContentChanging(section);
			((ENCConnection)Connection).OnContentCaching(section);
            int index = section.Index;
			ISection testSection = this[index + delta];
			SectionMovingEventArgs args = new SectionMovingEventArgs(section, delta);
            ((ENCSectionType)section.SectionConfiguration).OnMovingSection(args);
			if(args.Cancel)
			{
				throw new OperationCanceledException();
			}
			// A handler may change the distance. The move and the "up"/"down" wording both use the
			// changed value.
			delta = args.Delta;
			this.Move(section, delta);
            ((ENNamedObject)(ENCSection)section).Saved = false;
			SectionEventArgs args2 = new SectionEventArgs(section);
            ((ENCSectionType)section.SectionConfiguration).OnMovedSection(args2);
			((ENCConnection)Connection).OnContentChanged(section, "Move " + 
				section.Description(DescriptionUsages.ForContentView) + (delta > 0 ? " down" : " up"));
			((ENCConnection)Connection).OnSectionMoved((ENCSection)section);
        }

        public void RemoveSection(ISection section)
        {
        	// Deleting is refused in a collection that has a baseline version.
        	if(Collection != null && this.RootContainer is ICollection && ((ICollection)Collection).BaselineVersion != null)
        		throw new InvalidOperationException("sections can not be deleted from collections where visual display of changes is in effect");
            SectionCancelEventArgs e = new SectionCancelEventArgs(section);
            ((ENCSectionType)section.SectionConfiguration).OnSectionDeleting(e);
            if (e.Cancel)
            {
                throw new OperationCanceledException();
            }
            // The description is taken before removal, for the change message raised afterwards.
            string descript = ((IENObject)section).Description();
			Container.OnContentChanging(this);
            ((ENCConnection)Connection).OnContentCaching(section);
            // Cached before removal, so the next save can send a delete command and Resolve can
            // reject the section's key.
            this.CacheDeletedItem(section);
            this.RemoveAt(section.Index);
            SectionEventArgs e2 = new SectionEventArgs(section);
            ((ENCSectionType)section.SectionConfiguration).OnDeletedSection(e2);
            ((ENCConnection)Connection).OnContentChanged(this, "Delete " + descript);
            ((ENCConnection)Connection).OnSectionRemoved((ENCSection)section);
        }

        private void CacheDeletedItem(ISection section)
        {
            if (mDeletedObjects == null) mDeletedObjects = new List<ISection>();
            mDeletedObjects.Add(section);
        }

        private void ClearDeletedItems()
        {
            if (mDeletedObjects != null)
            {
                mDeletedObjects.Clear();
                mDeletedObjects = null;
            }
            if (mAreSectionsPreloaded)
            {
                foreach (ENCSection sec in this)
                {
                    // Move detection in AppendSaveCommand compares against these saved indexes.
                    sec.SavedIndex = sec.Index;
                }
            }
        }

        #endregion //ISectionSet members

        #region other internal methods

        private void AppendMoveSectionsCommand(List<ISection> movedSections, XmlDocument src)
        {
            XmlElement sectionsNode = XmlCommand.AppendCommand(src, "moveSections");
            XmlCommand.AppendObjectNode(this, sectionsNode);
            foreach(ENCSection section in movedSections)
            {
                XmlElement secNode = (XmlElement)sectionsNode.AppendChild(src.CreateElement("section"));
                secNode.SetAttribute("key", section.Key.ToString());
                // Positions sent to the server are 1-based, so index 0 is sent as "1".
                secNode.SetAttribute("position", (section.Index + 1).ToString());
            }
        }

		/// <summary>
		/// Appends to the document provided as a parameter the commands that save the section set,
		/// delete its deleted sections, move its moved sections and save its sections
		/// </summary>
		/// <param name="doc">The document under construction that will contain commands to be sent to
		/// EN Server</param>
		public void AppendSaveCommand(XmlDocument doc)
        {
			// The commands go in this order: the set itself, then deletes, then moves, then each
			// section's own save.
			if (!mSaved)
			{
				XmlCommand.AppendSaveCommand(this, doc);
			}
			if (mDeletedObjects != null)
			{
				foreach (ISection obj in mDeletedObjects)
				{
					// A removed section without a key never reached the server, so there is
					// nothing to delete.
					if(obj.Key != null)
					{
						XmlElement element = XmlCommand.CreateDeleteCommand(obj, doc, null);
						this.AppendPath((XmlElement)element.AppendChild(doc.CreateElement("notify")));
					}
				}
			}

            //Collect the sections whose position changed, then save each section.
            List<ISection> movedSections = new List<ISection>();
            foreach (ENCSection obj in this)
            {
                // Only sections that exist on the server can be moved. New sections get their
                // place when they are saved.
                if (obj.Key != null && obj.SavedIndex != obj.Index)
                {
                    movedSections.Add(obj);
                }
            }
            if (movedSections.Count > 0)
            {
                AppendMoveSectionsCommand(movedSections, doc);
            }
            foreach (ENCSection obj in this)
            {
                obj.AppendSaveCommand(doc);
            }
        }

        internal ISection AppendSection(XmlElement newData)
        {
			ENCSection newSec = new ENCSection((ENCConnection)Connection, this, newData);
            // The section is appended at the end, so its index equals the count before adding.
            newSec.Index = this.Count;
			this.Add(newSec, newSec.Index);
            return newSec;
        }
		#endregion other internal methods
        #region IENSectionSetHost members

		bool IENContentObject.IsEditable
		{
			get
			{
				return Container.IsSectionEditable(null);
			}
		}

		/// <summary>
		/// Gets the <see cref="Key"/> from the data store for the group
		/// </summary>
		public Key Key
		{
			get
			{
				return mKey;
			}
		}

        IConnection ISectionSet.Connection
        {
            get { return this.mConnection; }
        }

		/// <summary>
		/// Gets the <see cref="IAction"/> that is running on the <see cref="ICollection"/>
		/// to which this section set belongs
		/// </summary>
		public IAction CurrentAction
		{
			get
			{
				if(this.Collection == null) return null;
				return this.Collection.CurrentAction;
			}
		}

		/// <summary>
		/// Gets the <see cref="IENSectionContainer"/> containing this section set.
		/// </summary>
		public IENSectionContainer Container
		{
			get
			{
				return mContainer;
			}
		}

		/// <summary>
		/// Gets the <see cref="IENSectionContainer"/> that is the root object in this container's
		/// lineage
		/// </summary>
		public IENSectionContainer RootContainer
		{
			get
			{
				ISectionSet ss = this;
				// The chain is followed up through the section sets of sections until a container
				// that is not inside a section is reached.
				while(ss.Container is IENSectionCellObject)
					ss = ((IENSectionCellObject)ss.Container).SectionSet;
				return ss.Container;
			}
		}

        /// <summary>
        /// If the ENCSectionSet is nested within another object, this the <see cref="IENCollectionObject"/>
        /// that contains the section set.
        /// </summary>
        public ICollection Collection
        {
        	get
        	{
				return Container.Collection;
        	}
        }

        /// <summary>
        /// Gets the node name used for a section in this section set.
        /// </summary>
        public string SectionNodeName
        {
            get
            {
                return Container.SectionNodeName;
            }
        }

		/// <summary>
		/// Gets the current version of the container of this section set.
		/// </summary>
		public IAction Version
		{
			get
			{
				return Container.Version;
			}
		}

		/// <summary>
		/// Gets the version section corresponding to the section.
		/// </summary>
		/// <param name="section">The <see cref="ISection"/> in the current object
		/// about which to find the version</param>
		/// <param name="action">The <see cref="IAction"/> to get the version of the
		/// current object. This value is only necessary if the container does not
		/// implement <see cref="IVersionable"/> and is not contained in an
		/// <see cref="ICollectionType"/></param>
		/// <returns></returns>
		public ISection VersionSection(ISection section, IAction action)
		{
			ISectionSet versionSectionSet = ((ISectionSet) this).Container.VersionSectionSet(this, action);
		    ((ENCSectionSet) versionSectionSet).CheckSections(action == null ? "startup" : "initialize");
		    // Null when the version set has no section with this key.
		    if (versionSectionSet.IsCached(section.Key))
		    {
                return versionSectionSet[section.Key];
		    }
            return null;
		}

		/// <summary>
		/// Used to generate new XmlElements for all development template placeholders
		/// </summary>
		/// <param name="rootNode">Children should be added as <see cref="System.Xml.XmlNode"/>
		/// elements to <paramref name="rootNode"/>. Get a System.Xml.XmlDocument from the rootNode.
		/// The XmlDocument's CreateElement method should be used to create new XmlElements to
		/// kick objects out of development templates placeholders and into XSLT templates</param>
		/// <returns>The constructed node</returns>
		public XmlElement AppendPath(XmlElement rootNode)
		{
            return AppendPath(rootNode, true);
		}

		/// <summary>
		/// Used to generate new XmlElements for all development template placeholders.
		/// </summary>
		/// <param name="rootNode">Children should be added as <see cref="System.Xml.XmlNode"/> elements to rootNode.
		/// Get a <see cref="System.Xml.XmlDocument"/> from the <see cref="rootNode"/>. The XmlDocument's
		/// CreateElement method should be used to create new XmlElements.</param>
		/// <param name="isPersistent">True if path built should include ids of the objects.</param>
		/// <returns>In XSLT, Container is a variable so the base node should become the Container node</returns>
		public XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			XmlElement sectionSetNode = rootNode.OwnerDocument.CreateElement(this.Container.SectionSetNodeName);
			((IENObject)this.mContainer).AppendPath(rootNode, isPersistent).AppendChild(sectionSetNode);
			return sectionSetNode;
		}

		/// <summary>
		/// Gets a description of the object for use on user interfaces
		/// </summary>
		/// <returns></returns>
		public string Description()
		{
			if(this.Container is IENObject)
				return ((IENObject)Container).Description();
			else
				return Container.ToString();
		}

		/// <summary>
		/// Gets a name/type string appropriate for the flag describing the intended use of the
		/// formatted name
		/// </summary>
		/// <param name="flags">The flags to use in generating the description</param>
		/// <returns></returns>
		public string Description(DescriptionUsages flags)
		{
			if(this.Container is IENObject)
				return ((IENObject)Container).Description(flags);
			else
				return Container.ToString();
		}

		/// <summary>
		/// Extracts data from the object into the <see cref="System.Xml.XmlDocument"/>
		/// contained in the <paramref name="rootNode"/> object.
		/// </summary>
		/// <param name="rootNode">Children should be added as <see cref="System.Xml.XmlNode"/>
		/// elements to <paramref name="rootNode"/>. Get a <see cref="System.Xml.XmlDocument"/>
		/// from the <see cref="rootNode"/>. The XmlDocument's CreateElement method should
        /// be used to create new XmlElements.
        /// </param>
		/// <param name="depth">A string indicating the desired depth of the extracted data.
		/// Values currently include 'initialize', 'save', and 'export'</param>
		/// <returns>The added node(s)</returns>
		public XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement sectionSetNode = rootNode.OwnerDocument.CreateElement(this.Container.SectionSetNodeName);
			rootNode.AppendChild(sectionSetNode);
			sectionSetNode.SetAttribute("sectionCount", this.Count.ToString());
			if(this.Version != null)
				sectionSetNode.SetAttribute("versionKey", this.Version.Key.ToString());
			if(depth == "initialize")
			{
				foreach(ISection sec in this)
				{
					// Only the first section gets full "initialize" data. The others get
					// "initializeContainer" data.
					if(sec.Index == 0)
						sec.AppendData(sectionSetNode, depth);
					else sec.AppendData(sectionSetNode, "initializeContainer");
				}
			}
			else
			{
				foreach(ISection sec in this)
					sec.AppendData(sectionSetNode, depth);
			}
			return sectionSetNode;
		}

		/// <summary>
		/// Extracts information about other objects from an <see cref="System.Xml.XmlNode"/> object into
		/// a new instances of those other objects
		/// </summary>
		/// <param name="toType">Name of the type to resolve to</param>
		/// <param name="whoseNode">An instance of <see cref="System.Xml.XmlNode"/> containing a
		/// child node whose inner text is a string containing a guid thatcan be used to locate the
		/// object.</param>
		/// <returns></returns>
		public override IENObject Resolve(string toType, XmlNode whoseNode)
		{
			if(toType == this.SectionNodeName)
			{
				// A key that belongs to a removed section raises an error rather than being looked
				// up among the current sections.
				if(whoseNode.Name == "key" && mDeletedObjects != null)
				{
					foreach(ISection sec in mDeletedObjects)
					{
						if(sec.Key != null && sec.Key.ToString() == whoseNode.Value)
							throw new ResolveException("the section \"" + sec.Name + "\" has been deleted");
					}
				}
				return base.Resolve(toType, whoseNode);
			}
			throw new ResolveException(toType, this);
		}
		#endregion //IENCollectionObject members
    }
}
