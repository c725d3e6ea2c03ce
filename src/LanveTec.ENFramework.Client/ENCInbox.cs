using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// Holds objects that are the result of searches
  /// </summary>
  public sealed class ENCInbox : 
    IInbox,
    IDisposable
  {
    private ENCConnection mConnection;
    private ENCCollection mCollection;
    private ENCSectionSet mSectionSet;

    /// <summary>
    /// No section set exists until InitializeSectionSet runs, and IsInitialized stays false until
    /// then.
    /// </summary>
    internal ENCInbox
      (
      ENCConnection connection,
      ENCCollection collection
      ) 
    {
      mConnection = connection;
      mCollection = collection;
    }

    internal void InitializeSectionSet(XmlElement inboxElement)
    {
      // A null element gives an empty section set. Otherwise the set is read from the "sections"
      // child of the inbox element.
      if(inboxElement == null)
      {
        mSectionSet = new ENCSectionSet(mConnection, this);
      }
      else
      {
        mSectionSet = new ENCSectionSet(mConnection, this, (XmlElement)inboxElement.
          SelectSingleNode(((IENSectionContainer)this).SectionSetNodeName));
      }
    }

    internal bool IsInitialized
    {
      get { return mSectionSet != null; }
    }

    /// <summary>
    /// Returns a string representation of the InBox object.
    /// </summary>
    public override string ToString()
    {
      return "In Box";
    }

    #region IENKeyedObject Members

    Key IENKeyedObject.Key
    {
      // Every inbox reports key 0.
      get { return new Key(0); }
    }

    #endregion

    #region IENNamedObject Members

    /// <summary>
    /// Gets the name of the InBox object.
    /// </summary>
    public string Name
    {
      get { return "In Box"; }
    }
    #endregion

    #region ENObject Members

    /// <summary>
    /// Appends an inBox element below the path of the owning collection and returns it
    /// </summary>
    public XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
    {
      // The inbox path is the collection's path with an inBox child. The element is created in
      // rootNode's document so it can be appended there.
      XmlElement inboxNode = rootNode.OwnerDocument.CreateElement("inBox");
      mCollection.AppendPath(rootNode, isPersistent).AppendChild(inboxNode);
      return inboxNode;
    }

    public XmlElement AppendPath(XmlElement rootNode)
    {
      return AppendPath(rootNode, true);
    }

    /// <summary>
    /// Creates a string which represents the object.
    /// </summary>
    public string Description(DescriptionUsages flags)
    {
      // Only the CollectionType flag gives the "In Box of" form with the flags passed on to the
      // collection. Any other flags fall back to Description().
      if((flags & DescriptionUsages.CollectionType) != 0)
      {
        return "In Box of " + mCollection.Description(flags);
      }
      return Description();
    }

    /// <summary>
    /// Creates a string which represents the object.
    /// </summary>
    public string Description()
    {
      return "In box of " + mCollection.Description();
    }


    
    #region ENContentObject members

    [Obsolete("ENCInbox.AppendData is not supported in the client tier")]
    public XmlElement AppendData(XmlElement rootNode, string depth)
    {
      XmlElement inboxNode = rootNode.OwnerDocument.CreateElement("inBox");
      // At save depth the sections are left out, leaving an empty inBox element.
      if (depth != DataDepths.Save)
      {
        SectionSet.AppendData(inboxNode, depth);
      }
      return inboxNode;
    }
    #endregion
   

    /// <summary>
    /// Creates a new ENObject by resolving an XML reference relative to the
    /// current object.
    /// </summary>
    /// <param name="toType"> The element name of the type of object that I wish to 
    /// create from the resolution (as a string).</param>
    /// <param name="whoseNode">The position information that helps to retrieve the
    /// specified element.</param>
    /// <returns>The newly resolved ENObject</returns>
    /// <exception cref="Exception"> when the arguments do not correctly specify
    /// an object or when the wrong type of object has been specified. 
    /// </exception>
    [Obsolete("ENCInbox.Resolve is not supported in the client tier")]
    IENObject IENContainer.Resolve(
      string toType, 
      XmlNode whoseNode
      )
    {
      // A "section" request goes to the section set, and "sections" returns the set itself. Any
      // other type throws.
      if (toType == ((IENSectionContainer)this).SectionNodeName)
        return ((IENContainer)SectionSet).Resolve(toType, whoseNode);
      if (toType == ((IENSectionContainer)this).SectionSetNodeName)
        return SectionSet;
      throw new ResolveException(toType, this);
    }
    
    #endregion

    #region ENSectionContainer Members

    /// <summary>
    /// Gets the value of the SectionSet property of the ENObject class.
    /// </summary>
    public ISectionSet SectionSet
    {
      get
      { 
        // Every read of this property runs the collection's CheckInbox first. Code that needs the
        // raw field without that check uses mSectionSet.
        mCollection.CheckInbox(); 
        return mSectionSet; 
      }
    }
    

    public string SectionSetNodeName
    {
      get { return "sections"; }
    }
    #endregion

    #region IENSectionContainer Members

    void IENSectionContainer.OnContentUnchanged(IENContentObject contentObject)
    {
    }
    

    void IENSectionContainer.OnContentChanged(IENContentObject contentObject, string description)
    {
    }

    /// <summary>
    /// Sections can be deleted and renamed through the container, but it never allows adding one.
    /// Sections enter only through AddSection.
    /// </summary>
    bool IENSectionContainer.CanDeleteSection(ISection section)
    {
      return true;
    }

    bool IENSectionContainer.CanAddDefaultSection()
    {
      return false;
    }

    bool IENSectionContainer.CanAddSection(ISectionConfiguration sectionConfiguration)
    {
      return false;
    }

    /// <summary>
    /// gets the value of the Collection property of the ENObject class.
    /// </summary>
    public ICollection Collection
    {
      get
      {
        return mCollection;
      }
    }

    bool IENSectionContainer.CanRenameSection(ISection section)
    {
      return true;
    }
    #endregion

    #region IENSectionContainer Members


    string IENSectionContainer.ContainerTypeName
    {
      get { return "Inbox"; }
    }

    bool IENSectionContainer.IsSectionEditable(ISection section)
    {
      return false;
    }

    string IENSectionContainer.SectionTitleNoun
    {
      get { return "Section"; }
    }

    IAction IENSectionContainer.Version
    {
      // The inbox has no version, so VersionSectionSet hands back the set it was given.
      get { return null; }
    }

    ISectionSet IENSectionContainer.VersionSectionSet(ISectionSet sectionSet, IAction action)
    {
      return sectionSet;
    }

    void IENSectionContainer.OnSectionAdding(ISectionSet sectionSet)
    {
      ; // Do nothing
    }

    void IENSectionContainer.OnContentChanging(IENContentObject contentObject)
    {
      ; // Do nothing
    }

    public bool ReadOnly
    {
      get { return false; }
    }

    #endregion

    #region IENNamedKeyedObject Members

    string IENSectionSetRoot.KeySuffix
    {
      get { return "InBox"; }
    }

    public string SectionNodeName
    {
      get { return "section"; }
    }
    #endregion
    /// <summary>
    /// Forces the InBox to be reloaded from the server
    /// </summary>
    internal void Refresh()
    {
      // After this IsInitialized is false, so the section set has to be initialized again before
      // use.
      if(mSectionSet != null)
      {
        mSectionSet.Dispose();
        mSectionSet = null;
      }
    }

    /// <summary>
    /// Adds a new section to this result set
    /// </summary>
    /// <param name="section">The section to add</param>
    public void AddSection(ISection section)
    {
      XmlDocument src = new XmlDocument();

      mCollection.CheckInbox();

      XmlElement comElement = XmlCommand.AppendCommand(src, XmlCommands.AddSection);
      XmlCommand.AppendObjectNode(this, comElement);
      XmlElement sourceElement = (XmlElement)comElement.
        AppendChild(src.CreateElement("source"));
      // The section is written at "export" depth into the source element of the addSection
      // command.
      section.AppendData(sourceElement, "export");
      
      CompleteAddSection(sourceElement);
    }

    public void AddSection(XmlElement sectionData)
    {
      XmlDocument src = new XmlDocument();
    
      mCollection.CheckInbox();

      XmlElement comElement = XmlCommand.AppendCommand(src, XmlCommands.AddSection);
      XmlCommand.AppendObjectNode(this, comElement);
      XmlElement sourceElement = (XmlElement)comElement.
        AppendChild(src.CreateElement("source"));
      // The element is deep-imported because AppendChild accepts only nodes of the command
      // document.
      sourceElement.AppendChild(src.ImportNode(sectionData, true));
      CompleteAddSection(sourceElement);
    }

    private void CompleteAddSection(XmlElement sourceElement)
    {
      // The first child element of source is the section data, and its owner document is the whole
      // command that is sent.
      XmlElement sectionElement = (XmlElement)sourceElement.SelectSingleNode("*");
      XmlElement comData = mConnection.DoCommands(sectionElement.OwnerDocument);

      // The business tier returns the new key as the sectionKey attribute of its addSection
      // result. It is written onto the section element before the local append, so the local copy
      // carries the server's key.
      Key sectionKey = new Key(comData.SelectSingleNode(XmlCommands.AddSection + "/@sectionKey").InnerText);
      sectionElement.SetAttribute("key", sectionKey.Value.ToString());

      mSectionSet.AppendSection(sectionElement);
      // The count is read after the append, so it already includes the new section.
      mCollection.InboxSectionCount = SectionSet.Count;
      mConnection.OnInboxSectionAdded(this);
    }

    /// <summary>
    /// Removes a section from this result set
    /// </summary>
    /// <param name="section">The section to remove</param>
    public void RemoveSection(ISection section)
    {
      ((ENCSectionSet)(section.SectionSet)).RemoveSection(section);
      // Order is local removal, server command, count, then event. The count stored on the
      // collection therefore already excludes the section.
      mConnection.DoCommands(GetRemoveSectionCommand(section));
      ((ENCCollection)Collection).InboxSectionCount = SectionSet.Count;
      ((ENCConnection)Collection.Connection).OnInboxSectionRemoved(this);
    }

    private XmlDocument GetRemoveSectionCommand(ISection section)
    {
      XmlDocument src = new XmlDocument();
      XmlElement comElement = XmlCommand.AppendCommand(src, XmlCommands.RemoveSection);
      comElement.SetAttribute("sectionKey", section.Key.ToString());
      XmlCommand.AppendObjectNode(this, comElement);
      return src;
    }


    #region IDisposable Members

    void Dispose(bool disposing)
    {
      // After the first call mSectionSet is null, so further calls do nothing.
      if (mSectionSet != null)
      {
        mSectionSet.Dispose();
        mSectionSet = null;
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
