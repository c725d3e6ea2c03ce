using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.IO;

namespace LanveTec.ENFramework.Client
{
    public partial class CollectionImageList : UserControl
    {
        private System.ComponentModel.IContainer components;
        private ImageList mCollectionIcons;

        private Dictionary<string, int> mSpecialImageIndexes = new Dictionary<string, int>();
        private Dictionary<string, Dictionary<string, int>> mImageIndexes = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, Dictionary<string, int>> mExpandedImageIndexes = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, Dictionary<string, int>> mTemplateImageIndexes = new Dictionary<string, Dictionary<string, int>>();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CollectionImageList));
            this.mCollectionIcons = new System.Windows.Forms.ImageList(this.components);
            this.mPictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.mPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // mCollectionIcons
            // 
            this.mCollectionIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mCollectionIcons.ImageStream")));
            this.mCollectionIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.mCollectionIcons.Images.SetKeyName(0, "");
            this.mCollectionIcons.Images.SetKeyName(1, "");
            this.mCollectionIcons.Images.SetKeyName(2, "");
            this.mCollectionIcons.Images.SetKeyName(3, "");
            this.mCollectionIcons.Images.SetKeyName(4, "");
            this.mCollectionIcons.Images.SetKeyName(5, "");
            this.mCollectionIcons.Images.SetKeyName(6, "");
            this.mCollectionIcons.Images.SetKeyName(7, "");
            this.mCollectionIcons.Images.SetKeyName(8, "");
            this.mCollectionIcons.Images.SetKeyName(9, "");
            this.mCollectionIcons.Images.SetKeyName(10, "");
            this.mCollectionIcons.Images.SetKeyName(11, "");
            this.mCollectionIcons.Images.SetKeyName(12, "");
            this.mCollectionIcons.Images.SetKeyName(13, "");
            this.mCollectionIcons.Images.SetKeyName(14, "");
            this.mCollectionIcons.Images.SetKeyName(15, "");
            this.mCollectionIcons.Images.SetKeyName(16, "");
            this.mCollectionIcons.Images.SetKeyName(17, "");
            this.mCollectionIcons.Images.SetKeyName(18, "");
            this.mCollectionIcons.Images.SetKeyName(19, "");
            this.mCollectionIcons.Images.SetKeyName(20, "");
            this.mCollectionIcons.Images.SetKeyName(21, "");
            this.mCollectionIcons.Images.SetKeyName(22, "Section");
            // 
            // mPictureBox
            // 
            this.mPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.mPictureBox.Location = new System.Drawing.Point(31, 21);
            this.mPictureBox.Name = "mPictureBox";
            this.mPictureBox.Size = new System.Drawing.Size(31, 33);
            this.mPictureBox.TabIndex = 0;
            this.mPictureBox.TabStop = false;
            // 
            // CollectionImageList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mPictureBox);
            this.Name = "CollectionImageList";
            ((System.ComponentModel.ISupportInitialize)(this.mPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        public CollectionImageList()
            : base()
        {
            InitializeComponent();
            this.mSpecialImageIndexes.Add("locked", 0);
            this.mSpecialImageIndexes.Add("ref", 1);
            this.mSpecialImageIndexes.Add("locked ref", 2);
            this.mSpecialImageIndexes.Add("Collection Type", 3);
            this.mSpecialImageIndexes.Add("Section Type", 4);
            this.mSpecialImageIndexes.Add("Inbox", 21);

            this.mImageIndexes.Add("Folder", new Dictionary<string, int>());
            this.mImageIndexes["Folder"].Add("base", 5);
            this.mExpandedImageIndexes.Add("Folder", new Dictionary<string, int>());
            this.mExpandedImageIndexes["Folder"].Add("base", 6);

            this.mImageIndexes.Add("Search", new Dictionary<string, int>());
            this.mImageIndexes["Search"].Add("base", 7);
            this.mExpandedImageIndexes.Add("Search", new Dictionary<string, int>());
            this.mExpandedImageIndexes["Search"].Add("base", 8);

            this.mImageIndexes.Add("Attachment", new Dictionary<string, int>());
            this.mImageIndexes["Attachment"].Add("base", 9);

            this.mImageIndexes.Add("AutoText", new Dictionary<string, int>());
            this.mImageIndexes["AutoText"].Add("base", 10);

            this.mImageIndexes.Add("ChemStructureGroup", new Dictionary<string, int>());
            this.mImageIndexes["ChemStructureGroup"].Add("base", 11);

            this.mImageIndexes.Add("Experiment", new Dictionary<string, int>());
            this.mImageIndexes["Experiment"].Add("base", 12);

            this.mImageIndexes.Add("Group", new Dictionary<string, int>());
            this.mImageIndexes["Group"].Add("base", 13);

            this.mImageIndexes.Add("Form", new Dictionary<string, int>());
            this.mImageIndexes["Form"].Add("base", 14);

            this.mImageIndexes.Add("Notebook", new Dictionary<string, int>());
            this.mImageIndexes["Notebook"].Add("base", 15);

            this.mImageIndexes.Add("Page", new Dictionary<string, int>());
            this.mImageIndexes["Page"].Add("base", 16);

            this.mImageIndexes.Add("Salt", new Dictionary<string, int>());
            this.mImageIndexes["Salt"].Add("base", 18);

            this.mImageIndexes.Add("User", new Dictionary<string, int>());
            this.mImageIndexes["User"].Add("base", 19);

            this.mImageIndexes.Add("UserConfig", new Dictionary<string, int>());
            this.mImageIndexes["UserConfig"].Add("base", 20);

            this.mTemplateImageIndexes.Add("Page", new Dictionary<string, int>());
            this.mTemplateImageIndexes["Page"].Add("base", 17);

            this.mImageIndexes.Add("Section", new Dictionary<string, int>());
            this.mImageIndexes["Section"].Add("base", 22);

            this.mFirstCustomImageIndex = this.mCollectionIcons.Images.Count;
        }

        private int mFirstCustomImageIndex;

        public ImageList ImageList
        {
            get
            {
                return this.mCollectionIcons;
            }
        }

        private PictureBox mPictureBox;

        private void ClearOverlayIcons(Dictionary<string, Dictionary<string, int>> d)
        {
            List<string> keysToRemove = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, int>> p in d)
            {
                if (p.Value["base"] >= this.mFirstCustomImageIndex)
                {
                    keysToRemove.Add(p.Key);
                }
            }
            foreach (string key in keysToRemove)
            {
                d.Remove(key);
            }
            foreach (Dictionary<string, int> dRow in d.Values)
            {
                if (dRow.ContainsKey("ref"))
                {
                    dRow.Remove("ref");
                }
                if (dRow.ContainsKey("locked"))
                {
                    dRow.Remove("locked");
                }
                if (dRow.ContainsKey("locked ref"))
                {
                    dRow.Remove("locked ref");
                }
                if (dRow.ContainsKey("Collection Type base"))
                {
                    dRow.Remove("Collection Type base");
                }
                if (dRow.ContainsKey("Collection Type ref"))
                {
                    dRow.Remove("Collection Type ref");
                }
            }
        }

        public void ResetListImages(IConnection connection)
        {
            ResetListImages(((ENCConnection)connection).CollectionTypeIcons);
        }

        internal void ResetListImages(ICollectionTypeIcons collectionTypeIcons)
        {
            for (int i = this.mCollectionIcons.Images.Count - 1; i >= this.mFirstCustomImageIndex; i--)
            {
                this.mCollectionIcons.Images.RemoveAt(i);
            }
            this.ClearOverlayIcons(this.mImageIndexes);
            this.ClearOverlayIcons(this.mExpandedImageIndexes);
            this.ClearOverlayIcons(this.mTemplateImageIndexes);
            foreach (ENCCollectionTypeIcon ctIcon in collectionTypeIcons)
            {
                if (ctIcon.Icon != null && ctIcon.Icon.Length > 0)
                {
                    this.mCollectionIcons.Images.Add(new Icon(new MemoryStream(Convert.FromBase64String(ctIcon.Icon))));
                    if (ctIcon.Name.EndsWith(" Expanded Template"))
                    {
                        string name = ctIcon.Name.Substring(0, ctIcon.Name.Length - 18).Trim();
                        if (!this.mTemplateImageIndexes.ContainsKey(name))
                        {
                            this.mTemplateImageIndexes.Add(name, new Dictionary<string, int>());
                            this.mTemplateImageIndexes[name].Add("base", this.mCollectionIcons.Images.Count - 1);
                        }
                    }
                    else if (ctIcon.Name.EndsWith(" Template"))
                    {
                        string name = ctIcon.Name.Substring(0, ctIcon.Name.Length - 9).Trim();
                        this.mTemplateImageIndexes[name] = new Dictionary<string, int>();
                        this.mTemplateImageIndexes[name].Add("base", this.mCollectionIcons.Images.Count - 1);
                    }
                    else if (ctIcon.Name.EndsWith(" Expanded"))
                    {
                        string name = ctIcon.Name.Substring(0, ctIcon.Name.Length - 9).Trim();
                        this.mExpandedImageIndexes.Add(name, new Dictionary<string, int>());
                        this.mExpandedImageIndexes[name].Add("base", this.mCollectionIcons.Images.Count - 1);
                    }
                    else
                    {
                        string name = ctIcon.Name.Trim();
                        this.mImageIndexes.Add(name, new Dictionary<string, int>());
                        this.mImageIndexes[name].Add("base", this.mCollectionIcons.Images.Count - 1);
                    }
                }
            }
        }

    }
}
