using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using LanveTec.ENController;


namespace LanveTec.ENFramework.Client
{
	internal class RootObjectCtl : System.Windows.Forms.UserControl
	{
		#region fields

		private ENCConnection mConnection;
		private IRootCollection mObjects;
		private IENRootObject mCurrentObject;
		private System.Windows.Forms.Panel mDataPanel;
		private RootDataPanel mRootPanel;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ToolStripContainer toolStripContainer1;
		private System.Windows.Forms.Panel mSpacerPanel;
		private System.Windows.Forms.Splitter mAddinSplitter;
		private System.Windows.Forms.GroupBox mAddinBox;
		private System.Windows.Forms.Button mDeleteButton;
		private System.Windows.Forms.Button mSaveButton;
		private System.Windows.Forms.Label mNameLabel;
		private System.Windows.Forms.TextBox mNameTextBox;
		private System.Windows.Forms.ListBox mListBox;

		private System.Windows.Forms.ToolStrip mImplementationsTools;
		private System.Windows.Forms.ToolStripButton mNewButton;
		private System.Windows.Forms.ToolStripButton mExportButton;
		private System.Windows.Forms.SaveFileDialog mSaveFileDialog;


		#endregion

		#region constructors and destructors

		/// <summary>
		/// Creates a new control that displays a list of addins and properties of 
		/// the selected one.
		/// </summary>
		public RootObjectCtl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Goes through the Addins collection and adds each addin to the add-in list box.
		/// Selects the first item in the add-in list.
		/// </summary>
		internal void Initialize(ENCConnection connection, IRootCollection objects)
		{
			mConnection = connection;
			mObjects = objects;

			foreach (IENRootObject i in objects)
				mListBox.Items.Add(i);
			
			if (mListBox.Items.Count > 0)
				mListBox.SelectedIndex = 0;
			else
				mDeleteButton.Enabled = false;
		}

		/// <summary>
		/// The panel that holds the UI controls for the object is added to the 
		/// layout here.  It should be added at design time, but it wasn't during 
		/// testing.
		/// </summary>
		internal System.Windows.Forms.Panel DataPanel
		{
			set
			{
				mDataPanel = value;
				mAddinBox.Controls.Add(mDataPanel);
				mNameLabel.Left = 8;
				mDataPanel.Left = 8;
				mDataPanel.Top = mNameTextBox.Top + 32;
				mDataPanel.Width = mNameTextBox.Right - mDataPanel.Left;
				mDataPanel.Height = mDeleteButton.Top - mDataPanel.Top;
				mDataPanel.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			}
		}

		/// <summary>
		/// The RootDataPanel is the object that does the typed inspection of 
		/// the currently selected item.
		/// </summary>
		internal RootDataPanel RootPanel
		{
			set
			{
				mRootPanel = value;
				if (mCurrentObject != null)
					mRootPanel.SetupDataControls(mCurrentObject);
				mRootPanel.LayoutDataControls();

				mNewButton.ToolTipText = "New " + mRootPanel.ObjectTypeName;
			}
		}

		/// <summary>
		/// Gets the currently selected object.
		/// </summary>
		public IENRootObject SelectedObject
		{
			get { return mCurrentObject; }
		}

		/// <summary>
		/// Save the current addin and set the appropriate enabled/saved states.
		/// </summary>
		public void Save()
		{
			if (mCurrentObject != null)
			{
				string theNewName = mNameTextBox.Text.Trim();
				bool NameChanged = ((IENNamedObject)mCurrentObject).Name != theNewName && theNewName.Length > 0;

				if (NameChanged && mObjects.ContainsName(theNewName))
					throw new FrameworkException(
						"the name \"" + theNewName + "\" is in use by another " + 
						mRootPanel.ObjectTypeName.ToLower());

				mRootPanel.Validate(mCurrentObject);

				if (NameChanged)
					mCurrentObject.UpdateName(theNewName);

				mCurrentObject.Save();

				if (NameChanged)
				{
					bool Selected = mListBox.SelectedItem == mCurrentObject;
					IENNamedObject NamedObject = (IENNamedObject)mCurrentObject;
					mListBox.Items.Remove(NamedObject);
					mListBox.Items.Add(NamedObject);

					if (Selected)
						mListBox.SelectedItem = NamedObject;
				}

				CheckSaveEnabled();
			}
		}

