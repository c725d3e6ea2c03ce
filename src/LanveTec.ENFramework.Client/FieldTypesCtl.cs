/*
 * A Windows Forms control for editing field type root objects, hosted inside a RootObjectCtl that
 * fills the control and drives the object workflow. This control supplies only the data panel,
 * through RootDataPanel callbacks. SetupDataControls loads an object into the controls,
 * IsDataChanged compares them with it, Validate writes them back, and DisableDataControls blanks
 * them. Initialize must run before use, since it wires the RootObjectCtl and keeps the connection
 * whose Implementations fill the add-in list.
 */
using System;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	internal class FieldTypesCtl : UserControl, RootDataPanel
	{
		private ENCConnection mConnection;
		private IRootCollection mObjects;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private RootObjectCtl mRootObjectCtl;
		private Panel mDataPanel;
		private Label label3;
		private Label label1;
		private TextBox mLicenseKeyTextBox;
		private ComboBox mIENFieldComboBox;
		private CheckBox mActiveCheckBox;

		public FieldTypesCtl()
		{
			InitializeComponent();
		}

		internal void Initialize(ENCConnection connection, IRootCollection objects)
		{
			mConnection = connection;
			mObjects = objects;
			mRootObjectCtl.Initialize(connection, objects);
			mRootObjectCtl.DataPanel = mDataPanel;
			mRootObjectCtl.RootPanel = this;
			// The combo box and check box reuse RootObjectCtl's own change and key handlers, so
			// edits here reach it the same way edits to its own fields do.
			mIENFieldComboBox.TextChanged += new EventHandler(mRootObjectCtl.textBox_TextChanged);
			mIENFieldComboBox.KeyPress += new KeyPressEventHandler(mRootObjectCtl.mNameTextBox_KeyPress);
			mActiveCheckBox.CheckedChanged += new EventHandler(mRootObjectCtl.textBox_TextChanged);
			mActiveCheckBox.KeyPress += new KeyPressEventHandler(mRootObjectCtl.mNameTextBox_KeyPress);
		}

		internal void CheckSaveChanges()
		{
			mRootObjectCtl.CheckSaveChanges();
		}

		#region RootDataPanel Members

		void RootDataPanel.Validate(IENRootObject obj)
		{
			// The cast throws if the current object is not an ENCFieldType.
			ENCFieldType fieldType = (ENCFieldType)obj;
			fieldType.FieldTypeName = mIENFieldComboBox.Text;
			fieldType.Active = mActiveCheckBox.Checked;
		}

		void RootDataPanel.DisableDataControls()
		{
			mIENFieldComboBox.Enabled = false;
			mLicenseKeyTextBox.Enabled = false;
			mActiveCheckBox.Enabled = false;
			mIENFieldComboBox.Text = "";
			mLicenseKeyTextBox.Text = "";
			mActiveCheckBox.Checked = false;
		}

		void RootDataPanel.SetupDataControls(IENRootObject obj)
		{
			ENCFieldType fieldType = (ENCFieldType)obj;
			mIENFieldComboBox.Enabled = true;
			mLicenseKeyTextBox.Enabled = true;
			mActiveCheckBox.Enabled = true;
			// The list is rebuilt on every setup: an empty entry allows no add-in, followed by
			// each implementation from the connection. Because the combo is Sorted, the empty
			// entry lists first.
			mIENFieldComboBox.Items.Clear();
			mIENFieldComboBox.Items.Add(string.Empty);
			foreach (IENObject impl in this.mConnection.Implementations)
				mIENFieldComboBox.Items.Add(impl);
			mIENFieldComboBox.Text = fieldType.FieldTypeName;
			mLicenseKeyTextBox.Text = string.Empty;
			mActiveCheckBox.Checked = fieldType.Active;
		}

		void RootDataPanel.ShowCurrentObject()
		{
			mRootObjectCtl.ShowCurrentObject();
		}

		bool RootDataPanel.IsDataChanged(IENRootObject obj)
		{
			ENCFieldType fieldType = (ENCFieldType)obj;
			// Reports a change if either the add-in text or the Active flag differs; the license
			// key box is not compared.
			return fieldType.FieldTypeName != mIENFieldComboBox.Text || fieldType.Active != mActiveCheckBox.Checked;
		}

		void RootDataPanel.LayoutDataControls()
		{
			// Each input starts at DataPanelControlLeft and stretches to its parent's right edge.
			// For example, a left of 122 in a 440-wide panel gives a width of 318. Labels end 3
			// pixels before their input.
			mIENFieldComboBox.Left = mRootObjectCtl.DataPanelControlLeft;
			mLicenseKeyTextBox.Left = mRootObjectCtl.DataPanelControlLeft;
			mIENFieldComboBox.Width = mIENFieldComboBox.Parent.Width - mIENFieldComboBox.Left;
			mLicenseKeyTextBox.Width = mLicenseKeyTextBox.Parent.Width - mLicenseKeyTextBox.Left;
			mActiveCheckBox.Left = mRootObjectCtl.DataPanelControlLeft;
			label1.Left = mIENFieldComboBox.Left - label1.Width - 3;
			label3.Left = mLicenseKeyTextBox.Left - label3.Width - 3;
		}

		string RootDataPanel.ObjectTypeName
		{
			get { return "Field Type"; }
		}

		string RootDataPanel.ExportTitle
		{
			get { return "Export Field Types"; }
		}

		string RootDataPanel.NewTypeName
		{
			get { return "fieldType"; }
		}

		#endregion

		private void mRootObjectCtl_Layout(object sender, LayoutEventArgs e)
		{
			// Keeps the data panel at the top offset RootObjectCtl reports after each layout pass.
			mDataPanel.Top = mRootObjectCtl.DataPanelTop;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mDataPanel = new System.Windows.Forms.Panel();
			this.mIENFieldComboBox = new System.Windows.Forms.ComboBox();
			this.mActiveCheckBox = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.mLicenseKeyTextBox = new System.Windows.Forms.TextBox();
			this.mRootObjectCtl = new LanveTec.ENFramework.Client.RootObjectCtl();
			this.mDataPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mDataPanel
			// 
			this.mDataPanel.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mDataPanel.Controls.Add(this.mIENFieldComboBox);
			this.mDataPanel.Controls.Add(this.mActiveCheckBox);
			this.mDataPanel.Controls.Add(this.label3);
			this.mDataPanel.Controls.Add(this.label1);
			this.mDataPanel.Controls.Add(this.mLicenseKeyTextBox);
			this.mDataPanel.Location = new System.Drawing.Point(210, 85);
			this.mDataPanel.Name = "mDataPanel";
			this.mDataPanel.Size = new System.Drawing.Size(440, 197);
			this.mDataPanel.TabIndex = 2;
			// 
			// mIENFieldComboBox
			// 
			this.mIENFieldComboBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mIENFieldComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mIENFieldComboBox.FormattingEnabled = true;
			this.mIENFieldComboBox.Location = new System.Drawing.Point(122, 0);
			this.mIENFieldComboBox.Name = "mIENFieldComboBox";
			this.mIENFieldComboBox.Size = new System.Drawing.Size(318, 21);
			this.mIENFieldComboBox.Sorted = true;
			this.mIENFieldComboBox.TabIndex = 16;
			// 
			// mActiveCheckBox
			// 
			this.mActiveCheckBox.AutoSize = true;
			this.mActiveCheckBox.Location = new System.Drawing.Point(122, 95);
			this.mActiveCheckBox.Name = "mActiveCheckBox";
			this.mActiveCheckBox.Size = new System.Drawing.Size(56, 17);
			this.mActiveCheckBox.TabIndex = 15;
			this.mActiveCheckBox.Text = "Active";
			this.mActiveCheckBox.UseVisualStyleBackColor = true;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(2, 67);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(68, 13);
			this.label3.TabIndex = 14;
			this.label3.Text = "License Key:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.label3.Visible = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(2, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(83, 13);
			this.label1.TabIndex = 11;
			this.label1.Text = "IENField Add-in:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// mLicenseKeyTextBox
			// 
			this.mLicenseKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mLicenseKeyTextBox.Location = new System.Drawing.Point(122, 64);
			this.mLicenseKeyTextBox.Name = "mLicenseKeyTextBox";
			this.mLicenseKeyTextBox.Size = new System.Drawing.Size(318, 20);
			this.mLicenseKeyTextBox.TabIndex = 10;
			this.mLicenseKeyTextBox.Visible = false;
			// 
			// mRootObjectCtl
			// 
			this.mRootObjectCtl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mRootObjectCtl.Location = new System.Drawing.Point(0, 0);
			this.mRootObjectCtl.Name = "mRootObjectCtl";
			this.mRootObjectCtl.Size = new System.Drawing.Size(663, 446);
			this.mRootObjectCtl.TabIndex = 0;
			this.mRootObjectCtl.Layout += new System.Windows.Forms.LayoutEventHandler(this.mRootObjectCtl_Layout);
			// 
			// FieldTypesCtl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mDataPanel);
			this.Controls.Add(this.mRootObjectCtl);
			this.Name = "FieldTypesCtl";
			this.Size = new System.Drawing.Size(663, 446);
			this.mDataPanel.ResumeLayout(false);
			this.mDataPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
