/*
 * Picks the ImageList index for a tree node from the object in its Tag and builds overlay images
 * only when first needed. GetImageIndex first chooses an icon row: a fixed one for inboxes,
 * sections and containment cycles, otherwise the state's icon name, the collection type's icon
 * name, or "Folder". It then chooses the table (template, expanded or plain) and an overlay key
 * ("base", "ref", "locked", "locked ref", prefixed for collection types). A missing key is filled
 * by drawing overlays onto a copy of the row's base image and appending it past
 * mFirstCustomImageIndex; ResetListImages removes those appended images. SetNodeIcon applies the
 * result to the node.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace LanveTec.ENFramework.Client
{
    public partial class CollectionImageList
    {
        /// <summary>
        /// Returns the tag itself when it is a collection, or the reference's target when it is a
        /// reference; any other tag gives null.
        /// </summary>
        private ICollection Collection(TreeNode node)
        {
            if (node.Tag is ICollection)
            {
                return (ICollection)node.Tag;
            }
            else if (node.Tag is IReference)
            {
                return ((IReference)node.Tag).Target;
            }
            return null;
        }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException when iconName has no plain row.
        /// </summary>
        public int GetCollectionImageIndex(string iconName)
        {
            return this.mImageIndexes[iconName]["base"];
        }

        /// <summary>
        /// A reference counts as an overlay case only when it is not the original and the node is
        /// not a root.
        /// </summary>
        private bool IsReferenceNode(TreeNode node)
        {
            return node.Parent != null && node.Tag is IReference && !((IReference)node.Tag).IsOriginal;
        }

        /// <summary>
        /// A state with its own icon name never gets the lock overlay, because its own icon already
        /// marks it. Otherwise the node is locked only when both annotation levels are None.
        /// </summary>
        private bool IsLockedNode(TreeNode node)
        {
            ICollection col = this.Collection(node);
            if (col.State == null)
            {
                return false;
            }
            if (!String.IsNullOrEmpty(((ENCState)col.State).IconName))
            {
                return false;
            }
            else
            {
                return (col.State.ExistingAnnotationLevel == AnnotationLevel.None && col.State.NewAnnotationLevel == AnnotationLevel.None);
            }
        }

        internal int GetImageIndex(TreeNode node)
        {
            // These three tag kinds return a fixed index at once and never get overlays.
            if (node.Tag is IInbox)
            {
                return this.mSpecialImageIndexes["Inbox"];
            }
            else if (node.Tag is ISection)
            {
                return this.GetCollectionImageIndex("Section");
            }
            else if (node.Tag is ContainmentCycle)
            {
                return this.mImageIndexes["Folder"]["base"];
            }
            string stateName;
            Dictionary<string, Dictionary<string, int>> d;
            ICollection col = this.Collection(node);
            // Section types always use the "Form" row of the plain table.
            if (col is ISectionType)
            {
                stateName = "Form";
                d = this.mImageIndexes;
            }
            else
            {
                if (col.State == null)
                {
                    stateName = null;
                }
                else
                {
                    stateName = ((ENCState)col.State).IconName;
                }
                // With no state icon, the collection type's icon name is used, and "Folder" is
                // used when that name has no plain row.
                if (String.IsNullOrEmpty(stateName))
                {
                    stateName = this.Collection(node).CollectionType.IconName;
                    if (stateName == null || !this.mImageIndexes.ContainsKey(stateName))
                    {
                        stateName = "Folder";
                    }
                }
                // The template row wins over the expanded row, and the expanded row is used only
                // while the node is open. For example, an open Folder that is not a template
                // resolves to mExpandedImageIndexes["Folder"]["base"], index 6.
                if (col.IsTemplate && this.mTemplateImageIndexes.ContainsKey(stateName))
                {
                    d = this.mTemplateImageIndexes;
                }
                else if (this.mExpandedImageIndexes.ContainsKey(stateName) && node.IsExpanded)
                {
                    d = this.mExpandedImageIndexes;
                }
                else
                {
                    d = this.mImageIndexes;
                }
            }
            string imageName;
            if (this.IsReferenceNode(node))
            {
                if (this.IsLockedNode(node))
                {
                    imageName = "locked ref";
                }
                else
                {
                    imageName = "ref";
                }
            }
            else
            {
                if (this.IsLockedNode(node))
                {
                    imageName = "locked";
                }
                else
                {
                    imageName = "base";
                }
            }
            // The prefix keeps collection-type composites cached apart from ordinary ones, e.g.
            // "Collection Type ref" next to "ref" in the same row.
            string collectionTypePrefix;
            if (this.Collection(node) is ICollectionType)
            {
                collectionTypePrefix = "Collection Type ";
            }
            else
            {
                collectionTypePrefix = "";
            }
            // Composes the image. It copies the row's base image, draws the collection-type badge
            // and then any ref or lock badge over it through the hidden picture box, appends the
            // bitmap and caches its index. Example: a non-original Folder reference, unlocked,
            // first seen, copies image 5, draws special image 1, appends it as image N and stores
            // "ref" = N. Later calls then return N directly.
            if (!d[stateName].ContainsKey(collectionTypePrefix + imageName))
            {
                Image img = this.ImageList.Images[d[stateName]["base"]];
                Bitmap bm = new Bitmap(img);
                if (this.Collection(node) is ICollectionType)
                {
                    this.mPictureBox.Image = this.ImageList.Images[this.mSpecialImageIndexes["Collection Type"]];
                    this.mPictureBox.DrawToBitmap(bm, new Rectangle(0, 0, img.Width, img.Height));
                }
                if (imageName != "base")
                {
                    Image special = this.ImageList.Images[this.mSpecialImageIndexes[imageName]];
                    this.mPictureBox.Image = special;
                    this.mPictureBox.DrawToBitmap(bm, new Rectangle(0, 0, img.Width, img.Height));
                }
                this.ImageList.Images.Add(bm);
                d[stateName].Add(collectionTypePrefix + imageName, this.ImageList.Images.Count - 1);
            }
            return d[stateName][collectionTypePrefix + imageName];
        }

        /// <summary>
        /// Lists only the plain table's row names; expanded and template rows are not included.
        /// </summary>
        internal IEnumerable<string> ImageNames
        {
            get { return this.mImageIndexes.Keys; }
        }

        /// <summary>
        /// Both indexes are written together so the icon does not change when the node is selected.
        /// Nothing is written when the index is unchanged.
        /// </summary>
        public void SetNodeIcon(TreeNode node)
        {
            int imageIndex = this.GetImageIndex(node);
            if (imageIndex != node.ImageIndex)
            {
                node.ImageIndex = imageIndex;
                node.SelectedImageIndex = imageIndex;
            }
        }
    }
}