		/// <summary>
		/// Handles the change in selection of addins by making the selected addin 
		/// current and displaying its implementations.
		/// </summary>
		private void mAddinListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (mListBox.SelectedItem != mCurrentObject)
					Save();
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Saving", mConnection);
				mListBox.SelectedIndexChanged -= new System.EventHandler(this.mAddinListBox_SelectedIndexChanged);
				mListBox.SelectedItem = mCurrentObject;
				mListBox.SelectedIndexChanged += new System.EventHandler(this.mAddinListBox_SelectedIndexChanged);
				return;
			}
			mCurrentObject = (IENRootObject)mListBox.SelectedItem;
			ShowCurrentObject();
		}

		/// <summary>
		/// Updates the UI controls to show the properties of the currently selected 
		/// addin.
		/// </summary>
		public void ShowCurrentObject()
		{
			if (mCurrentObject == null)
			{
				mAddinBox.Text = "";
				mNameTextBox.Enabled = false;

				mNameTextBox.Text = "";
				mRootPanel.DisableDataControls();
			}
			else
			{
				mAddinBox.Text = ((IENObject)mCurrentObject).Description(DescriptionUsages.Concise).Replace("&", "&&");
				mNameTextBox.Enabled = true;

				mNameTextBox.Text = ((IENNamedObject)mCurrentObject).Name;
				if (mRootPanel != null)
					mRootPanel.SetupDataControls(mCurrentObject);
			}
		}

		/// <summary>
		/// Make sure the name label is positioned correctly whenever the addin box 
		/// is resized.
		/// </summary>
		private void mAddinBox_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			mNameLabel.Left = mNameTextBox.Left - mNameLabel.Width - 3;

			if (mRootPanel != null)
				mRootPanel.LayoutDataControls();
		}

		/// <summary>
		/// Create a new addin implementation of the type the user selected and switch to it.
		/// </summary>
		private void mNewButton_Click(object sender, EventArgs e)
		{
			mConnection.WriteLogStream("==>> ENFramework: RootObjectCtl.mNewButton_Click: New button clicked");
			try
			{
				CheckSaveChanges();

				IENRootObject Implementation = mObjects.Add();

				if (!mListBox.Items.Contains(Implementation))
					mListBox.Items.Add(Implementation);

				mListBox.SelectedItem = Implementation;
				mNameTextBox.Focus();
				mNameTextBox.SelectAll();
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Creating", mConnection);
			}
		}

		/// <summary>
		/// Check to see if the properties have been modified.  The Save button 
		/// is only enabled if the selected item has been modified and it either 
		/// has a valid name or is unnamed.
		/// </summary>
		private void CheckSaveEnabled()
		{
			mSaveButton.Enabled = mCurrentObject != null && mRootPanel != null &&
				(((IENNamedObject)mCurrentObject).Name != mNameTextBox.Text.Trim() && mNameTextBox.Text.Trim().Length > 0 ||
				mRootPanel.IsDataChanged(mCurrentObject) || !mCurrentObject.Saved);
		    mDeleteButton.Enabled = mCurrentObject != null;
		}

		/// <summary>
		/// Check the state of the Save button when any of the editing controls are 
		/// changed.
		/// </summary>
		internal void textBox_TextChanged(object sender, EventArgs e)
		{
			CheckSaveEnabled();
		}

		/// <summary>
		/// Save the changes if the user presses Enter or Return.
		/// </summary>
		internal void mNameTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\n' || e.KeyChar == '\r')
			{
				try
				{
					Save();
				}
				catch (Exception ex)
				{
					ErrorReport.Show(ex, "Error Saving", mConnection);
				}
			}
		}

		/// <summary>
		/// Save the addin when the Save button is clicked in case it had invalid 
		/// data in it before.
		/// </summary>
		private void mSaveButton_Click(object sender, EventArgs e)
		{
			try
			{
				Save();
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Saving", mConnection);
			}
		}

		/// <summary>
		/// Select the item before or after the argument if it's in the list of implementations.
		/// </summary>
		private void SelectAdjacentItem(object i)
		{
			int iIndex = mListBox.Items.IndexOf(i);

			if (mListBox.Items.Count == 1) // It's the only one
				return;
			else if (iIndex == mListBox.Items.Count - 1) // At the end of the list, get the previous
				mListBox.SelectedIndex = iIndex - 1;
			else // Get the next
				mListBox.SelectedIndex = iIndex + 1;
		}

		/// <summary>
		/// Delete the selected property implementation if the user confirms it.
		/// </summary>
		private void mDeleteButton_Click(object sender, EventArgs e)
		{
			mConnection.WriteLogStream("==>> Framework: RootObjectCtl.btnDelete_Click: Delete Button Clicked");
			if (MessageBox.Show("Are you sure you want to delete the " + ((IENObject)mCurrentObject).Description() + "?",
				"Confirm Delete " + mRootPanel.ObjectTypeName, MessageBoxButtons.YesNo) ==
				DialogResult.Yes)
			{
				try
				{
					mObjects.Remove(mCurrentObject);
					object TheSelection = mCurrentObject;
					mCurrentObject = null;
					SelectAdjacentItem(TheSelection);
					mListBox.Items.Remove(TheSelection);
				}
				catch (Exception ex)
				{
					ErrorReport.Show(ex, "Error Deleting", mConnection);
				}
			}
		}

		#endregion
		private void ExportItems(System.Collections.IEnumerable items, string fileName)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement batch = doc.CreateElement("batch");
			XmlElement command = doc.CreateElement("command");
			doc.AppendChild(batch);
			batch.AppendChild(command);
			XmlElement create;
			XmlElement type;
			XmlElement data;
			XmlElement exportData;

			foreach(IENObject item in items)
			{
				create = doc.CreateElement("create");
				type = doc.CreateElement("type");
				type.InnerText = mRootPanel.NewTypeName;
				data = doc.CreateElement("data");
				command.AppendChild(create);
				create.AppendChild(type);
				create.AppendChild(data);
				exportData = item.AppendData(create, "export");
				foreach(XmlAttribute xa in exportData.Attributes)
					data.Attributes.Append((XmlAttribute)xa.CloneNode(false));
				create.RemoveChild(exportData);
			}
			doc.Save(fileName);
		}

		private void mExportButton_Click(object sender, EventArgs e)
		{
			try
			{
				mSaveFileDialog.Title = mRootPanel.ExportTitle;
				mSaveFileDialog.FileName = "*.xml";
				mSaveFileDialog.Filter = "XML Files|*.xml|All Files|*.*";
				if (mSaveFileDialog.ShowDialog() == DialogResult.OK)
					ExportItems(mListBox.Items, mSaveFileDialog.FileName);
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Exporting", mConnection);
			}
		}

		/// <summary>
		/// Attempts to save changes when this control is being put away.
		/// Displays an error messages if save fails and puts focus back
		/// in this control not allowing it to loose it until the object 
		/// can be saved.
		/// </summary>
		private void RootObjectCtl_Validating(object sender, CancelEventArgs e)
		{
			try
			{
				CheckSaveChanges();
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Saving Changes", mConnection);
				e.Cancel = true;
			}
		}

		internal void CheckSaveChanges()
		{
			//Figure out if the in-memory object was modified
			if (mCurrentObject != null && mRootPanel != null &&
				(((IENNamedObject)mCurrentObject).Name != mNameTextBox.Text && mNameTextBox.Text.Length > 0 ||
				mRootPanel.IsDataChanged(mCurrentObject)))
			{
				Save();
			}
		}


		#region private implementation
		/// <summary>
		/// Save the current addin when this form is closed in case the user modified it 
		/// and hasn't saved it yet.
		/// </summary>
		private void RootObjectCtl_VisibleChanged(object sender, EventArgs e)
		{
			if (!this.Visible)
			{
				try
				{
					CheckSaveChanges();
				}
				catch (Exception ex)
				{
					ErrorReport.Show(ex, "Error Saving Changes", mConnection);
				}
			}
		}

		/// <summary>
		/// Process a keypress in the listbox.
		/// </summary>
		private void mListBox_KeyUp(object sender, KeyEventArgs e)
		{
			if ( mCurrentObject != null && e.KeyCode == Keys.Delete )
			{
				mDeleteButton_Click( sender, e );
			}
		}

		#endregion

		#region properties
		//gets the Y position that the data panel should be at
		internal int DataPanelTop
		{
			get { return this.mNameTextBox.Top + 32; }
		}

		//gets the left that this object's controls need to be in order to but below the addin name
		internal int DataPanelControlLeft
		{
			get { return this.mNameTextBox.Left - this.mDataPanel.Left; }
		}
		#endregion

		#region non-implementation members
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RootObjectCtl));
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.mSpacerPanel = new System.Windows.Forms.Panel();
			this.mAddinSplitter = new System.Windows.Forms.Splitter();
			this.mAddinBox = new System.Windows.Forms.GroupBox();
			this.mDeleteButton = new System.Windows.Forms.Button();
			this.mSaveButton = new System.Windows.Forms.Button();
			this.mNameLabel = new System.Windows.Forms.Label();
			this.mNameTextBox = new System.Windows.Forms.TextBox();
			this.mListBox = new System.Windows.Forms.ListBox();
			this.mImplementationsTools = new System.Windows.Forms.ToolStrip();
			this.mNewButton = new System.Windows.Forms.ToolStripButton();
			this.mExportButton = new System.Windows.Forms.ToolStripButton();
			this.mSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.mAddinBox.SuspendLayout();
			this.mImplementationsTools.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStripContainer1
			// 
			this.toolStripContainer1.BottomToolStripPanelVisible = false;
			// 
			// toolStripContainer1.ContentPanel
			// 
			this.toolStripContainer1.ContentPanel.Controls.Add(this.mSpacerPanel);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.mAddinSplitter);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.mAddinBox);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.mListBox);
			this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(563, 364);
			this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer1.LeftToolStripPanelVisible = false;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.RightToolStripPanelVisible = false;
			this.toolStripContainer1.Size = new System.Drawing.Size(563, 389);
			this.toolStripContainer1.TabIndex = 1;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// toolStripContainer1.TopToolStripPanel
			// 
			this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.mImplementationsTools);
			// 
			// mSpacerPanel
			// 
			this.mSpacerPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.mSpacerPanel.Location = new System.Drawing.Point(202, 0);
			this.mSpacerPanel.Name = "mSpacerPanel";
			this.mSpacerPanel.Size = new System.Drawing.Size(5, 364);
			this.mSpacerPanel.TabIndex = 18;
			// 
			// mAddinSplitter
			// 
			this.mAddinSplitter.Location = new System.Drawing.Point(199, 0);
			this.mAddinSplitter.Name = "mAddinSplitter";
			this.mAddinSplitter.Size = new System.Drawing.Size(3, 364);
			this.mAddinSplitter.TabIndex = 17;
			this.mAddinSplitter.TabStop = false;
			// 
			// mAddinBox
			// 
			this.mAddinBox.Controls.Add(this.mDeleteButton);
			this.mAddinBox.Controls.Add(this.mSaveButton);
			this.mAddinBox.Controls.Add(this.mNameLabel);
			this.mAddinBox.Controls.Add(this.mNameTextBox);
			this.mAddinBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mAddinBox.Location = new System.Drawing.Point(199, 0);
			this.mAddinBox.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
			this.mAddinBox.Name = "mAddinBox";
			this.mAddinBox.Size = new System.Drawing.Size(364, 364);
			this.mAddinBox.TabIndex = 19;
			this.mAddinBox.TabStop = false;
			this.mAddinBox.Text = "Add-in \"Foo\"";
			this.mAddinBox.Layout += new System.Windows.Forms.LayoutEventHandler(this.mAddinBox_Layout);
			// 
			// mDeleteButton
			// 
			this.mDeleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mDeleteButton.Location = new System.Drawing.Point(261, 296);
			this.mDeleteButton.Name = "mDeleteButton";
			this.mDeleteButton.Size = new System.Drawing.Size(90, 25);
			this.mDeleteButton.TabIndex = 11;
			this.mDeleteButton.Text = "Delete";
			this.mDeleteButton.UseVisualStyleBackColor = true;
			this.mDeleteButton.Click += new System.EventHandler(this.mDeleteButton_Click);
			// 
			// mSaveButton
			// 
			this.mSaveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mSaveButton.Enabled = false;
			this.mSaveButton.Location = new System.Drawing.Point(261, 328);
			this.mSaveButton.Name = "mSaveButton";
			this.mSaveButton.Size = new System.Drawing.Size(90, 25);
			this.mSaveButton.TabIndex = 10;
			this.mSaveButton.Text = "Save";
			this.mSaveButton.UseVisualStyleBackColor = true;
			this.mSaveButton.Click += new System.EventHandler(this.mSaveButton_Click);
			// 
			// mNameLabel
			// 
			this.mNameLabel.AutoSize = true;
			this.mNameLabel.Location = new System.Drawing.Point(89, 31);
			this.mNameLabel.Name = "mNameLabel";
			this.mNameLabel.Size = new System.Drawing.Size(38, 13);
			this.mNameLabel.TabIndex = 9;
			this.mNameLabel.Text = "Name:";
			this.mNameLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// mNameTextBox
			// 
			this.mNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mNameTextBox.Location = new System.Drawing.Point(133, 28);
			this.mNameTextBox.Name = "mNameTextBox";
			this.mNameTextBox.Size = new System.Drawing.Size(218, 20);
			this.mNameTextBox.TabIndex = 1;
			this.mNameTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.mNameTextBox_KeyPress);
			this.mNameTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// mListBox
			// 
			this.mListBox.Dock = System.Windows.Forms.DockStyle.Left;
			this.mListBox.FormattingEnabled = true;
			this.mListBox.HorizontalScrollbar = true;
			this.mListBox.Location = new System.Drawing.Point(0, 0);
			this.mListBox.Name = "mListBox";
			this.mListBox.Size = new System.Drawing.Size(199, 355);
			this.mListBox.Sorted = true;
			this.mListBox.TabIndex = 16;
			this.mListBox.SelectedIndexChanged += new System.EventHandler(this.mAddinListBox_SelectedIndexChanged);
			this.mListBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.mListBox_KeyUp);
			// 
			// mImplementationsTools
			// 
			this.mImplementationsTools.Dock = System.Windows.Forms.DockStyle.None;
			this.mImplementationsTools.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.mImplementationsTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mNewButton,
            this.mExportButton});
			this.mImplementationsTools.Location = new System.Drawing.Point(0, 0);
			this.mImplementationsTools.Name = "mImplementationsTools";
			this.mImplementationsTools.Size = new System.Drawing.Size(563, 25);
			this.mImplementationsTools.Stretch = true;
			this.mImplementationsTools.TabIndex = 0;
			// 
			// mNewButton
			// 
			this.mNewButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.mNewButton.Image = ((System.Drawing.Image)(resources.GetObject("mNewButton.Image")));
			this.mNewButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mNewButton.Name = "mNewButton";
			this.mNewButton.Size = new System.Drawing.Size(32, 22);
			this.mNewButton.Text = "New";
			this.mNewButton.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
			this.mNewButton.ToolTipText = "New Add-in Implementation";
			this.mNewButton.Click += new System.EventHandler(this.mNewButton_Click);
			// 
			// mExportButton
			// 
			this.mExportButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.mExportButton.Image = ((System.Drawing.Image)(resources.GetObject("mExportButton.Image")));
			this.mExportButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mExportButton.Name = "mExportButton";
			this.mExportButton.Size = new System.Drawing.Size(55, 22);
			this.mExportButton.Text = "Export...";
			this.mExportButton.Click += new System.EventHandler(this.mExportButton_Click);
			// 
			// RootObjectCtl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.toolStripContainer1);
			this.Name = "RootObjectCtl";
			this.Size = new System.Drawing.Size(563, 389);
			this.VisibleChanged += new System.EventHandler(this.RootObjectCtl_VisibleChanged);
			this.Validating += new System.ComponentModel.CancelEventHandler(this.RootObjectCtl_Validating);
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.PerformLayout();
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.mAddinBox.ResumeLayout(false);
			this.mAddinBox.PerformLayout();
			this.mImplementationsTools.ResumeLayout(false);
			this.mImplementationsTools.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#endregion
	}
}
