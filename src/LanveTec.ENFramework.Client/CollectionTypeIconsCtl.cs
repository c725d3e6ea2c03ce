/*
 * Edits the icon of a collection-type-icon root object. A shared RootObjectCtl supplies the list
 * and editing frame, and this control plugs into it through the RootDataPanel interface: it loads
 * the icon from a base64 string into the picker, and writes it back to the object on validation.
 * Initialize must be called before use. It hands the connection and objects to RootObjectCtl and
 * wires the picker's IconChanged event to RootObjectCtl's textBox_TextChanged, so icon edits reach
 * the same handler as text edits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LanveTec.ENFramework.Server;

namespace LanveTec.ENFramework.Client
{
	internal class CollectionTypeIconsCtl : System.Windows.Forms.UserControl, RootDataPanel
	{
		private System.ComponentModel.IContainer components;
		private RootObjectCtl mRootObjectCtl;
		private Panel mDataPanel;
		private Label mIconLabel;
		private IconPickerCtl mIconPickerCtl;

		private ENCConnection mConnection;
		private IRootCollection mObjects;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if( components != null )
					components.Dispose();
			base.Dispose(disposing);
		}

		
		private void InitializeComponent()
		{
			this.mDataPanel = new System.Windows.Forms.Panel();
			this.mIconLabel = new System.Windows.Forms.Label();
			this.mRootObjectCtl = new RootObjectCtl();
			this.mIconPickerCtl = new IconPickerCtl();
			this.mDataPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mDataPanel
			// 
			this.mDataPanel.Controls.Add(this.mIconPickerCtl);
			this.mDataPanel.Controls.Add(this.mIconLabel);
            this.mDataPanel.Location = new System.Drawing.Point(223, 88);
			this.mDataPanel.Name = "mDataPanel";
            this.mDataPanel.Size = new System.Drawing.Size(293, 111);
			this.mDataPanel.TabIndex = 3;
			// 
			// mIconLabel
			// 
			this.mIconLabel.AutoSize = true;
			this.mIconLabel.Location = new System.Drawing.Point(2, 3);
			this.mIconLabel.Name = "mIconLabel";
			this.mIconLabel.Size = new System.Drawing.Size(31, 13);
			this.mIconLabel.TabIndex = 11;
			this.mIconLabel.Text = "Icon:";
			this.mIconLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// mRootObjectCtl
			// 
			this.mRootObjectCtl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mRootObjectCtl.Location = new System.Drawing.Point(0, 0);
			this.mRootObjectCtl.Name = "mRootObjectCtl";
			this.mRootObjectCtl.Size = new System.Drawing.Size(533, 398);
			this.mRootObjectCtl.TabIndex = 0;
			// 
			// mIconPickerCtl
			// 
			this.mIconPickerCtl.Connection = null;
			this.mIconPickerCtl.Icon = null;
			this.mIconPickerCtl.Location = new System.Drawing.Point(62, 1);
			this.mIconPickerCtl.Name = "mIconPickerCtl";
			this.mIconPickerCtl.Size = new System.Drawing.Size(129, 61);
			this.mIconPickerCtl.TabIndex = 12;
			// 
			// CollectionTypeIconsCtl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mDataPanel);
			this.Controls.Add(this.mRootObjectCtl);
			this.Name = "CollectionTypeIconsCtl";
			this.Size = new System.Drawing.Size(533, 398);
			this.mDataPanel.ResumeLayout(false);
			this.mDataPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		public CollectionTypeIconsCtl()
		{
			InitializeComponent();
		}

		internal void Initialize(ENCConnection connection, IRootCollection objects)
		{
			mConnection = connection;
			mObjects = objects;
			mRootObjectCtl.Initialize(connection, objects);
			// RootObjectCtl is given the panel to place and this control as its RootDataPanel
			// callbacks.
			mRootObjectCtl.DataPanel = mDataPanel;
			mRootObjectCtl.RootPanel = this;
			mIconPickerCtl.Connection = connection;
			mIconPickerCtl.IconChanged += mRootObjectCtl.textBox_TextChanged;
		}

		internal void CheckSaveChanges()
		{
			mRootObjectCtl.CheckSaveChanges();
		}

		void RootDataPanel.Validate(IENRootObject obj)
		{
			ENCCollectionTypeIcon collTypeIcn = (ENCCollectionTypeIcon)obj;
			MemoryStream stream = new MemoryStream(0);

			// An empty string stands for no icon. SetupDataControls treats both null and empty as
			// no icon when loading.
			if (this.mIconPickerCtl.Icon == null)
			{
				collTypeIcn.Icon = "";
			}
			else
			{
				this.mIconPickerCtl.Icon.Save(stream);
				collTypeIcn.Icon = Convert.ToBase64String(stream.GetBuffer());
			}
			// Marks the picker as saved, so IsDataChanged reports false until the icon is edited
			// again.
			this.mIconPickerCtl.OnSaved();
		}

		void RootDataPanel.DisableDataControls()
		{
			this.mIconPickerCtl.Enabled = false;
			this.mIconPickerCtl.Icon = null;
		}

		void RootDataPanel.SetupDataControls(IENRootObject obj)
		{
			ENCCollectionTypeIcon collTypeIcn = (ENCCollectionTypeIcon)obj;
			this.mIconPickerCtl.Enabled = true;

			String base64IconString = collTypeIcn.Icon;

			if (base64IconString == null || base64IconString.Length == 0)
				this.mIconPickerCtl.Icon = null;
			else
			{
				this.mIconPickerCtl.Icon = new Icon(new MemoryStream(Convert.FromBase64String(base64IconString)));
			}
		}

		void RootDataPanel.ShowCurrentObject()
		{
			this.mRootObjectCtl.ShowCurrentObject();
		}

		bool RootDataPanel.IsDataChanged(IENRootObject obj)
		{
			ENCCollectionTypeIcon collTypeIcn = (ENCCollectionTypeIcon)obj;
			// Only the picker's Saved flag decides; the object's stored icon is not compared.
			return (!this.mIconPickerCtl.Saved);
		}

		void RootDataPanel.LayoutDataControls()
		{
			this.mIconPickerCtl.Left = this.mRootObjectCtl.DataPanelControlLeft;
			// Right-aligns the label to the picker with a 3-pixel gap.
			this.mIconLabel.Left = this.mIconPickerCtl.Left - this.mIconLabel.Width - 3;
		}

		string RootDataPanel.ObjectTypeName
		{
			get
			{
				return "Collection Type Icon";
			}
		}

		string RootDataPanel.ExportTitle
		{
			get
			{
				return "Export Collection Type Icons";
			}
		}

		string RootDataPanel.NewTypeName
		{
			get
			{
				return "collectionTypeIcon";
			}
		}

		private void mRootObjectCtl_Layout(object sender, LayoutEventArgs e)
		{
			mDataPanel.Top = mRootObjectCtl.DataPanelTop;
		}
	}
}
