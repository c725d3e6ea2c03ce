/*
 * Represents one permitted kind of content, or reference, inside a collection type; it is loaded
 * from an XML element and written back to XML. The constructor reads the key and six permission
 * flags from attributes. Each flag setter marks the object unsaved only when the value actually
 * changes, and Save or AppendSaveCommand then push that change through the container type or a
 * save command. OnSaved clears the unsaved state. ToString builds the display name from the target
 * type, and Description, TitleDescription and the management members reuse it for messages and the
 * admin UI.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using LanveTec.Controls;
using LanveTec.ENFramework.Configuration;

namespace LanveTec.ENFramework.Client
{
    public sealed class ENCCollectionContentType : ENContainedObject, ICollectionContentType, IENNamedKeyedObject, IENNamedObject, IENKeyedObject, IENConfigurationObject, IManagedObject, IENCConfigurationObject, IENCollectionObject, IENObject
    {
        #region "Local variables"
        /// <summary>
        /// Element name this object was loaded from. It becomes NodeName in XML output and decides
        /// IsReferenceTarget.
        /// </summary>
        private string mNodeName;
        private ENCCollectionType mContainerType;
        private ENCCollectionType mTargetType;
        private bool mIsTemplateTarget;
        private bool mIsCreatable;
        private bool mIsDeletable;
        private bool mIsDuplicatable;
        private bool mIsMovable;
        private bool mIsRemovable;
        #endregion

        #region "Constructors and Destructors"
        /// <summary>
        /// The key comes from the element's key attribute, and the container type is passed to the
        /// base as the owner. XmlElement.GetAttribute returns an empty string for a missing
        /// attribute, so absent flags reach ENXmlConvert.ToBoolean as empty strings.
        /// </summary>
        internal ENCCollectionContentType(ENCConnection connection, ENCCollectionType containerType, ENCCollectionType targetType, XmlElement contents, string nodeName)
            : base(connection, containerType, new Key(contents.GetAttribute("key")))
        {
            mContainerType = containerType;
            mTargetType = targetType;
            mNodeName = nodeName;
            mIsTemplateTarget = ENXmlConvert.ToBoolean(contents.GetAttribute("isTemplateTarget"));
            mIsCreatable = ENXmlConvert.ToBoolean(contents.GetAttribute("isCreatable"));
            mIsDeletable = ENXmlConvert.ToBoolean(contents.GetAttribute("isDeletable"));
            // These three attribute names start with a capital letter, and AppendData writes them
            // with the same spelling, so reading and writing stay matched.
            mIsDuplicatable = ENXmlConvert.ToBoolean(contents.GetAttribute("IsDuplicatable"));
            mIsMovable = ENXmlConvert.ToBoolean(contents.GetAttribute("IsMovable"));
            mIsRemovable = ENXmlConvert.ToBoolean(contents.GetAttribute("IsRemovable"));
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Does nothing when already saved. Otherwise the container type saves this object with a
        /// message built from the TypeOnly description, such as "Saving Changes to sample
        /// collections".
        /// </summary>
        internal void Save()
        {
            if (!Saved)
                mContainerType.SaveConfigurationObject(this, "Saving Changes to " + Description(DescriptionUsages.TypeOnly));
        }
        #endregion

        #region "Properties"
        public ICollectionType ContainerType
        {
            get { return mContainerType; }
        }

        public ICollectionType TargetType
        {
            get { return mTargetType; }
        }

        /// <summary>
        /// Any node name other than collectionContentType counts as a reference target. This picks
        /// the wording of TitleDescription and the container list that Delete removes from.
        /// </summary>
        public bool IsReferenceTarget
        {
            get { return mNodeName != "collectionContentType"; }
        }

        public bool IsTemplateTarget
        {
            get { return mIsTemplateTarget; }
            set
            {
                // Comparing first means that assigning the current value leaves Saved untouched,
                // so no needless save follows; the other flag setters work the same way.
                if (mIsTemplateTarget != value)
                {
                    mIsTemplateTarget = value;
                    Saved = false;
                }
            }
        }

        public bool IsCreatable
        {
            get { return mIsCreatable; }
            set
            {
                if (mIsCreatable != value)
                {
                    mIsCreatable = value;
                    Saved = false;
                }
            }
        }

        public bool IsDeletable
        {
            get { return mIsDeletable; }
            set
            {
                if (mIsDeletable != value)
                {
                    mIsDeletable = value;
                    Saved = false;
                }
            }
        }

        public bool IsDuplicatable
        {
            get { return mIsDuplicatable; }
            set
            {
                if (mIsDuplicatable != value)
                {
                    mIsDuplicatable = value;
                    Saved = false;
                }
            }
        }

        public bool IsMovable
        {
            get { return mIsMovable; }
            set
            {
                if (mIsMovable != value)
                {
                    mIsMovable = value;
                    Saved = false;
                }
            }
        }

        public bool IsRemovable
        {
            get { return mIsRemovable; }
            set
            {
                if (mIsRemovable != value)
                {
                    mIsRemovable = value;
                    Saved = false;
                }
            }
        }

        protected override string NodeName
        {
            get { return mNodeName; }
        }

        /// <summary>
        /// Name is the computed display text, not a stored value.
        /// </summary>
        public string Name
        {
            get { return ToString(); }
        }
        #endregion

        #region "XML methods"
        /// <summary>
        /// Builds the element chain that identifies this object. The container type's path is
        /// appended first, then a child named by NodeName carrying this object's key, and that
        /// child is returned.
        /// </summary>
        public override XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
        {
            XmlElement node = (XmlElement)(mContainerType.AppendPath(rootNode, isPersistent).AppendChild(rootNode.OwnerDocument.CreateElement(NodeName)));
            node.SetAttribute("key", Key.ToString());
            return node;
        }

        /// <summary>
        /// Adds the target type and flag attributes to the base data element. For the export depth
        /// the target is written by name, and for any other depth by key. No targetType child is
        /// written when TargetType is null.
        /// </summary>
        public override XmlElement AppendData(XmlElement rootNode, string depth)
        {
            XmlElement node = base.AppendData(rootNode, depth);
            if (TargetType != null)
            {
                XmlElement childNode = (XmlElement)(node.AppendChild(rootNode.OwnerDocument.CreateElement("targetType")));
                if (depth == "export")
                    childNode.SetAttribute("name", TargetType.Name);
                else
                    childNode.SetAttribute("key", TargetType.Key.ToString());
            }
            node.SetAttribute("isTemplateTarget", XmlConvert.ToString(mIsTemplateTarget));
            node.SetAttribute("isCreatable", XmlConvert.ToString(mIsCreatable));
            node.SetAttribute("isDeletable", XmlConvert.ToString(mIsDeletable));
            node.SetAttribute("IsDuplicatable", XmlConvert.ToString(mIsDuplicatable));
            node.SetAttribute("IsMovable", XmlConvert.ToString(mIsMovable));
            node.SetAttribute("IsRemovable", XmlConvert.ToString(mIsRemovable));
            return node;
        }
        #endregion

        #region "Utility methods"
        /// <summary>
        /// With TypeOnly or WithOwnerType the container is left out, and only StartSentence keeps
        /// the capitals. Otherwise the container's description, built with the same flags, is
        /// appended after " of ".
        /// </summary>
        public string Description(DescriptionUsages flags)
        {
            if ((flags & DescriptionUsages.TypeOnly) != 0 || (flags & DescriptionUsages.WithOwnerType) != 0)
                return (flags & DescriptionUsages.StartSentence) != 0 ? ToString() : ToString().ToLower();
            if ((flags & DescriptionUsages.StartSentence) != 0)
                return ToString() + " of " + mContainerType.Description(flags);
            return ToString().ToLower() + " of " + mContainerType.Description(flags);
        }

        public string Description()
        {
            return ToString().ToLower() + " of " + mContainerType.Description();
        }

        /// <summary>
        /// Example: a target with Name "Sample" and an empty PluralName gives "Sample Collections",
        /// with PluralName "Samples" gives "Samples", and as a template target gives "Sample
        /// Templates". With no target type the text is "Unspecified Types of Collections" or
        /// "Unspecified Types of Templates".
        /// </summary>
        public override string ToString()
        {
            if (TargetType == null)
            {
                if (IsTemplateTarget)
                    return "Unspecified Types of Templates";
                return "Unspecified Types of Collections";
            }
            if (IsTemplateTarget)
                return TargetType.Name + " Templates";
            if (TargetType.PluralName.Length == 0)
                return TargetType.Name + " Collections";
            return TargetType.PluralName;
        }

        /// <summary>
        /// Plural display name of a collection type, falling back to its Name plus " Collections"
        /// when PluralName is empty.
        /// </summary>
        private string CollectionTypePluralName(ICollectionType collectionType)
        {
            if (collectionType.PluralName.Length != 0)
                return collectionType.PluralName;
            return collectionType.Name + " Collections";
        }
        #endregion

        #region "IENConfigurationObject interface"
        bool IENConfigurationObject.Saved
        {
            get { return base.Saved; }
            set { base.Saved = value; }
        }

        IConnection IENConfigurationObject.Connection
        {
            get { return base.Connection; }
        }

        Key IENKeyedObject.Key
        {
            get { return base.Key; }
        }

        void IENCConfigurationObject.AppendSaveCommand(XmlDocument doc)
        {
            if (!Saved)
                XmlCommand.AppendSaveCommand(this, doc);
        }

        /// <summary>
        /// The result element is not read; a completed save just marks this object saved.
        /// </summary>
        void IENCollectionObject.OnSaved(XmlElement resultParent)
        {
            Saved = true;
        }
        #endregion

        #region "IManagedObject interface"
        UserControl IManagedObject.CreateControl()
        {
            CollectionContentTypeCtl control = new CollectionContentTypeCtl();
            control.Initialize(this);
            return control;
        }

        /// <summary>
        /// Example: a reference target for Sample Collections inside a container named Project with
        /// no plural name reads "References to Sample Collections within Project Collections".
        /// </summary>
        string IManagedObject.TitleDescription
        {
            get
            {
                if (IsReferenceTarget)
                    return "References to " + ToString() + " within " + CollectionTypePluralName(mContainerType);
                return ToString() + " within " + CollectionTypePluralName(mContainerType);
            }
        }

        string IManagedObject.Description
        {
            get { return ((IENObject)this).Description(DescriptionUsages.TypeOnly); }
        }

        bool IManagedObject.IsDeleteVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Rename and Move below are empty, so renaming is hidden and moving does nothing.
        /// </summary>
        bool IManagedObject.IsRenameVisible
        {
            get { return false; }
        }

        bool IManagedObject.IsPropertiesVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Removes this object from the container's ReferenceTypes list when it is a reference
        /// target, otherwise from ContentTypes; both lists are cast to ENCCollectionContentTypes.
        /// </summary>
        void IManagedObject.Delete()
        {
            if (IsReferenceTarget)
            {
                ((ENCCollectionContentTypes)mContainerType.ReferenceTypes).Remove(this);
                return;
            }
            ((ENCCollectionContentTypes)mContainerType.ContentTypes).Remove(this);
        }

        void IManagedObject.Rename(string newName)
        {
        }

        void IManagedObject.Move(int delta)
        {
        }
        #endregion
    }
}
