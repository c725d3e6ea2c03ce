/*
 * Holds the connection-wide client cache: collections, collection and section types, field types,
 * icons, implementations, references, people, privileges, the login object, server parameters,
 * person parameters and predefined annotations. ClientInitialize fills it from an initialize round
 * trip to the server and writes the results to the offline store when there is one.
 * OfflineInitialize fills it from the offline store alone. Resolve(XmlElement, IENObject) walks an
 * XML object path: the first step goes through the private switch here or through a starting
 * container, and each later step goes through the object found by the step before.
 * CollectionTypes, SectionTypes, AccessPrivileges and the parameter dictionaries are set only by
 * initialization, so callers must initialize first.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// Caches the top-level objects such as allcollections and collections and section types.
  /// When a connection is closed, the information in this class is cleared out
  /// without regard for reference counts. ENCGlobals is also the root of the
  /// resolver for this connection, so it implements the Resolve method, as do
  /// CRCollections and its collections.
  /// </summary>
  internal class ENCGlobals : IDisposable
  {
    /// <summary>
    /// The parent connection. It is passed to every cache constructor here. Replacing it through
    /// the Connection setter also clears the parameters and annotations.
    /// </summary>
    private ENCConnection mConnection;
    /// <summary>
    /// Set to true at the end of OfflineInitialize and of ClientInitialize. Only OfflineInitialize
    /// reads it, returning early. ClientInitialize always rebuilds.
    /// </summary>
    private bool mInitialized;
    private ENCCollections mCollections;
    private ENCCollectionTypes mCollectionTypes;
    private ENCCollectionTypeIcons mCollectionTypeIcons;
    private ENCImplementations mImplementations;
    private ENCReferences mReferences;
    private ENCSectionTypes mSectionTypes;
    private ENCFieldTypes mFieldTypes;
    private ENCPeople mPeople;
    private ENCPrivileges mAccessPrivileges;
    /// <summary>
    /// Built by InitializeGlobals from the globals login element. It also serves as the addin
    /// container and the managed container, so those members need it to have been created.
    /// </summary>
    private ENCLogin mLogin;
    private Key mLoggedInUserKey;
    private bool mLoggedInUserIsAdmin;
    private Key mLoggedInUserHomeCollectionKey;
    /// <summary>
    /// Null until InitializeGlobals runs, and reset to null by the Connection setter.
    /// </summary>
    private List<string> mPredefinedAnnotations;
    /// <summary>
    /// Server parameters keyed by name. Null until InitializeGlobals runs, so GetParameter and
    /// SetParameter need initialization first.
    /// </summary>
    private Dictionary<string, string> mParameters;
    /// <summary>
    /// Per-user parameters filled by InitializePersonParameters. SaveOfflinePersonParameters writes
    /// this dictionary to the offline store.
    /// </summary>
    private Dictionary<string, string> mPersonParameters;
    private ENLog mENLogStream = new ENLog();

    /// <summary>
    /// Only the client-side connection creates this object. ENSrvConnection has never used this
    /// type of object for its own aggregate caches.
    /// </summary>
    /// <param name="connection">The parent client-side connection we will cache the data of</param>
    internal ENCGlobals(ENCConnection connection) 
    { 
      mConnection = connection; 
    }

    #region IDisposable Members

    /// <summary>
    /// Disposes collection types, section types, collections, people, field types, references and
    /// privileges, and nulls each field after disposing it. A second call therefore finds null and
    /// disposes none of them again.
    /// </summary>
    public void Dispose()
    {
      if (mCollectionTypes != null)
      {
        mCollectionTypes.Dispose();
        mCollectionTypes = null;
      }
      if (mSectionTypes != null)
      {
        mSectionTypes.Dispose();
        mSectionTypes = null;
      }
      if (mCollections != null)
      {
        mCollections.Dispose();
        mCollections = null;
      }
      if (mPeople != null)
      {
        mPeople.Dispose();
        mPeople = null;
      }
      if (mFieldTypes != null)
      {
        mFieldTypes.Dispose();
        mFieldTypes = null;
      }
      if (mReferences != null)
      {
        mReferences.Dispose();
        mReferences = null;
      }
      if (mAccessPrivileges != null)
      {
        mAccessPrivileges.Dispose();
        mAccessPrivileges = null;
      }
    }

    #endregion

    internal ENCConnection Connection
    {
      get { return mConnection; }
      // Besides switching connection, the setter clears annotations and both parameter
      // dictionaries. The parameter accessors then need a new initialization before they work
      // again.
      set 
      { 
        mConnection = value;
        mPredefinedAnnotations = null;
        mParameters = null;
        mPersonParameters = null;
      }
    }

    internal Key LoggedInUserKey
    {
      get { return mLoggedInUserKey; }
      set { mLoggedInUserKey = value; }
    }

    internal bool LoggedInUserIsAdmin
    {
      get { return mLoggedInUserIsAdmin; }
      set { mLoggedInUserIsAdmin = value; }
    }

    internal Key LoggedInUserHomeCollectionKey
    {
      get { return mLoggedInUserHomeCollectionKey; }
      set { mLoggedInUserHomeCollectionKey = value; }
    }

    /// <summary>
    /// Does not create the cache lazily. It stays null until InitializeGlobals and after
    /// ClientInitialize resets it. Resolve's "privilege" and "accessPrivilege" cases depend on it.
    /// </summary>
    internal ENCPrivileges AccessPrivileges
    {
      get { return mAccessPrivileges; }
    }

    /// <summary>
    /// Lazily creates an empty cache. ClientInitialize and OfflineInitialize always replace it with
    /// a fresh instance before loading.
    /// </summary>
    internal ENCCollections Collections
    {
      get
      {
        if(mCollections == null)
        {
          mCollections = new ENCCollections(mConnection);
        }
        return mCollections; 
      }
    }

    /// <summary>
    /// Throws instead of creating lazily. Collection types are built only from initialization data,
    /// in SaveOfflineCollections or OfflineInitialize, so any earlier use fails here. That includes
    /// Resolve of "collectionType".
    /// </summary>
    internal ENCCollectionTypes CollectionTypes
    { 
      get 
      {
        if (mCollectionTypes == null)
        {
          throw new FrameworkException(
            "collection types are not initialized");
        }
        return mCollectionTypes;
      }
    }

    /// <summary>
    /// The lazy fallback passes null where InitializeGlobals passes the globals node list.
    /// InitializeGlobals replaces this instance with one built from server or offline data.
    /// </summary>
    internal ENCCollectionTypeIcons CollectionTypeIcons
    {
      get
      {
        if (mCollectionTypeIcons == null)
        {
          mCollectionTypeIcons = new ENCCollectionTypeIcons(mConnection, null);
        }
        return mCollectionTypeIcons;
      }
    }

    /// <summary>
    /// Same lazy pattern as CollectionTypeIcons. A null node list is used here, and
    /// InitializeGlobals supplies the real one.
    /// </summary>
    internal ENCFieldTypes FieldTypes
    {
      get
      {
        if (mFieldTypes == null)
        {
          mFieldTypes = new ENCFieldTypes(mConnection, null);
        }
        return mFieldTypes;
      }
    }

    /// <summary>
    /// Same lazy pattern. ClientInitialize nulls the field so the value from InitializeGlobals is
    /// used after reinitialization.
    /// </summary>
    internal ENCImplementations Implementations
    {
      get 
      {
        if (mImplementations == null)
        {
          mImplementations = new ENCImplementations(mConnection, null);
        }
        return mImplementations; 
      }
    }
    /// <summary>
    /// The login object doubles as the addin container. It is what Resolve returns for the "login"
    /// type.
    /// </summary>
    private IAddinHostContainer GlobalAddinsContainer
    {
      get { return mLogin; }
    }

    internal IAddinHosts GlobalAddins
    {
      get { return mLogin.AddinHosts; }
    }

    /// <summary>
    /// Delegates to the login object, so it needs InitializeGlobals to have run after the last
    /// ClientInitialize reset.
    /// </summary>
    internal void ExecuteStartupCommands()
    {
      mLogin.AfterOpenConnection();
    }

    internal LanveTec.Controls.IManagedContainer ManagedContainer
    {
      get { return mLogin; }
    }

    /// <summary>
    /// A missing name yields "" instead of throwing. SetParameter relies on this to treat "absent"
    /// and "empty" as the same value.
    /// </summary>
    internal string GetParameter(string name)
    {
      if(!mParameters.ContainsKey(name))
      {
        return "";
      }
      return mParameters[name];
    }

    /// <summary>
    /// An unchanged value does nothing. Otherwise the old entry is removed, and a new one is added
    /// only for non-empty data. For example, with "x" stored as "5", SetParameter("x", "7")
    /// replaces it. SetParameter("x", "") removes it. SetParameter("y", "") on an absent name is a
    /// no-op, because GetParameter already returns "".
    /// </summary>
    internal void SetParameter(string name, string data)
    {
      if (GetParameter(name) != data)
      {
        if (mParameters.ContainsKey(name))
        {
          mParameters.Remove(name);
        }
        if (data != null && data.Length > 0)
        {
          mParameters.Add(name, data);
        }
      }
    }


    /// <summary>
    /// Same lookup rule as GetParameter, applied to the person-parameter dictionary.
    /// </summary>
    internal string GetPersonParameter(string name)
    {
      if(!mPersonParameters.ContainsKey(name))
      {
        return "";
      }
      return mPersonParameters[name];
    }

    /// <summary>
    /// Same rule as SetParameter: null or empty data removes the name, and an unchanged value
    /// leaves the dictionary alone.
    /// </summary>
    internal void SetPersonParameter(string name, string data)
    {
      if (GetPersonParameter(name) != data)
      {
        if(mPersonParameters.ContainsKey(name))
        {
          mPersonParameters.Remove(name);
        }
        if(data != null && data.Length > 0)
        {
          mPersonParameters.Add(name,data);
        }
      }
    }

    internal Dictionary<string, string> PersonParameters
    {
      get { return mPersonParameters; }
    }

    /// <summary>
    /// Clears and refills the existing dictionary rather than replacing it. Anyone holding the
    /// instance from PersonParameters sees the copied values. The source is itself a dictionary, so
    /// Add meets no duplicate names.
    /// </summary>
    internal void CopyPersonParameters(Dictionary<string, string> oldPersonParameters)
    {
      mPersonParameters.Clear();
      foreach(KeyValuePair<string, string> pair in oldPersonParameters)
      {
        mPersonParameters.Add(pair.Key, pair.Value);
      }
    }

  /// <summary>
  /// Lazily created. ClientInitialize creates it only when it is missing, so the people cache
  /// survives a client reinitialization. Dispose does release it.
  /// </summary>
  internal ENCPeople People
    {
      get 
      {
        if (mPeople == null)
        {
          mPeople = new ENCPeople(mConnection);
        }
        return mPeople; 
      }
    }

    internal IEnumerable<string> PredefinedAnnotations
    {
      get { return mPredefinedAnnotations; }
    }

    /// <summary>
    /// Lazily created when first needed, for example by WorkOffline. Both initialization paths
    /// replace it with a new instance.
    /// </summary>
    internal ENCReferences References
    {
      get 
      { 
        if(mReferences == null)
        {
          mReferences = new ENCReferences(mConnection);
        }
        return mReferences;
      }
    }


    /// <summary>
    /// Resolves the first step of a path. Privilege, type, icon, field type, implementation and
    /// section type lookups are handed to the matching cache's own Resolve. Collections,
    /// references, login and collection-type collections are handled inline. Any other type throws.
    /// </summary>
    private IENObject Resolve(
      string toType, 
      XmlNode whoseNode )
    {
      // toType comes from GetToType, which is the toType attribute if present, otherwise the
      // element name.
      switch(toType)
      {
        case "privilege":
        case "accessPrivilege":
          return AccessPrivileges.Resolve(toType, whoseNode);

        case "collection":
          // Only a key node is accepted for collections. The key attribute node that GetWhoseNode
          // returns has Name "key", so key="12" passes and position or name nodes throw.
          if (whoseNode.Name == "key")
          {
            // The key text can be an alias. "home" maps to the logged-in user's home collection,
            // and "root" maps through the RootCollectionKey parameter. Any other text is turned
            // into a Key and looked up in Collections.
            IENObject n = whoseNode.InnerText == "home" 
              ? mConnection.LoggedInUserHomeCollection
              : whoseNode.InnerText == "root"
              ? Collections[RootCollectionKey]
              : Collections[new Key(whoseNode.InnerText)];
            // A lookup miss becomes a NonexistentObject placeholder, so the caller gets an object
            // it can describe instead of null.
            if (n == null)
            {
              n = new NonexistentObject(null, toType);
            }
            return n;
          }
          else
          {
            throw new ResolveException(toType, whoseNode);
          }

        case "collectionType":
          return CollectionTypes.Resolve(toType, whoseNode);

        case "collectionTypeIcon":
          return CollectionTypeIcons.Resolve(toType, whoseNode);
            
        case "fieldType":
          return FieldTypes.Resolve(toType, whoseNode);
            
        case "implementation":
          return Implementations.Resolve(toType, whoseNode);

        case "login":
          // The whose node is ignored here. Any login reference yields the single cached login
          // object.
          return GlobalAddinsContainer;

        case "reference":
          if(whoseNode.Name == "key")
          {
            // Unlike collections, no placeholder is substituted here. The result is whatever the
            // References indexer returns for that key.
            return References[new Key(whoseNode.InnerText)];
          }
          else
          {
            throw new ResolveException(toType, whoseNode);
          }
        

        case "sectionType":
          return SectionTypes.Resolve(toType, whoseNode);

        // The collection-type case accepts several node kinds. A key looks up one type, or gives a
        // placeholder when it is missing. Position "all" gives a list of every type, and any other
        // position throws. A name must match a known type or it throws. Any other node kind
        // throws.
        case "collectionTypeCollection":
          if(whoseNode.LocalName == "key")
          {
            IENObject result = CollectionTypes[new Key(whoseNode.InnerText)];
            return result == null ? new NonexistentObject(null, toType) : result;
          }
          else if(whoseNode.LocalName == "position")
          {
            if (whoseNode.InnerText == "all")
            {
              // A new list is built on each call from the types enumerated at that moment.
              ENList<ICollectionType> result = new ENList<ICollectionType>();
              foreach (ICollectionType t in CollectionTypes)
                result.Add(t);
              return result;
            }
            throw new ResolveException(
              "individual collection types can not be resolved by position");
          }
          else if (whoseNode.Name == "name")
          {
            if (CollectionTypes[whoseNode.InnerText] == null)
            {
              throw new ResolveException(
                "the " + toType + " name \"" + whoseNode.InnerText + "\" is not recognized");
            }
            return CollectionTypes[whoseNode.InnerText];
          }
          else
          {
            throw new ResolveException(
              "the type \"" + toType + "\" cannot be resolved with the specified " + 
              whoseNode.Name + " node");
          }

        default:
          throw new ResolveException(
            "the type \"" + toType + "\" cannot be resolved");
      }
    }

    /// <summary>
    /// Picks the node that identifies the target, in this order: key attribute, position attribute,
    /// name attribute, range child, whose child, else null. An element with both key="5" and
    /// name="x" resolves by key.
    /// </summary>
    private XmlNode GetWhoseNode(XmlElement n)
    {
      if(n.HasAttribute("key"))
        return n.GetAttributeNode("key");
      if(n.HasAttribute("position"))
        return n.GetAttributeNode("position");
      if(n.HasAttribute("name"))
        return n.GetAttributeNode("name");
      if(n.SelectSingleNode("range") != null)
        return n.SelectSingleNode("range");
      if(n.SelectSingleNode("whose") != null)
        return n.SelectSingleNode("whose");
      return null;
    }
    /// <summary>
    /// For example, &lt;item toType="collection" key="5"/&gt; resolves as a collection, while
    /// &lt;collection key="5"/&gt; gets the same type from its own name.
    /// </summary>
    private string GetToType(XmlElement n)
    {
      if(n.HasAttribute("toType"))
        return n.GetAttribute("toType");
      return n.Name;
    }
    /// <summary>
    /// A child other than range or whose marks a further path step. Range and whose children only
    /// qualify the current step.
    /// </summary>
    private bool HasResolvableNode(XmlElement n)
    {
      foreach(XmlElement ch in n.SelectNodes("*"))
      {
        if(ch.Name != "range" && ch.Name != "whose")
          return true;
      }
      return false;
    }

    /// <summary>
    /// Walks a nested path such as &lt;collection key="12"&gt;&lt;section
    /// position="1"/&gt;&lt;/collection&gt;. The outer element resolves to collection 12, through
    /// the private switch or through startingObject. The loop then resolves "section" with the
    /// position attribute node against that collection. The cast on startingObject needs an
    /// IENContainer.
    /// </summary>
    internal IENObject Resolve(XmlElement nodePath, IENObject startingObject)
    {
      IENObject work;
      XmlElement workElement = nodePath;
      if(startingObject == null)
      {
        work = Resolve(GetToType(nodePath), GetWhoseNode(nodePath));
      }
      else
      {
        work = ((IENContainer)startingObject).Resolve(GetToType(nodePath), GetWhoseNode(nodePath));
      }
      while(HasResolvableNode(workElement))
      {
        // Only the first qualifying child at each level is followed. The break restarts the while
        // loop with workElement moved down to that child.
        foreach(XmlElement n in workElement.SelectNodes("*"))
        {
          if (n.Name != "range" && n.Name != "whose")
          {
            // Every intermediate result must be a container, or the walk stops with a
            // ResolveException naming it.
            if(work == null || !(work is IENContainer))
            {
              throw new ResolveException("the " + work.Description() +
                " does not contain other objects");
            }
            IENContainer container = (IENContainer)work;
            work = container.Resolve(GetToType(n), GetWhoseNode(n));
            // A miss at a nested step becomes a placeholder tied to the container it was looked up
            // in. The final result therefore is not null for nested misses.
            if(work == null)
              work = new NonexistentObject(container, GetToType(n));
            workElement = n;
            break;
          }
        }
      }
      return work;
    }

    /// <summary>
    /// A new Key is built from the stored parameter on each access, so the value follows later
    /// SetParameter calls.
    /// </summary>
    internal Key RootCollectionKey
    {
      get { return new Key(GetParameter("RootCollectionKey")); }
    }

    internal Key UserCollectionTypeKey
    {
      get { return new Key(GetParameter("UserCollectionTypeKey")); }
    }

    /// <summary>
    /// Stays null until SaveOfflineCollections or OfflineInitialize sets it. Unlike
    /// CollectionTypes, it returns null before then instead of throwing.
    /// </summary>
    internal ENCSectionTypes SectionTypes
    { 
      get { return mSectionTypes; }
    }

    internal void WorkOffline()
    {
      References.WorkOffline();
    }

    /// <summary>
    /// Adds an initial data getData element subordinate to the specified xml document
    /// </summary>
    /// <param name="src">The xml document to add the element to</param>
    /// <param name="elementName">The name of the local object to get data for</param>
    private void AppendInitializeCommand(XmlDocument src, string elementName)
    {
      // The command requests data at Initialize depth. Position "all" on the child element asks
      // for every object of the named type.
      XmlElement getDataElement = XmlCommand.AppendCommand(src, XmlCommands.GetData);
      getDataElement.SetAttribute("depth", DataDepths.Initialize);
      XmlElement typeElement = src.CreateElement(elementName);
      getDataElement.AppendChild(typeElement);
      typeElement.SetAttribute("position", "all");
    }
    private void AppendInitializeLoginCommand(XmlDocument src)
    {
      // Builds a login element with a command child at position "all", which asks for every login
      // command at Initialize depth.
      XmlElement getDataElement = XmlCommand.AppendCommand(src, XmlCommands.GetData);
      getDataElement.SetAttribute("depth", DataDepths.Initialize);
      XmlElement typeElement = (XmlElement)getDataElement.AppendChild(src.CreateElement("login"));
      typeElement = (XmlElement)typeElement.AppendChild(src.CreateElement("command"));
      typeElement.SetAttribute("position", "all");
    }

    /// <summary>
    /// Requests the root collection at Startup depth with blockCache set. It uses the "root" alias,
    /// which the collection case in Resolve also maps.
    /// </summary>
    private void AppendGetRootCollectionCommand(XmlDocument src)
    {
      XmlElement getData = XmlCommand.AppendCommand(src, XmlCommands.GetData);
      getData.SetAttribute("depth", DataDepths.Startup);
      getData.SetAttribute("blockCache", "true");

      XmlElement root = src.CreateElement("collection");
      getData.AppendChild(root);
      root.SetAttribute("key", "root");
    }

    /// <summary>
    /// Builds the request that ClientInitialize sends. The initialize command comes first, so its
    /// result is element 0 of the reply. Offline details are added only when an offline store
    /// exists. The root-collection getData comes last.
    /// </summary>
    private XmlDocument InitializeCommands(bool refreshClientTier, bool refreshBusinessTier)
    {
      XmlDocument src = new XmlDocument();
      XmlElement initElement = XmlCommand.AppendCommand(src, XmlCommands.Initialize);
      // XmlConvert.ToString on a bool gives "true" or "false". This flag carries the business-tier
      // refresh, while the client-tier flag only controls the offline listing below.
      initElement.SetAttribute("refresh", XmlConvert.ToString(refreshBusinessTier));
      if (mConnection.OfflineConnection != null)
      {
        XmlElement offlineElement = (XmlElement)initElement.AppendChild(initElement.OwnerDocument.CreateElement("offline"));
        offlineElement.SetAttribute("encryptOfflineData", XmlConvert.ToString(mConnection.OfflineConnection.IsDataEncrypted));
        if (!refreshClientTier)
        {
          // In the interest of data efficiency, we only ask for cached data when we aren't refreshing the entire client side
          mConnection.OfflineConnection.AppendSectionTypes(offlineElement);
          mConnection.OfflineConnection.AppendCollectionTypes(offlineElement);
          mConnection.OfflineConnection.AppendCollections(offlineElement);
        }
      }
      AppendGetRootCollectionCommand(src);
      return src;
    }

    /// <summary>
    /// Saves cached collections and checks for reconciliation of their remotely
    /// available sections
    /// </summary>
    /// <param name="parent">The element that the collections are children of. Points to the root
    /// of our output attributes element in the initialization results. </param>
    /// <param name="refresh">true if the client tier should not accept previously cached data, 
    /// even if it is available.</param>
    /// <param name="offlineCollections">The collections cached offline.</param>
    /// <param name="newColDict">Receives the reconciliations of new collections.</param>
    /// <returns>A dictionary of XmlElements that correspond to the collections we still have.</returns>
    private Dictionary<string, XmlElement> SaveOfflineCollections(
      XmlElement parent, bool refresh, 
      ICollections offlineCollections, 
      Dictionary<Key, Reconciliation> newColDict)
    {
      XmlNodeList nodes;
      // Maps each element's identifying attribute to the element. Dictionary.Add throws on a
      // repeated key, so identifiers must be unique across collection, collectionTypeCollection
      // and sectionType elements.
      Dictionary<string, XmlElement> collectionDict = new Dictionary<string, XmlElement>();
      StatusEventArgs status = mConnection.StartStatus("Synchronizing Offline Data...");
      try
      {
          nodes = parent.SelectNodes("collection");
          foreach (XmlElement collectionNode in nodes)
          {
              // Collection elements are keyed by the first attribute present in this order:
              // offline, online, unauditable, key. An element carrying both offline and key is
              // stored under its offline value.
              if (collectionNode.HasAttribute("offline"))
              {
                  collectionDict.Add(collectionNode.GetAttribute("offline"), collectionNode);
              }
              else if (collectionNode.HasAttribute("online"))
              {
                  collectionDict.Add(collectionNode.GetAttribute("online"), collectionNode);
              }
              else if (collectionNode.HasAttribute("unauditable"))
              {
                  collectionDict.Add(collectionNode.GetAttribute("unauditable"), collectionNode);
              }
              else
              {
                  collectionDict.Add(collectionNode.GetAttribute("key"), collectionNode);
              }
          }

          // Collection-type elements use the same order without the unauditable step.
          nodes = parent.SelectNodes("collectionTypeCollection");
          foreach (XmlElement collectionNode in nodes)
          {
              if (collectionNode.HasAttribute("offline"))
              {
                  collectionDict.Add(collectionNode.GetAttribute("offline"), collectionNode);
              }
              else if (collectionNode.HasAttribute("online"))
              {
                  collectionDict.Add(collectionNode.GetAttribute("online"), collectionNode);
              }
              else
              {
                  collectionDict.Add(collectionNode.GetAttribute("key"), collectionNode);
              }
          }

          nodes = parent.SelectNodes("sectionType");
          foreach (XmlElement collectionNode in nodes)
          {
              if (collectionNode.HasAttribute("offline"))
              {
                  collectionDict.Add(collectionNode.GetAttribute("offline"), collectionNode);
              }
              else if (collectionNode.HasAttribute("online"))
              {
                  collectionDict.Add(collectionNode.GetAttribute("online"), collectionNode);
              }
              else
              {
                  collectionDict.Add(collectionNode.GetAttribute("key"), collectionNode);
              }
          }

          Dictionary<Key, Reconciliation> tableOfReconciliations;

          // Reconciliation happens only with an offline store. Otherwise the table is null and the
          // reconciliation display is skipped.
          if (mConnection.OfflineConnection != null)
          {
              tableOfReconciliations = mConnection.OfflineConnection.ReconcileCollections(collectionDict, refresh);
          }
          else
          {
              tableOfReconciliations = null;
          }

          // Both type caches receive every element in the dictionary, not only elements of their
          // own kind.
          mSectionTypes =
              new ENCSectionTypes(mConnection, collectionDict.Values);
          mCollectionTypes =
              new ENCCollectionTypes(mConnection, collectionDict.Values);
          // Reconciliations are shown only when at least one exists. Showing them needs
          // offlineCollections to be an ENCCollections, because of the cast.
          if ((tableOfReconciliations != null)
              && (tableOfReconciliations.Count > 0))
          {
              mConnection.OfflineConnection.ShowReconciliations(
                  tableOfReconciliations,
                  (ENCCollections)offlineCollections, 
                  collectionDict, 
                  newColDict);
          }
      
          return collectionDict;
       }
      finally
      {
        // Runs in finally, so the status started above ends even if reconciliation or type
        // construction throws.
        mConnection.EndStatus(status);
      }
    }

    /// <summary>
    /// Builds the cache entirely from the offline store. The order is globals, person parameters,
    /// section and collection types, then plain collections. Returns at once if already
    /// initialized.
    /// </summary>
    internal void OfflineInitialize()
    {
      if (mInitialized)
      {
        return;
      }
      // New collection and reference caches discard anything cached by an earlier session.
      mCollections = new ENCCollections(mConnection);
      mReferences = new ENCReferences(mConnection);

      XmlElement globalsElement = mConnection.OfflineConnection.LoadGlobals();
      InitializeGlobals(globalsElement);
      InitializePersonParameters(mConnection.OfflineConnection.GetPersonParameters());

      IEnumerable<XmlElement> offlineElementEnumeration =
        mConnection.OfflineConnection.LoadOfflineCollections();
      mSectionTypes = new ENCSectionTypes(mConnection, offlineElementEnumeration);
      mCollectionTypes = new ENCCollectionTypes(mConnection, offlineElementEnumeration);
      // Section types and collection types are registered in the collection cache with -1 before
      // plain collections are added.
      foreach (ISectionType t in mSectionTypes)
      {
        mCollections.Add(t, -1);
      }
      foreach (ICollectionType t in mCollectionTypes)
      {
        mCollections.Add(t, -1);
      }
      int nKey;
      foreach (XmlElement element in offlineElementEnumeration)
      {
        // Only collection elements whose key parses as an integer and that are not already cached
        // get initialized. An element with key "abc" is skipped.
        if
        (
          (element.LocalName == "collection")
          && element.HasAttribute("key")
          && Int32.TryParse(element.GetAttribute("key"), out nKey)
          && (mCollections.IsCached(element) == false)
        )
        {
          mCollections.InitializeItem(element);
        }
      }
      mInitialized = true;
    }

    /// <summary>
    /// sWhile records the current step, so any failure, including the duplicate-parameter
    /// exception, is rethrown with a message such as "while caching field types, ...".
    /// </summary>
    private void InitializeGlobals(XmlElement globalsElement)
    {
      string sWhile = "";
      try
      {
        sWhile = "caching access privileges";
        mAccessPrivileges = new ENCPrivileges(mConnection, globalsElement.SelectNodes("privilege"));
        sWhile = "caching field types";
        mFieldTypes = new ENCFieldTypes(mConnection, globalsElement.SelectNodes("fieldType"));
        sWhile = "caching collection type icons";
        mCollectionTypeIcons = new ENCCollectionTypeIcons(mConnection, globalsElement.SelectNodes("collectionTypeIcon"));
        sWhile = "caching implementations";
        mImplementations = new ENCImplementations(mConnection, globalsElement.SelectNodes("implementation"));
        sWhile = "caching login object";
        mLogin = new ENCLogin(mConnection, (XmlElement)globalsElement.SelectSingleNode("login"));
        sWhile = "caching parameters";
        mParameters = new Dictionary<string, string>();
        foreach (XmlElement element in globalsElement.SelectNodes("parameter"))
        {
          // Checks for a duplicate before Add so the error names the parameter instead of being a
          // generic dictionary exception.
          if (mParameters.ContainsKey(element.GetAttribute("name")))
          {
            throw new ConnectionException(
              "the parameter \"" + element.GetAttribute("name") + "\" has multiple values");
          }
          mParameters.Add(element.GetAttribute("name"), element.GetAttribute("data"));
        }
        sWhile = "caching predefined annotations";
        mPredefinedAnnotations = new List<string>();
        // Annotations keep the order in which they appear under predefinedAnnotations.
        foreach (XmlElement annotationElement in
          globalsElement.SelectNodes("predefinedAnnotations/annotation"))
        {
          mPredefinedAnnotations.Add(annotationElement.InnerText);
        }
      }
      catch (Exception ex)
      {
        throw FrameworkException.Propagate("while " + sWhile + ", " + ex.Message, ex);
      }
    }

    /// <summary>
    /// The element is the personParameters node from the server reply, or the element returned by
    /// the offline store. A repeated name throws a ConnectionException.
    /// </summary>
    private void InitializePersonParameters(XmlElement globalsElement)
    {
      mPersonParameters = new Dictionary<string, string>();
      foreach (XmlElement element in globalsElement.SelectNodes("personParameter"))
      {
        if (mPersonParameters.ContainsKey(element.GetAttribute("name")))
        {
          throw new ConnectionException(
            "the person parameter \"" + element.GetAttribute("name") + "\" has multiple values");
        }
        mPersonParameters.Add(element.GetAttribute("name"), element.GetAttribute("data"));
      }
    }

    /// <summary>
    /// Rebuilds the whole cache from the server. It resets the caches, sends InitializeCommands,
    /// loads globals and person parameters, builds the types through SaveOfflineCollections,
    /// registers the types and plain collections, loads children and references, reconciles new
    /// collections, and finally loads the home parents.
    /// </summary>
    internal void ClientInitialize(
      bool RefreshClientTier, 
      bool RefreshBusinessTier,
      ENCCollections offlineCollections
      )
    {
      // People are kept across reinitialization, while the other caches below are replaced or
      // nulled.
      if (mPeople == null) mPeople = new ENCPeople(mConnection);
      mCollections = new ENCCollections(mConnection);
      mReferences = new ENCReferences(mConnection);
      // After this reset, CollectionTypes throws and AccessPrivileges and the login members are
      // unusable until the matching step below has run.
      mCollectionTypes = null;
      mCollectionTypeIcons = null;
      mImplementations = null;
      mSectionTypes = null;
      mFieldTypes = null;
      mAccessPrivileges = null;
      mLogin = null;
      string sWhile = "getting initial data from the server";
      XmlElement initializeResultElement;
      XmlNodeList initializationElements;
      try
      {
        // Each top-level command element in the built document is sent, in document order.
        initializationElements = mConnection.
          DoCommands(InitializeCommands(RefreshClientTier, RefreshBusinessTier).
          DocumentElement.SelectNodes("*"));
      }
      catch (Exception ex)
      {
        throw FrameworkException.Propagate(
          "while " + sWhile + ", " + ex.Message, ex);
      }
      // Takes element 0 as the initialize result, because InitializeCommands appends the
      // initialize command first.
      initializeResultElement = (XmlElement)initializationElements[0];

      XmlElement globalsElement =
        (XmlElement)initializeResultElement.SelectSingleNode("globals");
      InitializeGlobals(globalsElement);
      if (mConnection.OfflineConnection != null)
      {
        // The globals are saved to the offline store only after InitializeGlobals has parsed them
        // without error.
        mConnection.OfflineConnection.SaveGlobals(globalsElement);
      }
      XmlElement personParametersElement =
        (XmlElement)initializeResultElement.SelectSingleNode("personParameters");
      InitializePersonParameters(personParametersElement);
      if (mConnection.OfflineConnection != null)
      {
        mConnection.OfflineConnection.SavePersonParameters(personParametersElement);
      }
      Dictionary<Key, Reconciliation> newColDict
        = new Dictionary<Key, Reconciliation>();

      sWhile = "caching section types, collection types and collections";
      XmlElement offlineNode = initializeResultElement;
      if (mConnection.OfflineConnection != null)
      {
        // Obsolete references are deleted from the offline store before SaveOfflineCollections
        // reconciles the collections.
        mConnection.OfflineConnection.DeleteObsoleteReferences(offlineNode);
      }
      Dictionary<string, XmlElement> collectionDict =
        SaveOfflineCollections(
        offlineNode, RefreshClientTier, 
        offlineCollections, newColDict);
      // Types are registered before plain collections, as in OfflineInitialize. Each element is
      // cast to ENCCollection.
      foreach (ENCCollection enCollection in mSectionTypes)
      {
        Collections.Add(enCollection, -1);
      }
      foreach (ENCCollection enCollection in mCollectionTypes)
      {
        Collections.Add(enCollection, -1);
      }
      foreach (XmlElement collectionElement in collectionDict.Values)
      {
          // Online and unauditable collection elements are not initialized here. Every other
          // collection element is.
          if ((collectionElement.LocalName == "collection")
                && (collectionElement.HasAttribute("online") == false)
                && (collectionElement.HasAttribute("unauditable") == false))
          {
              Collections.InitializeItem(collectionElement);
          }
      }
      // Load children only applies to collection objects. It ignores CollectionType objects
      // and SectionType objects.
      foreach (XmlElement collectionElement in collectionDict.Values)
      {
          if ((collectionElement.LocalName == "collection")
              && (collectionElement.HasAttribute("key")))
          {
              // The lookup is by element, and the home collection's children are skipped here.
              ENCCollection collectionObject = Collections[collectionElement] as ENCCollection;
              // Home collection has its children loaded differently.
              if (collectionObject.Key != mConnection.LoggedInUserHomeCollectionKey)
              {
                  // The key is inserted unquoted into the XPath, so the attribute is compared as a
                  // number. Key "42" selects reference[@collectionKey = 42].
                  string sKey = collectionElement.GetAttribute("key");
                  XmlNodeList children
                      = offlineNode.SelectNodes(
                      "reference[@collectionKey = " + sKey + "]");
                  // LoadChildren is called only when at least one matching reference exists.
                  if (children.Count > 0)
                  {
                      collectionObject.LoadChildren(children);
                  }
              }
          }
      }
      if (mConnection.OfflineConnection != null)
      {
        // Every reference element is saved, including those of the home collection that were
        // skipped above.
        mConnection.OfflineConnection.SaveReferences(
          offlineNode.SelectNodes("reference"));
        // The new collections collected during SaveOfflineCollections are reconciled after the
        // references are stored.
        foreach (Reconciliation r in newColDict.Values)
        {
          mConnection.OfflineConnection.ReconcileNewCollection(r);
        }
      }
      // Home parents are loaded on only the LoggedInUserHomeCollection Object. 
      ((ENCCollection)mConnection.LoggedInUserHomeCollection).LoadParents(
        offlineNode.SelectNodes("homeParents/reference"),
        offlineNode.SelectNodes("homeParents/collection"));
      // Set last, so a failure at any earlier step leaves the flag unchanged.
      mInitialized = true;
    }

    internal void WriteLogStream(string s)
    {
        // Writes go to the log created with this object. Log exposes that same instance.
        mENLogStream.Write(s);
    }

    internal ENLog Log 
    {
      get { return mENLogStream; } 
    }

    internal void SaveOfflinePersonParameters()
    {
      // Does nothing if person parameters were never initialized or were cleared by the Connection
      // setter.
      if (mPersonParameters != null)
      {
        mConnection.OfflineConnection.SavePersonParameters(mPersonParameters);
      }
    }
  }
}
