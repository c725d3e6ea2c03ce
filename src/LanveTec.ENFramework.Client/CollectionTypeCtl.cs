/*
 * Edits the settings of one collection type in a WinForms panel. Initialize loads the object's
 * icon images from its connection into the list view, then copies the plural name, icon and six
 * flags into the controls. Through IManagedControl, ValidateData writes the text and checkbox
 * states back and calls SaveConfiguration. The icon is different: it is written to the object as
 * soon as the list selection changes. Initialize must run first, because the selection handler and
 * ValidateData both use mCollectionType.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using LanveTec.Controls;
namespace LanveTec.ENFramework.Client
{
	internal class CollectionTypeCtl : UserControl, IManagedControl
	{
		#region Designer generated code
		private System.ComponentModel.IContainer components;
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.mPluralNameLabel = new System.Windows.Forms.Label();
			this.mPluralNameTextBox = new System.Windows.Forms.TextBox();
			this.mIconNameLabel = new System.Windows.Forms.Label();
			this.mIconNameListBox = new System.Windows.Forms.ListView();
			this.mColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.mContainCollectionTypesCheckBox = new System.Windows.Forms.CheckBox();
			this.mContainSectionTypesCheckBox = new System.Windows.Forms.CheckBox();
			this.mContainCollectionTypeReferencesCheckBox = new System.Windows.Forms.CheckBox();
			this.mContainSectionTypeReferencesCheckBox = new System.Windows.Forms.CheckBox();
			this.mIsAuditableCheckBox = new System.Windows.Forms.CheckBox();
			this.isOwnerFullControlCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// mPluralNameLabel
			// 
			this.mPluralNameLabel.AutoSize = true;
			this.mPluralNameLabel.Location = new System.Drawing.Point(0, 3);
			this.mPluralNameLabel.Name = "mPluralNameLabel";
			this.mPluralNameLabel.Size = new System.Drawing.Size(67, 13);
			this.mPluralNameLabel.TabIndex = 0;
			this.mPluralNameLabel.Text = "Plural Name:";
			this.mPluralNameLabel.TextAlign = ContentAlignment.TopRight;
			// 
			// mPluralNameTextBox
			// 
			this.mPluralNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mPluralNameTextBox.Location = new System.Drawing.Point(73, 0);
			this.mPluralNameTextBox.Name = "mPluralNameTextBox";
			this.mPluralNameTextBox.Size = new System.Drawing.Size(335, 20);
			this.mPluralNameTextBox.TabIndex = 1;
			// 
			// mIconNameLabel
			// 
			this.mIconNameLabel.AutoSize = true;
			this.mIconNameLabel.Location = new System.Drawing.Point(4, 30);
			this.mIconNameLabel.Name = "mIconNameLabel";
			this.mIconNameLabel.Size = new System.Drawing.Size(62, 13);
			this.mIconNameLabel.TabIndex = 2;
			this.mIconNameLabel.Text = "Icon Name:";
			this.mIconNameLabel.TextAlign = ContentAlignment.TopRight;
			// 
			// mIconNameListBox
			// 
			this.mIconNameListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mIconNameListBox.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.mColumnHeader});
			this.mIconNameListBox.FullRowSelect = true;
			this.mIconNameListBox.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.mIconNameListBox.HideSelection = false;
			this.mIconNameListBox.Location = new System.Drawing.Point(73, 30);
			this.mIconNameListBox.MultiSelect = false;
			this.mIconNameListBox.Name = "mIconNameListBox";
			this.mIconNameListBox.Size = new System.Drawing.Size(334, 76);
			this.mIconNameListBox.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.mIconNameListBox.TabIndex = 3;
			this.mIconNameListBox.UseCompatibleStateImageBehavior = false;
			this.mIconNameListBox.View = System.Windows.Forms.View.Details;
			this.mIconNameListBox.SelectedIndexChanged += new System.EventHandler(this.mIconNameListBox_SelectedIndexChanged);
			this.mIconNameListBox.Layout += new System.Windows.Forms.LayoutEventHandler(this.mIconNameListBox_Layout);
			// 
			// mColumnHeader
			// 
			this.mColumnHeader.Text = "Icon";
			// 
			// mContainCollectionTypesCheckBox
			// 
			this.mContainCollectionTypesCheckBox.AutoSize = true;
			this.mContainCollectionTypesCheckBox.Location = new System.Drawing.Point(73, 112);
			this.mContainCollectionTypesCheckBox.Name = "mContainCollectionTypesCheckBox";
			this.mContainCollectionTypesCheckBox.Size = new System.Drawing.Size(165, 17);
			this.mContainCollectionTypesCheckBox.TabIndex = 4;
			this.mContainCollectionTypesCheckBox.Text = "Can Contain Collection Types";
			this.mContainCollectionTypesCheckBox.UseVisualStyleBackColor = true;
			// 
			// mContainSectionTypesCheckBox
			// 
			this.mContainSectionTypesCheckBox.AutoSize = true;
			this.mContainSectionTypesCheckBox.Location = new System.Drawing.Point(73, 135);
			this.mContainSectionTypesCheckBox.Name = "mContainSectionTypesCheckBox";
			this.mContainSectionTypesCheckBox.Size = new System.Drawing.Size(155, 17);
			this.mContainSectionTypesCheckBox.TabIndex = 5;
			this.mContainSectionTypesCheckBox.Text = "Can Contain Section Types";
			this.mContainSectionTypesCheckBox.UseVisualStyleBackColor = true;
			// 
			// mContainCollectionTypeReferencesCheckBox
			// 
			this.mContainCollectionTypeReferencesCheckBox.AutoSize = true;
			this.mContainCollectionTypeReferencesCheckBox.Location = new System.Drawing.Point(73, 158);
			this.mContainCollectionTypeReferencesCheckBox.Name = "mContainCollectionTypeReferencesCheckBox";
			this.mContainCollectionTypeReferencesCheckBox.Size = new System.Drawing.Size(218, 17);
			this.mContainCollectionTypeReferencesCheckBox.TabIndex = 6;
			this.mContainCollectionTypeReferencesCheckBox.Text = "Can Contain Collection Type References";
			this.mContainCollectionTypeReferencesCheckBox.UseVisualStyleBackColor = true;
			// 
			// mContainSectionTypeReferencesCheckBox
			// 
			this.mContainSectionTypeReferencesCheckBox.AutoSize = true;
			this.mContainSectionTypeReferencesCheckBox.Location = new System.Drawing.Point(73, 181);
			this.mContainSectionTypeReferencesCheckBox.Name = "mContainSectionTypeReferencesCheckBox";
			this.mContainSectionTypeReferencesCheckBox.Size = new System.Drawing.Size(208, 17);
			this.mContainSectionTypeReferencesCheckBox.TabIndex = 7;
			this.mContainSectionTypeReferencesCheckBox.Text = "Can Contain Section Type References";
			this.mContainSectionTypeReferencesCheckBox.UseVisualStyleBackColor = true;
			// 
			// mIsAuditableCheckBox
			// 
			this.mIsAuditableCheckBox.AutoSize = true;
			this.mIsAuditableCheckBox.Location = new System.Drawing.Point(73, 205);
			this.mIsAuditableCheckBox.Name = "mIsAuditableCheckBox";
			this.mIsAuditableCheckBox.Size = new System.Drawing.Size(81, 17);
			this.mIsAuditableCheckBox.TabIndex = 8;
			this.mIsAuditableCheckBox.Text = "Is Auditable";
			this.mIsAuditableCheckBox.UseVisualStyleBackColor = true;
			// 
			// isOwnerFullControlCheckBox
			// 
			this.isOwnerFullControlCheckBox.AutoSize = true;
			this.isOwnerFullControlCheckBox.Location = new System.Drawing.Point(73, 228);
			this.isOwnerFullControlCheckBox.Name = "isOwnerFullControlCheckBox";
			this.isOwnerFullControlCheckBox.Size = new System.Drawing.Size(134, 17);
			this.isOwnerFullControlCheckBox.TabIndex = 9;
			this.isOwnerFullControlCheckBox.Text = "Owner Has Full Control";
			this.isOwnerFullControlCheckBox.UseVisualStyleBackColor = true;
			// 
			// CollectionTypeCtl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.isOwnerFullControlCheckBox);
			this.Controls.Add(this.mIsAuditableCheckBox);
			this.Controls.Add(this.mContainSectionTypeReferencesCheckBox);
			this.Controls.Add(this.mContainCollectionTypeReferencesCheckBox);
			this.Controls.Add(this.mContainSectionTypesCheckBox);
			this.Controls.Add(this.mContainCollectionTypesCheckBox);
			this.Controls.Add(this.mIconNameListBox);
			this.Controls.Add(this.mIconNameLabel);
			this.Controls.Add(this.mPluralNameTextBox);
			this.Controls.Add(this.mPluralNameLabel);
			this.Name = "CollectionTypeCtl";
			this.Size = new System.Drawing.Size(408, 265);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		public CollectionTypeCtl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		CollectionImageList mCollectionImageList = new CollectionImageList();
		internal void Initialize(ENCCollectionType collectionType)
		{
			// Assigned before any list item is selected below, because selecting an item raises
			// SelectedIndexChanged, which calls SetIconName on this object.
			mCollectionType = collectionType;
			mCollectionImageList.ResetListImages(collectionType.Connection);
			mIconNameListBox.SmallImageList = mCollectionImageList.ImageList;
			foreach(string imageName in mCollectionImageList.ImageNames)
			{
				// The image name serves as both key and text, so ContainsKey and the string
				// indexer below can find an item by icon name.
				mIconNameListBox.Items.Add(imageName, imageName, mCollectionImageList.GetCollectionImageIndex(imageName));
			}
			// Sizes the single headerless column to fit the widest icon name.
			mIconNameListBox.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
			this.mPluralNameTextBox.Text = collectionType.PluralName;
			ListViewItem item;
			// If the stored icon name has no matching item, the item keyed "Folder" is selected
			// instead.
			if (this.mIconNameListBox.Items.ContainsKey(this.mCollectionType.IconName))
				item = mIconNameListBox.Items[this.mCollectionType.IconName];
			else
				item = mIconNameListBox.Items["Folder"];
			// This fires SelectedIndexChanged, so Initialize itself writes the shown icon name
			// back to the object.
			item.Selected = true;
			item.EnsureVisible();
			mContainCollectionTypesCheckBox.Checked = collectionType.CanContainCollectionTypes;
			mContainSectionTypesCheckBox.Checked = collectionType.CanContainSectionTypes;
			mContainCollectionTypeReferencesCheckBox.Checked = collectionType.CanContainCollectionTypeReferences;
			mContainSectionTypeReferencesCheckBox.Checked = collectionType.CanContainSectionTypeReferences;
			mIsAuditableCheckBox.Checked = collectionType.IsAuditableType;
			isOwnerFullControlCheckBox.Checked = collectionType.IsOwnerFullControl;
		}
		#region IManagedControl Members
		void IManagedControl.ValidateData()
		{
			mCollectionType.PluralName = mPluralNameTextBox.Text;
			mCollectionType.CanContainCollectionTypes = mContainCollectionTypesCheckBox.Checked;
			mCollectionType.CanContainSectionTypes = mContainSectionTypesCheckBox.Checked;
			mCollectionType.CanContainCollectionTypeReferences = mContainCollectionTypeReferencesCheckBox.Checked;
			mCollectionType.CanContainSectionTypeReferences = mContainSectionTypeReferencesCheckBox.Checked;
			mCollectionType.IsAuditableType = mIsAuditableCheckBox.Checked;
			mCollectionType.IsOwnerFullControl = isOwnerFullControlCheckBox.Checked;
			mCollectionType.SaveConfiguration();
		}
		/// <summary>
		/// Does nothing for this control.
		/// </summary>
		void IManagedControl.Properties() { }
		#endregion
		ENCCollectionType mCollectionType;
		void mIconNameListBox_Layout(object sender, LayoutEventArgs e)
		{
			// Runs only while the list is hidden and has exactly one selected item, and then
			// scrolls it to its first item.
			if (!this.mIconNameListBox.Visible && this.mIconNameListBox.SelectedItems.Count == 1)
				this.mIconNameListBox.EnsureVisible(0);
		}
		void mIconNameListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// With MultiSelect off, changing the selection also raises this event for the
			// deselection, when no item is selected, so that case is skipped.
			if (this.mIconNameListBox.SelectedItems.Count > 0)
				mCollectionType.SetIconName(this.mIconNameListBox.SelectedItems[0].Name);
		}
		private System.Windows.Forms.Label mPluralNameLabel;
		private System.Windows.Forms.TextBox mPluralNameTextBox;
		private System.Windows.Forms.Label mIconNameLabel;
		private System.Windows.Forms.ListView mIconNameListBox;
		private System.Windows.Forms.CheckBox mContainCollectionTypesCheckBox;
		private System.Windows.Forms.CheckBox mContainSectionTypesCheckBox;
		private System.Windows.Forms.CheckBox mContainCollectionTypeReferencesCheckBox;
		private System.Windows.Forms.CheckBox mContainSectionTypeReferencesCheckBox;
		private System.Windows.Forms.ColumnHeader mColumnHeader;
		private System.Windows.Forms.CheckBox mIsAuditableCheckBox;
		private System.Windows.Forms.CheckBox isOwnerFullControlCheckBox;
	}
}
