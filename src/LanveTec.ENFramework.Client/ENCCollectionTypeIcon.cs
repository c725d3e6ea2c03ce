/*
 * Represents a named icon record built from an XML element's key, name and icon attributes. The
 * icon is kept as Base64 text and decoded into an Image only when asked for. Changing Icon marks
 * the object unsaved, Save writes it through XmlCommand only while it is unsaved, and OnSaved
 * marks it saved again. UpdateName renames the object and saves it, restores the old name and
 * rethrows if the save fails, and tells the connection's icon collection about the new name only
 * after a successful save.
 */
using System;
using System.Xml;
using System.IO;
using System.Drawing;

namespace LanveTec.ENFramework.Client
{
    internal class ENCCollectionTypeIcon : ENNamedObject, IENRootObject, ICollectionTypeIcon
    {

        #region private fields
        private string mIcon;
        #endregion

        #region constructors

        internal ENCCollectionTypeIcon(ENCConnection connection, XmlElement newData) :
            base(connection, new Key(newData.GetAttribute("key")), newData.GetAttribute("name"))
        {
            this.mIcon = newData.GetAttribute("icon");
        }

        #endregion

        #region public properties

        public string Icon
        {
            get
            {

                return this.mIcon;
            }

            set
            {
                // Assigning the same string leaves Saved unchanged, so no extra save is triggered.
                if (this.mIcon != value)
                {
                    this.mIcon = value;
                    this.Saved = false;
                }
            }
        }

        internal Image Image
        {
            get
            {
                if (this.mIcon == null)
                {
                    return null;
                }

                try
                {
                    // A null icon gives null, and so does any decoding failure, such as text that
                    // is not valid Base64 or bytes that are not an image.
                    MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(this.mIcon));
                    return Image.FromStream(memoryStream);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        #endregion

        #region public and protected methods

        protected override string DescriptionNoun
        {
            get
            {
                return "icon";
            }
        }

        protected override string NodeName
        {
            get
            {
                return "collectionTypeIcon";
            }
        }

        protected override string TitleNoun
        {
            get
            {
                return "Icon";
            }
        }

        public override XmlElement AppendData(XmlElement rootNode, string depth)
        {
            XmlElement newChild = base.AppendData(rootNode, depth);
            // Adds the Base64 icon text as an attribute on the element built by the base class.
            newChild.SetAttribute("icon", this.Icon);
            return newChild;
        }

        #endregion

        #region IENRootObject Members

        void IENRootObject.OnSaved(XmlElement resultParent)
        {
            this.Saved = true;
        }

        void IENRootObject.UpdateName(string newName)
        {
            string oldName = this.Name;

            this.Name = newName;

            try
            {
                ( (IENRootObject)this ).Save();
            }
            catch (Exception ex)
            {
                this.Name = oldName;

                throw ex;
            }

            ( (ENCConnection)this.Connection ).CollectionTypeIcons.NameChanged(this, oldName);
        }

        void IENRootObject.Save()
        {
            if (!this.Saved)
            {
                XmlCommand.Save(this);
            }
        }

        bool IENRootObject.Saved
        {
            get
            {
                return this.Saved;
            }
        }

        #endregion
    }
}
