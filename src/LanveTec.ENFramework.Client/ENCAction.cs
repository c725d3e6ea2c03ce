/*
 * Models one recorded action (a version) of a collection, built from an XML element that carries
 * its key, action date, owner, annotation data and sections. The action's section set is
 * read-only: every section-container query returns false and every change hook throws. The section
 * set is built lazily from the same XML element the constructor received, and Dispose releases it.
 * Annotate works only on the collection's last action; it saves the action and notifies the
 * connection, and OnSaved copies the annotator key and annotation date from a result element.
 * ENCTransition adds a transition type, resolved lazily by key or name, which replaces the verb,
 * description and serialized data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
    /// <summary>
    /// Description of ENCAction.
    /// </summary>
    public class ENCAction : IAction, IENNamedKeyedObject, IENKeyedObject, IENSectionContainer, IENSectionSetHost, IENContainer, IENRootObject, IENNamedObject, IENObject, IENCSectionContainer, IDisposable
    {
        private IConnection mConnection;
        private bool mSaved;
        private Key mKey;
        private ENCCollection mCollection;
        /// <summary>
        /// Stays null until SectionSet is first read; Dispose resets it to null, so a later read
        /// builds a new one.
        /// </summary>
        private ENCSectionSet mSectionSet;
        private BiasedDate mActionDate;
        private Key mOwnerKey;
        private string mAnnotation;
        private BiasedDate mAnnotationDate;
        private Key mAnnotatorKey;
        private bool mAnnotationRequired;
        /// <summary>
        /// The whole constructor contents element, kept so SectionSet can build the sections later
        /// from the same XML.
        /// </summary>
        private XmlElement mSectionSetElement;

        internal ENCAction(IConnection sConn, ENCCollection collection, XmlElement contents)
        {
            // collection and contents are required and contents must carry a key attribute; sConn
            // is stored without a check.
            if (collection == null) throw new ArgumentNullException("collection");
            if (contents == null) throw new ArgumentNullException("contents");
            if (!contents.HasAttribute("key")) throw new ArgumentException("the contents argument has no key attribute");

            this.mConnection = sConn;
            this.mCollection = collection;
            this.mKey = new Key(contents.GetAttribute("key"));
            // The bias attribute must accompany actionDate: if it is missing, GetAttribute yields
            // an empty string and Int16.Parse throws FormatException.
            if (contents.HasAttribute("actionDate"))
                this.mActionDate = new BiasedDate(contents.GetAttribute("actionDate"), Int16.Parse(contents.GetAttribute("actionTimeZoneBias")));
            else
                this.mActionDate = null;

            // A missing annotation element gives null, while an empty one gives an empty string;
            // Annotate treats both as not yet annotated.
            if (contents.SelectSingleNode("annotation") != null)
                this.mAnnotation = contents.SelectSingleNode("annotation").InnerText;
            else
                this.mAnnotation = null;

            // The owner key is set only when an owner element with a key attribute exists;
            // otherwise it stays null.
            XmlElement annot = (XmlElement)contents.SelectSingleNode("owner");
            if (annot != null)
                if (annot.HasAttribute("key"))
                    this.mOwnerKey = new Key(annot.GetAttribute("key"));

            annot = (XmlElement)contents.SelectSingleNode("annotator");
            if (annot != null)
                if (annot.HasAttribute("key"))
                    this.mAnnotatorKey = new Key(annot.GetAttribute("key"));

            // The annotation date follows the same rule as actionDate: its bias attribute must be
            // present and parse as a 16-bit integer.
            if (contents.HasAttribute("annotationDate"))
                this.mAnnotationDate = new BiasedDate(contents.GetAttribute("annotationDate"), Int16.Parse(contents.GetAttribute("annotationTimeZoneBias")));

            if (contents.HasAttribute("annotationRequired"))
                this.mAnnotationRequired = ENXmlConvert.ToBoolean(contents.GetAttribute("annotationRequired"));

            if (this.mCollection != null)
                this.mSectionSetElement = contents;
        }

        public Key AnnotatorKey
        {
            get { return mAnnotatorKey; }
        }

        public Key OwnerKey
        {
            get { return mOwnerKey; }
        }

        public virtual string Verb
        {
            get
            {
                // The collection's first action is the one that created it, so it reports
                // "Create"; every later action reports "Save".
                if (this == this.mCollection.Actions[0])
                    return "Create";
                else
                    return "Save";
            }
        }

        public BiasedDate AnnotationDate
        {
            get { return mAnnotationDate; }
        }

        public string Annotation
        {
            get { return mAnnotation; }
        }

        public BiasedDate ActionDate
        {
            get { return mActionDate; }
        }

        public bool AnnotationRequired
        {
            get { return mAnnotationRequired; }
        }

        #region IENSectionContainer members

        /// <summary>
        /// The Can* checks all return false, so callers are never offered adding, deleting or
        /// renaming sections of a version.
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

        public virtual string ContainerTypeName
        {
            get { return "version"; }
        }

        /// <summary>
        /// The change hooks throw InvalidOperationException, so any attempt to edit a version's
        /// sections fails before it takes effect.
        /// </summary>
        void IENSectionContainer.OnSectionAdding(ISectionSet sectionSet)
        {
            throw (new InvalidOperationException("the content of a version's section set can not be modified"));
        }

        void IENSectionContainer.OnContentChanging(IENContentObject contentObject)
        {
            throw (new InvalidOperationException("the content of a version's section set can not be modified"));
        }

        void IENSectionContainer.OnContentChanged(IENContentObject contentObject, string description)
        {
            throw (new InvalidOperationException("the content of a version's section set can not be modified"));
        }

        void IENSectionContainer.OnContentUnchanged(IENContentObject contentObject)
        {
            throw (new InvalidOperationException("the content of a version's section set can not be modified"));
        }

        bool IENSectionContainer.IsSectionEditable(ISection section)
        {
            return false;
        }

        #endregion IENSectionContainer members

        #region IENSectionSetHost Members

        public string SectionNodeName
        {
            get { return "section"; }
        }

        public string SectionSetNodeName
        {
            get { return "sections"; }
        }

        public ICollection Collection
        {
            get { return mCollection; }
        }

        public ISectionSet SectionSet
        {
            get
            {
                // The first read builds the section set from the stored contents element, and
                // later reads return that same instance.
                if (this.mSectionSet == null)
                    this.mSectionSet = new ENCSectionSet(this.mConnection, (IENKeyedObject)this, mSectionSetElement);

                return this.mSectionSet;
            }
        }

        string IENSectionContainer.SectionTitleNoun
        {
            get { return "Section"; }
        }

        IAction IENSectionContainer.Version
        {
            get { return this; }
        }

        /// <summary>
        /// A null action selects this action's own sections; any other action must implement
        /// IENSectionSetHost, or the cast throws InvalidCastException.
        /// </summary>
        ISectionSet IENSectionContainer.VersionSectionSet(ISectionSet sectionSet, IAction action)
        {
            if (action == null)
                return this.SectionSet;

            return ((IENSectionSetHost)action).SectionSet;
        }

        #endregion IENSectionSetHost Members

        #region IENKeyedObject Members

        public Key Key
        {
            get { return this.mKey; }
        }

        #endregion IENKeyedObject Members

        #region IENNamedKeyedObject Members

        public virtual string Name
        {
            // A null action date turns into an empty string in the concatenation, giving "version
            // of " followed by the collection name.
            get { return "version " + this.mActionDate + " of " + this.mCollection.Name; }
        }

        #endregion IENNamedKeyedObject Members

        #region IENObject Members

        public virtual string Description()
        {
            return "version \"" + this.ActionDate + "\" of " + Collection.Description();
        }

        public virtual string Description(DescriptionUsages flags)
        {
            // Only TerminateWithPeriod gives the capitalised form and passes the flags on to the
            // collection; other flags fall back to the lower-case Description().
            if ((flags & DescriptionUsages.TerminateWithPeriod) != 0)
                return "Version \"" + this.ActionDate + "\" of " + Collection.Description(flags);

            return this.Description();
        }

        /// <summary>
        /// Writes a transition element even for a plain version. The key is left out at export
        /// depth, and the annotation elements and annotation date appear only when an annotator key
        /// is set.
        /// </summary>
        public virtual XmlElement AppendData(XmlElement rootNode, string depth)
        {
            XmlElement transition = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("transition"));
            if (depth != "export")
                transition.SetAttribute("key", this.Key.ToString());
            XmlElement owner = (XmlElement)transition.AppendChild(rootNode.OwnerDocument.CreateElement("owner"));
            owner.SetAttribute("key", this.OwnerKey.ToString());
            if (mActionDate != null)
            {
                // The "s" format writes the sortable local time (yyyy-MM-ddTHH:mm:ss), and the
                // bias is stored beside it so the constructor can read both back.
                transition.SetAttribute("actionDate", mActionDate.LocalDate.ToString("s"));
                transition.SetAttribute("actionTimeZoneBias", mActionDate.Bias.ToString());
            }

            if (this.AnnotatorKey != null)
            {
                XmlElement annot = (XmlElement)transition.AppendChild(rootNode.OwnerDocument.CreateElement("annotation"));
                annot.InnerText = mAnnotation;
                if (mAnnotationDate != null)
                {
                    // The annotation date is stored as attributes of the transition, not of the
                    // annotation element, which matches where the constructor and OnSaved read it.
                    transition.SetAttribute("annotationDate", mAnnotationDate.LocalDate.ToString("s"));
                    transition.SetAttribute("annotationTimeZoneBias", mAnnotationDate.Bias.ToString());
                }

                annot = (XmlElement)transition.AppendChild(rootNode.OwnerDocument.CreateElement("annotator"));
                annot.SetAttribute("key", this.AnnotatorKey.ToString());
            }
            // annotationRequired is always written, as "true" or "false", whether or not the
            // action is annotated.
            transition.SetAttribute("annotationRequired", XmlConvert.ToString(this.AnnotationRequired));

            return transition;
        }

        public virtual XmlElement AppendPath(XmlElement rootNode)
        {
            return AppendPath(rootNode, false);
        }

        /// <summary>
        /// Builds the collection's path first and hangs the transition under the element it
        /// returns. Unlike AppendData, the key is included here in every case.
        /// </summary>
        public virtual XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
        {
            XmlElement transition = rootNode.OwnerDocument.CreateElement("transition");
            transition.SetAttribute("key", this.Key.ToString());
            this.Collection.AppendPath(rootNode, isPersistent).AppendChild(transition);
            return transition;
        }

        /// <summary>
        /// "sections" resolves to the section set itself, "section" is passed on to the section
        /// set's own Resolve, and any other type throws ResolveException.
        /// </summary>
        IENObject IENContainer.Resolve(string toType, XmlNode whoseNode)
        {
            if (toType == this.SectionSetNodeName)
                return this.SectionSet;
            else if (toType == this.SectionNodeName)
                return (this.SectionSet as IENContainer).Resolve(toType, whoseNode);
            else
                throw (new ResolveException(toType, (IENContainer)this));
        }

        #endregion IENObject Members

        /// <summary>
        /// Annotates the collection's last action only, and only once. The fields are set before
        /// XmlCommand.Save so the saved data includes them; the connection is then told about the
        /// collection.
        /// </summary>
        public void Annotate(string annotation, bool annotationRequired)
        {
            // A null or empty annotation counts as not annotated, so an action loaded with an
            // empty annotation element can still be annotated.
            if (mAnnotation != null && mAnnotation.Length > 0)
                throw new System.InvalidOperationException("this action has already been annotated");

            if (this.mCollection.Actions[this.mCollection.Actions.Count - 1] == this)
            {
                this.mAnnotation = annotation;
                // The annotator is the logged-in user; the annotation date is not set here and can
                // be filled in later by OnSaved.
                this.mAnnotatorKey = this.mConnection.LoggedInUserKey;
                this.mAnnotationRequired = annotationRequired;
                XmlCommand.Save(this);
                ((ENCConnection)this.Collection.Connection).OnActionAnnotated((ENCCollection)this.Collection);
            }
            else
            {
                throw new System.InvalidOperationException("this action is not the last action associated with its collection.");
            }
        }

        public IConnection Connection
        {
            get { return mConnection; }
        }

        #region IENRootObject Members

        /// <summary>
        /// Versions have no name of their own to change and are not saved through this route, so
        /// both members do nothing.
        /// </summary>
        void IENRootObject.UpdateName(string newName)
        {
            // don't care
        }

        void IENRootObject.Save()
        {
            // not relevant to versions
        }

        bool IENRootObject.Saved
        {
            get { return mSaved; }
        }

        /// <summary>
        /// Marks the action saved, then reads the first transition child of resultParent. The
        /// annotator key and annotation date are replaced only when present there; otherwise the
        /// old values stay.
        /// </summary>
        void IENRootObject.OnSaved(System.Xml.XmlElement resultParent)
        {
            this.mSaved = true;
            XmlElement transition = (XmlElement)resultParent.SelectSingleNode("transition");
            if (transition != null)
            {
                XmlElement annotator = (XmlElement)transition.SelectSingleNode("annotator");
                if (annotator != null)
                    if (annotator.HasAttribute("key"))
                        this.mAnnotatorKey = new Key(annotator.GetAttribute("key"));

                if (transition.HasAttribute("annotationDate"))
                    this.mAnnotationDate = new BiasedDate(transition.GetAttribute("annotationDate"), Int16.Parse(transition.GetAttribute("annotationTimeZoneBias")));
            }
        }

        #endregion IENRootObject Members

        #region IENCSectionContainer Members

        /// <summary>
        /// Skipped when the collection is itself a section type. Otherwise each collection-type
        /// listener whose Tag is an IENSectionViewAddin is told the section view is being shown.
        /// </summary>
        void IENCSectionContainer.ShowingSectionSet(ISectionView sectionView)
        {
            if (!(this.Collection is ISectionType))
            {
                foreach (IAddinHost addin in this.Collection.CollectionType.CollectionListeners)
                {
                    if (addin.Tag != null && addin.Tag is IENSectionViewAddin)
                        ((IENSectionViewAddin)addin.Tag).ShowingSectionSet(sectionView);
                }
            }
        }

        #endregion

        #region IDisposable Members

        ///<inheritdoc cref="IDisposable.Dispose()" />
        virtual protected void Dispose(bool disposing)
        {
            // Releases the lazily built section set and clears the field, so reading SectionSet
            // afterwards builds a new one.
            if (this.mSectionSet != null)
            {
                this.mSectionSet.Dispose();
                this.mSectionSet = null;
            }
        }

        ///<inheritdoc cref="IDisposable.Dispose()" />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }

    /// <summary>
    /// An action that moved its collection through a named transition type; its Verb and
    /// Description use the transition type's name.
    /// </summary>
    internal class ENCTransition : ENCAction, ITransition
    {
        private Key mTransitionTypeKey;
        private string mTransitionTypeName;
        private ENCTransitionType mTransitionType;

        internal ENCTransition(IConnection sConn, ENCCollection collection, XmlElement contents)
            : base(sConn, collection, contents)
        {
            // contents must contain a transitionType element; if it does not, tType is null and
            // the next line throws NullReferenceException.
            XmlElement tType = (XmlElement)contents.SelectSingleNode("transitionType");
            if (tType.HasAttribute("name"))
                this.mTransitionTypeName = tType.GetAttribute("name");
            else
                this.mTransitionTypeName = null;
            if (tType.HasAttribute("key"))
                this.mTransitionTypeKey = new Key(tType.GetAttribute("key"));
            else
                this.mTransitionTypeKey = null;
            this.mTransitionType = null;
        }

        /// <summary>
        /// Resolves the transition type once, through the collection type's states, preferring the
        /// key over the name. If neither is known the result stays null and is looked up again on
        /// the next read.
        /// </summary>
        public ITransitionType TransitionType
        {
            get
            {
                if (this.mTransitionType == null)
                {
                    if (this.mTransitionTypeKey != null)
                        this.mTransitionType = (ENCTransitionType)this.Collection.CollectionType.States.GetTransitionType(this.mTransitionTypeKey);
                    else if (this.mTransitionTypeName != null)
                        this.mTransitionType = (ENCTransitionType)this.Collection.CollectionType.States.GetTransitionType(this.mTransitionTypeName);
                }
                return this.mTransitionType;
            }
        }

        /// <summary>
        /// Relies on TransitionType resolving to a non-null value; an unresolved type makes this
        /// throw.
        /// </summary>
        public override string Verb
        {
            get
            {
                return TransitionType.Name;
            }
        }

        public override string Description(DescriptionUsages flags)
        {
            if ((flags & DescriptionUsages.TerminateWithPeriod) != 0)
                return "Transition \"" + TransitionType.Name + "\" of " + Collection.Description(flags);

            return this.Description();
        }

        public override string Description()
        {
            return "transition \"" + this.TransitionType.Name + "\" of " + Collection.Description();
        }

        /// <summary>
        /// Adds a transitionType element to the base transition. Outside export it stores the key
        /// (the stored one, or else the resolved type's key); on export it stores only the name,
        /// and the constructor accepts either.
        /// </summary>
        public override XmlElement AppendData(XmlElement rootNode, string depth)
        {
            XmlElement transition = base.AppendData(rootNode, depth);
            XmlElement transitionType = transition.OwnerDocument.CreateElement("transitionType");
            transition.AppendChild(transitionType);
            if (depth != "export")
            {
                if (this.mTransitionTypeKey != null)
                    transitionType.SetAttribute("key", this.mTransitionTypeKey.ToString());
                else
                    transitionType.SetAttribute("key", this.TransitionType.Key.ToString());
            }
            else
            {
                transitionType.SetAttribute("name", this.TransitionType.Name);
            }

            return transition;
        }
    }
}
