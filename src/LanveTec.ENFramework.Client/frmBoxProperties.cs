/*
 * Edits one box's layout settings: its name, optional minimum, preferred and maximum width and
 * height, weight, sub-box orientation, and whether the name and max button are shown. Initialize
 * must run first. It stores the box and its BoxArea, picks the toolstrip buttons from the
 * container's orientation, and copies the box's values into the controls. Every edit then runs
 * CheckEnabled, which enables each dimension text box from its check box and enables Apply only
 * when IsDataChanged finds valid values that differ from the box. Apply writes the values back,
 * saves the box and has the BoxArea lay itself out again, while hiding or closing the form stores
 * its location in user settings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>Summary description for frmBoxProperties.</summary>
	internal class frmBoxProperties : Form
	{
		#region Fields

		private System.Windows.Forms.Button cmdApply;
		private System.Windows.Forms.Label mTitleLabel;
		private System.Windows.Forms.TextBox mTitleTextBox;
		private System.Windows.Forms.CheckBox mMinimumHeightCheckBox;
		private System.Windows.Forms.TextBox mMinimumHeightTextBox;
		private System.Windows.Forms.Label mMinimumHeightLabel;
		private System.Windows.Forms.Label mMinimumWidthLabel;
		private System.Windows.Forms.TextBox mMinimumWidthTextBox;
		private System.Windows.Forms.CheckBox mMinimumWidthCheckBox;
		private System.Windows.Forms.Label mPreferredHeightLabel;
		private System.Windows.Forms.TextBox mPreferredHeightTextBox;
		private System.Windows.Forms.CheckBox mPreferredHeightCheckBox;
		private System.Windows.Forms.Label mPreferredWidthLabel;
		private System.Windows.Forms.TextBox mPreferredWidthTextBox;
		private System.Windows.Forms.CheckBox mPreferredWidthCheckBox;
		private System.Windows.Forms.Label mMaximumHeightLabel;
		private System.Windows.Forms.TextBox mMaximumHeightTextBox;
		private System.Windows.Forms.CheckBox mMaximumHeightCheckBox;
		private System.Windows.Forms.Label mMaximumWidthLabel;
		private System.Windows.Forms.TextBox mMaximumWidthTextBox;
		private System.Windows.Forms.CheckBox mMaximumWidthCheckBox;
		private System.Windows.Forms.CheckBox mShowNameCheckBox;
		private System.Windows.Forms.CheckBox mShowMaxButtonCheckBox;
		private System.Windows.Forms.Label mWeightLabel;
		private System.Windows.Forms.TextBox mWeightTextBox;
		private System.Windows.Forms.ComboBox mOrientationComboBox;
		private System.Windows.Forms.Label mOrientationLabel;
		/// <summary>Required designer variable.</summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Box being edited, set by Initialize; it is null until then, and most handlers read
		/// mBox.Connection without checking.
		/// </summary>
		private ENCBox mBox;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton mInsertWithinButton;
		private System.Windows.Forms.ToolStripButton mInsertAboveButton;
		private System.Windows.Forms.ToolStripButton mInsertBelowButton;
		private System.Windows.Forms.ToolStripButton mInsertBoxLeftButton;
		private System.Windows.Forms.ToolStripButton mInsertBoxRightButton;
		private System.Windows.Forms.ToolStripButton mMoveBoxUpButton;
		private System.Windows.Forms.ToolStripButton mMoveBoxDownButton;
		private System.Windows.Forms.ToolStripButton mMoveBoxLeftButton;
		private System.Windows.Forms.ToolStripButton mMoveBoxRightButton;
		private System.Windows.Forms.ToolStripButton mDeleteBoxButton;
		private System.Windows.Forms.Button moreButton;
		/// <summary>
		/// Area hosting the edited box, used for re-layout and activation; it stays null until
		/// Initialize, which is why AskToSave and the Deactivate handler test it.
		/// </summary>
		private BoxArea boxArea;

		#endregion

		#region Constructors

		/// <summary>
		/// Only builds the controls; Initialize must be called before the form is used.
		/// </summary>
		internal frmBoxProperties()
		{
			InitializeComponent();
		}

		#endregion

		#region InitializeComponent
		/// <summary>Clean up any resources being used.</summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer layout: every editable control's change event is wired to
		/// measurementBox_Change, so any edit re-runs the Apply enablement check, and the toolstrip
		/// starts hidden.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBoxProperties));
			this.cmdApply = new System.Windows.Forms.Button();
			this.mTitleLabel = new System.Windows.Forms.Label();
			this.mTitleTextBox = new System.Windows.Forms.TextBox();
			this.mMinimumHeightCheckBox = new System.Windows.Forms.CheckBox();
			this.mMinimumHeightTextBox = new System.Windows.Forms.TextBox();
			this.mMinimumHeightLabel = new System.Windows.Forms.Label();
			this.mMinimumWidthLabel = new System.Windows.Forms.Label();
			this.mMinimumWidthTextBox = new System.Windows.Forms.TextBox();
			this.mMinimumWidthCheckBox = new System.Windows.Forms.CheckBox();
			this.mPreferredHeightLabel = new System.Windows.Forms.Label();
			this.mPreferredHeightTextBox = new System.Windows.Forms.TextBox();
			this.mPreferredHeightCheckBox = new System.Windows.Forms.CheckBox();
			this.mPreferredWidthLabel = new System.Windows.Forms.Label();
			this.mPreferredWidthTextBox = new System.Windows.Forms.TextBox();
			this.mPreferredWidthCheckBox = new System.Windows.Forms.CheckBox();
			this.mMaximumHeightLabel = new System.Windows.Forms.Label();
			this.mMaximumHeightTextBox = new System.Windows.Forms.TextBox();
			this.mMaximumHeightCheckBox = new System.Windows.Forms.CheckBox();
			this.mMaximumWidthLabel = new System.Windows.Forms.Label();
			this.mMaximumWidthTextBox = new System.Windows.Forms.TextBox();
			this.mMaximumWidthCheckBox = new System.Windows.Forms.CheckBox();
			this.mShowNameCheckBox = new System.Windows.Forms.CheckBox();
			this.mShowMaxButtonCheckBox = new System.Windows.Forms.CheckBox();
			this.mWeightLabel = new System.Windows.Forms.Label();
			this.mWeightTextBox = new System.Windows.Forms.TextBox();
			this.mOrientationComboBox = new System.Windows.Forms.ComboBox();
			this.mOrientationLabel = new System.Windows.Forms.Label();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.mInsertWithinButton = new System.Windows.Forms.ToolStripButton();
			this.mInsertAboveButton = new System.Windows.Forms.ToolStripButton();
			this.mInsertBelowButton = new System.Windows.Forms.ToolStripButton();
			this.mInsertBoxLeftButton = new System.Windows.Forms.ToolStripButton();
			this.mInsertBoxRightButton = new System.Windows.Forms.ToolStripButton();
			this.mMoveBoxUpButton = new System.Windows.Forms.ToolStripButton();
			this.mMoveBoxDownButton = new System.Windows.Forms.ToolStripButton();
			this.mMoveBoxLeftButton = new System.Windows.Forms.ToolStripButton();
			this.mMoveBoxRightButton = new System.Windows.Forms.ToolStripButton();
			this.mDeleteBoxButton = new System.Windows.Forms.ToolStripButton();
			this.moreButton = new System.Windows.Forms.Button();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// cmdApply
			// 
			this.cmdApply.Location = new System.Drawing.Point(155, 323);
			this.cmdApply.Name = "cmdApply";
			this.cmdApply.Size = new System.Drawing.Size(73, 25);
			this.cmdApply.TabIndex = 19;
			this.cmdApply.Text = "Apply";
			this.cmdApply.Click += new System.EventHandler(this.cmdApply_Click);
			// 
			// mTitleLabel
			// 
			this.mTitleLabel.Location = new System.Drawing.Point(5, 13);
			this.mTitleLabel.Name = "mTitleLabel";
			this.mTitleLabel.Size = new System.Drawing.Size(88, 16);
			this.mTitleLabel.TabIndex = 18;
			this.mTitleLabel.Text = "Name:";
			this.mTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// mTitleTextBox
			// 
			this.mTitleTextBox.Location = new System.Drawing.Point(99, 12);
			this.mTitleTextBox.Name = "mTitleTextBox";
			this.mTitleTextBox.Size = new System.Drawing.Size(129, 20);
			this.mTitleTextBox.TabIndex = 0;
			this.mTitleTextBox.Text = "Name";
			this.mTitleTextBox.Enter += new System.EventHandler(this.textBox_Enter);
            this.mTitleTextBox.TextChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mMinimumHeightCheckBox
			// 
			this.mMinimumHeightCheckBox.AutoSize = true;
			this.mMinimumHeightCheckBox.Location = new System.Drawing.Point(99, 93);
			this.mMinimumHeightCheckBox.Name = "mMinimumHeightCheckBox";
			this.mMinimumHeightCheckBox.Size = new System.Drawing.Size(15, 14);
			this.mMinimumHeightCheckBox.TabIndex = 1;
			this.mMinimumHeightCheckBox.TabStop = false;
			this.mMinimumHeightCheckBox.UseVisualStyleBackColor = true;
			this.mMinimumHeightCheckBox.CheckStateChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mMinimumHeightTextBox
			// 
			this.mMinimumHeightTextBox.Location = new System.Drawing.Point(120, 90);
			this.mMinimumHeightTextBox.Name = "mMinimumHeightTextBox";
			this.mMinimumHeightTextBox.Size = new System.Drawing.Size(107, 20);
			this.mMinimumHeightTextBox.TabIndex = 2;
			this.mMinimumHeightTextBox.Enter += new System.EventHandler(this.textBox_Enter);
            this.mMinimumHeightTextBox.TextChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mMinimumHeightLabel
			// 
			this.mMinimumHeightLabel.AutoSize = true;
			this.mMinimumHeightLabel.Location = new System.Drawing.Point(8, 92);
			this.mMinimumHeightLabel.Name = "mMinimumHeightLabel";
			this.mMinimumHeightLabel.Size = new System.Drawing.Size(85, 13);
			this.mMinimumHeightLabel.TabIndex = 20;
			this.mMinimumHeightLabel.Text = "Minimum Height:";
			// 
			// mMinimumWidthLabel
			// 
			this.mMinimumWidthLabel.AutoSize = true;
			this.mMinimumWidthLabel.Location = new System.Drawing.Point(11, 117);
			this.mMinimumWidthLabel.Name = "mMinimumWidthLabel";
			this.mMinimumWidthLabel.Size = new System.Drawing.Size(82, 13);
			this.mMinimumWidthLabel.TabIndex = 21;
			this.mMinimumWidthLabel.Text = "Minimum Width:";
			// 
			// mMinimumWidthTextBox
			// 
			this.mMinimumWidthTextBox.Location = new System.Drawing.Point(120, 116);
			this.mMinimumWidthTextBox.Name = "mMinimumWidthTextBox";
			this.mMinimumWidthTextBox.Size = new System.Drawing.Size(107, 20);
			this.mMinimumWidthTextBox.TabIndex = 4;
			this.mMinimumWidthTextBox.Enter += new System.EventHandler(this.textBox_Enter);
            this.mMinimumWidthTextBox.TextChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mMinimumWidthCheckBox
			// 
			this.mMinimumWidthCheckBox.AutoSize = true;
			this.mMinimumWidthCheckBox.Location = new System.Drawing.Point(99, 119);
			this.mMinimumWidthCheckBox.Name = "mMinimumWidthCheckBox";
			this.mMinimumWidthCheckBox.Size = new System.Drawing.Size(15, 14);
			this.mMinimumWidthCheckBox.TabIndex = 3;
			this.mMinimumWidthCheckBox.TabStop = false;
			this.mMinimumWidthCheckBox.UseVisualStyleBackColor = true;
			this.mMinimumWidthCheckBox.CheckStateChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mPreferredHeightLabel
			// 
			this.mPreferredHeightLabel.AutoSize = true;
			this.mPreferredHeightLabel.Location = new System.Drawing.Point(6, 144);
			this.mPreferredHeightLabel.Name = "mPreferredHeightLabel";
			this.mPreferredHeightLabel.Size = new System.Drawing.Size(87, 13);
			this.mPreferredHeightLabel.TabIndex = 22;
			this.mPreferredHeightLabel.Text = "Preferred Height:";
			// 
			// mPreferredHeightTextBox
			// 
			this.mPreferredHeightTextBox.Location = new System.Drawing.Point(120, 142);
			this.mPreferredHeightTextBox.Name = "mPreferredHeightTextBox";
			this.mPreferredHeightTextBox.Size = new System.Drawing.Size(107, 20);
			this.mPreferredHeightTextBox.TabIndex = 6;
			this.mPreferredHeightTextBox.Enter += new System.EventHandler(this.textBox_Enter);
            this.mPreferredHeightTextBox.TextChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mPreferredHeightCheckBox
			// 
			this.mPreferredHeightCheckBox.AutoSize = true;
			this.mPreferredHeightCheckBox.Location = new System.Drawing.Point(99, 145);
			this.mPreferredHeightCheckBox.Name = "mPreferredHeightCheckBox";
			this.mPreferredHeightCheckBox.Size = new System.Drawing.Size(15, 14);
			this.mPreferredHeightCheckBox.TabIndex = 5;
			this.mPreferredHeightCheckBox.TabStop = false;
			this.mPreferredHeightCheckBox.UseVisualStyleBackColor = true;
			this.mPreferredHeightCheckBox.CheckStateChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mPreferredWidthLabel
			// 
			this.mPreferredWidthLabel.AutoSize = true;
			this.mPreferredWidthLabel.Location = new System.Drawing.Point(9, 170);
			this.mPreferredWidthLabel.Name = "mPreferredWidthLabel";
			this.mPreferredWidthLabel.Size = new System.Drawing.Size(84, 13);
			this.mPreferredWidthLabel.TabIndex = 23;
			this.mPreferredWidthLabel.Text = "Preferred Width:";
			// 
			// mPreferredWidthTextBox
			// 
			this.mPreferredWidthTextBox.Location = new System.Drawing.Point(120, 168);
			this.mPreferredWidthTextBox.Name = "mPreferredWidthTextBox";
			this.mPreferredWidthTextBox.Size = new System.Drawing.Size(107, 20);
			this.mPreferredWidthTextBox.TabIndex = 8;
			this.mPreferredWidthTextBox.Enter += new System.EventHandler(this.textBox_Enter);
            this.mPreferredWidthTextBox.TextChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mPreferredWidthCheckBox
			// 
			this.mPreferredWidthCheckBox.AutoSize = true;
			this.mPreferredWidthCheckBox.Location = new System.Drawing.Point(99, 171);
			this.mPreferredWidthCheckBox.Name = "mPreferredWidthCheckBox";
			this.mPreferredWidthCheckBox.Size = new System.Drawing.Size(15, 14);
			this.mPreferredWidthCheckBox.TabIndex = 7;
			this.mPreferredWidthCheckBox.TabStop = false;
			this.mPreferredWidthCheckBox.UseVisualStyleBackColor = true;
			this.mPreferredWidthCheckBox.CheckStateChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mMaximumHeightLabel
			// 
			this.mMaximumHeightLabel.AutoSize = true;
			this.mMaximumHeightLabel.Location = new System.Drawing.Point(5, 196);
			this.mMaximumHeightLabel.Name = "mMaximumHeightLabel";
			this.mMaximumHeightLabel.Size = new System.Drawing.Size(88, 13);
			this.mMaximumHeightLabel.TabIndex = 24;
			this.mMaximumHeightLabel.Text = "Maximum Height:";
			// 
			// mMaximumHeightTextBox
			// 
			this.mMaximumHeightTextBox.Location = new System.Drawing.Point(120, 194);
			this.mMaximumHeightTextBox.Name = "mMaximumHeightTextBox";
			this.mMaximumHeightTextBox.Size = new System.Drawing.Size(107, 20);
			this.mMaximumHeightTextBox.TabIndex = 10;
			this.mMaximumHeightTextBox.Enter += new System.EventHandler(this.textBox_Enter);
            this.mMaximumHeightTextBox.TextChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mMaximumHeightCheckBox
			// 
			this.mMaximumHeightCheckBox.AutoSize = true;
			this.mMaximumHeightCheckBox.Location = new System.Drawing.Point(99, 197);
			this.mMaximumHeightCheckBox.Name = "mMaximumHeightCheckBox";
			this.mMaximumHeightCheckBox.Size = new System.Drawing.Size(15, 14);
			this.mMaximumHeightCheckBox.TabIndex = 9;
			this.mMaximumHeightCheckBox.TabStop = false;
			this.mMaximumHeightCheckBox.UseVisualStyleBackColor = true;
			this.mMaximumHeightCheckBox.CheckStateChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mMaximumWidthLabel
			// 
			this.mMaximumWidthLabel.AutoSize = true;
			this.mMaximumWidthLabel.Location = new System.Drawing.Point(8, 223);
			this.mMaximumWidthLabel.Name = "mMaximumWidthLabel";
			this.mMaximumWidthLabel.Size = new System.Drawing.Size(85, 13);
			this.mMaximumWidthLabel.TabIndex = 25;
			this.mMaximumWidthLabel.Text = "Maximum Width:";
			// 
			// mMaximumWidthTextBox
			// 
			this.mMaximumWidthTextBox.Location = new System.Drawing.Point(120, 220);
			this.mMaximumWidthTextBox.Name = "mMaximumWidthTextBox";
			this.mMaximumWidthTextBox.Size = new System.Drawing.Size(107, 20);
			this.mMaximumWidthTextBox.TabIndex = 12;
			this.mMaximumWidthTextBox.Enter += new System.EventHandler(this.textBox_Enter);
            this.mMaximumWidthTextBox.TextChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mMaximumWidthCheckBox
			// 
			this.mMaximumWidthCheckBox.AutoSize = true;
			this.mMaximumWidthCheckBox.Location = new System.Drawing.Point(99, 223);
			this.mMaximumWidthCheckBox.Name = "mMaximumWidthCheckBox";
			this.mMaximumWidthCheckBox.Size = new System.Drawing.Size(15, 14);
			this.mMaximumWidthCheckBox.TabIndex = 11;
			this.mMaximumWidthCheckBox.TabStop = false;
			this.mMaximumWidthCheckBox.UseVisualStyleBackColor = true;
			this.mMaximumWidthCheckBox.CheckStateChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mShowNameCheckBox
			// 
			this.mShowNameCheckBox.AutoSize = true;
			this.mShowNameCheckBox.Location = new System.Drawing.Point(99, 38);
			this.mShowNameCheckBox.Name = "mShowNameCheckBox";
			this.mShowNameCheckBox.Size = new System.Drawing.Size(84, 17);
			this.mShowNameCheckBox.TabIndex = 15;
			this.mShowNameCheckBox.Text = "Show Name";
			this.mShowNameCheckBox.UseVisualStyleBackColor = true;
            this.mShowNameCheckBox.CheckedChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mShowMaxButtonCheckBox
			// 
			this.mShowMaxButtonCheckBox.AutoSize = true;
			this.mShowMaxButtonCheckBox.Location = new System.Drawing.Point(99, 61);
			this.mShowMaxButtonCheckBox.Name = "mShowMaxButtonCheckBox";
			this.mShowMaxButtonCheckBox.Size = new System.Drawing.Size(110, 17);
			this.mShowMaxButtonCheckBox.TabIndex = 16;
			this.mShowMaxButtonCheckBox.Text = "Show Max Button";
			this.mShowMaxButtonCheckBox.UseVisualStyleBackColor = true;
            this.mShowMaxButtonCheckBox.CheckedChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mWeightLabel
			// 
			this.mWeightLabel.AutoSize = true;
			this.mWeightLabel.Location = new System.Drawing.Point(49, 249);
			this.mWeightLabel.Name = "mWeightLabel";
			this.mWeightLabel.Size = new System.Drawing.Size(44, 13);
			this.mWeightLabel.TabIndex = 26;
			this.mWeightLabel.Text = "Weight:";
			// 
			// mWeightTextBox
			// 
			this.mWeightTextBox.Location = new System.Drawing.Point(99, 246);
			this.mWeightTextBox.Name = "mWeightTextBox";
			this.mWeightTextBox.Size = new System.Drawing.Size(128, 20);
			this.mWeightTextBox.TabIndex = 13;
			this.mWeightTextBox.Enter += new System.EventHandler(this.textBox_Enter);
            this.mWeightTextBox.TextChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mOrientationComboBox
			// 
			this.mOrientationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mOrientationComboBox.FormattingEnabled = true;
			this.mOrientationComboBox.Items.AddRange(new object[] {
            "Horizontal",
            "Vertical"});
			this.mOrientationComboBox.Location = new System.Drawing.Point(99, 272);
			this.mOrientationComboBox.Name = "mOrientationComboBox";
			this.mOrientationComboBox.Size = new System.Drawing.Size(128, 21);
			this.mOrientationComboBox.TabIndex = 14;
            this.mOrientationComboBox.SelectedIndexChanged += new System.EventHandler(this.measurementBox_Change);
			// 
			// mOrientationLabel
			// 
			this.mOrientationLabel.AutoSize = true;
			this.mOrientationLabel.Location = new System.Drawing.Point(8, 275);
			this.mOrientationLabel.Name = "mOrientationLabel";
			this.mOrientationLabel.Size = new System.Drawing.Size(85, 13);
			this.mOrientationLabel.TabIndex = 27;
			this.mOrientationLabel.Text = "Sub Box Layout:";
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mInsertWithinButton,
            this.mInsertAboveButton,
            this.mInsertBelowButton,
            this.mInsertBoxLeftButton,
            this.mInsertBoxRightButton,
            this.mMoveBoxUpButton,
            this.mMoveBoxDownButton,
            this.mMoveBoxLeftButton,
            this.mMoveBoxRightButton,
            this.mDeleteBoxButton});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(240, 25);
			this.toolStrip1.TabIndex = 28;
			this.toolStrip1.Text = "toolStrip1";
			this.toolStrip1.Visible = false;
			// 
			// mInsertWithinButton
			// 
			this.mInsertWithinButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mInsertWithinButton.Image = ((System.Drawing.Image)(resources.GetObject("mInsertWithinButton.Image")));
			this.mInsertWithinButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mInsertWithinButton.Name = "mInsertWithinButton";
			this.mInsertWithinButton.Size = new System.Drawing.Size(23, 22);
			this.mInsertWithinButton.Text = "Insert Box Within";
			// 
			// mInsertAboveButton
			// 
			this.mInsertAboveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mInsertAboveButton.Image = ((System.Drawing.Image)(resources.GetObject("mInsertAboveButton.Image")));
			this.mInsertAboveButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mInsertAboveButton.Name = "mInsertAboveButton";
			this.mInsertAboveButton.Size = new System.Drawing.Size(23, 22);
			this.mInsertAboveButton.Text = "Insert Box Above";
			// 
			// mInsertBelowButton
			// 
			this.mInsertBelowButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mInsertBelowButton.Image = ((System.Drawing.Image)(resources.GetObject("mInsertBelowButton.Image")));
			this.mInsertBelowButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mInsertBelowButton.Name = "mInsertBelowButton";
			this.mInsertBelowButton.Size = new System.Drawing.Size(23, 22);
			this.mInsertBelowButton.Text = "Insert Box Below";
			// 
			// mInsertBoxLeftButton
			// 
			this.mInsertBoxLeftButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mInsertBoxLeftButton.Image = ((System.Drawing.Image)(resources.GetObject("mInsertBoxLeftButton.Image")));
			this.mInsertBoxLeftButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mInsertBoxLeftButton.Name = "mInsertBoxLeftButton";
			this.mInsertBoxLeftButton.Size = new System.Drawing.Size(23, 22);
			this.mInsertBoxLeftButton.Text = "Insert Box Left";
			// 
			// mInsertBoxRightButton
			// 
			this.mInsertBoxRightButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mInsertBoxRightButton.Image = ((System.Drawing.Image)(resources.GetObject("mInsertBoxRightButton.Image")));
			this.mInsertBoxRightButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mInsertBoxRightButton.Name = "mInsertBoxRightButton";
			this.mInsertBoxRightButton.Size = new System.Drawing.Size(23, 22);
			this.mInsertBoxRightButton.Text = "Insert Box Right";
			// 
			// mMoveBoxUpButton
			// 
			this.mMoveBoxUpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mMoveBoxUpButton.Image = ((System.Drawing.Image)(resources.GetObject("mMoveBoxUpButton.Image")));
			this.mMoveBoxUpButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mMoveBoxUpButton.Name = "mMoveBoxUpButton";
			this.mMoveBoxUpButton.Size = new System.Drawing.Size(23, 22);
			this.mMoveBoxUpButton.Text = "Move Box Up";
			// 
			// mMoveBoxDownButton
			// 
			this.mMoveBoxDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mMoveBoxDownButton.Image = ((System.Drawing.Image)(resources.GetObject("mMoveBoxDownButton.Image")));
			this.mMoveBoxDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mMoveBoxDownButton.Name = "mMoveBoxDownButton";
			this.mMoveBoxDownButton.Size = new System.Drawing.Size(23, 22);
			this.mMoveBoxDownButton.Text = "Move Box Down";
			// 
			// mMoveBoxLeftButton
			// 
			this.mMoveBoxLeftButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mMoveBoxLeftButton.Image = ((System.Drawing.Image)(resources.GetObject("mMoveBoxLeftButton.Image")));
			this.mMoveBoxLeftButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mMoveBoxLeftButton.Name = "mMoveBoxLeftButton";
			this.mMoveBoxLeftButton.Size = new System.Drawing.Size(23, 22);
			this.mMoveBoxLeftButton.Text = "Move Box Left";
			// 
			// mMoveBoxRightButton
			// 
			this.mMoveBoxRightButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mMoveBoxRightButton.Image = ((System.Drawing.Image)(resources.GetObject("mMoveBoxRightButton.Image")));
			this.mMoveBoxRightButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mMoveBoxRightButton.Name = "mMoveBoxRightButton";
			this.mMoveBoxRightButton.Size = new System.Drawing.Size(23, 22);
			this.mMoveBoxRightButton.Text = "Move Box Right";
			// 
			// mDeleteBoxButton
			// 
			this.mDeleteBoxButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mDeleteBoxButton.Image = ((System.Drawing.Image)(resources.GetObject("mDeleteBoxButton.Image")));
			this.mDeleteBoxButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.mDeleteBoxButton.Name = "mDeleteBoxButton";
			this.mDeleteBoxButton.Size = new System.Drawing.Size(23, 22);
			this.mDeleteBoxButton.Text = "Delete Box";
			// 
			// moreButton
			// 
			this.moreButton.Location = new System.Drawing.Point(12, 323);
			this.moreButton.Name = "moreButton";
			this.moreButton.Size = new System.Drawing.Size(73, 25);
			this.moreButton.TabIndex = 19;
			this.moreButton.Text = "More";
			this.moreButton.UseVisualStyleBackColor = true;
			this.moreButton.Click += new System.EventHandler(this.moreButton_Click);
			// 
			// frmBoxProperties
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(240, 360);
			this.ControlBox = false;
			this.Controls.Add(this.moreButton);
			this.Controls.Add(this.mOrientationLabel);
			this.Controls.Add(this.mOrientationComboBox);
			this.Controls.Add(this.mWeightTextBox);
			this.Controls.Add(this.mWeightLabel);
			this.Controls.Add(this.mShowMaxButtonCheckBox);
			this.Controls.Add(this.mShowNameCheckBox);
			this.Controls.Add(this.mMaximumWidthLabel);
			this.Controls.Add(this.mMaximumWidthTextBox);
			this.Controls.Add(this.mMaximumWidthCheckBox);
			this.Controls.Add(this.mMaximumHeightLabel);
			this.Controls.Add(this.mMaximumHeightTextBox);
			this.Controls.Add(this.mMaximumHeightCheckBox);
			this.Controls.Add(this.mPreferredWidthLabel);
			this.Controls.Add(this.mPreferredWidthTextBox);
			this.Controls.Add(this.mPreferredWidthCheckBox);
			this.Controls.Add(this.mPreferredHeightLabel);
			this.Controls.Add(this.mPreferredHeightTextBox);
			this.Controls.Add(this.mPreferredHeightCheckBox);
			this.Controls.Add(this.mMinimumWidthLabel);
			this.Controls.Add(this.mMinimumWidthTextBox);
			this.Controls.Add(this.mMinimumWidthCheckBox);
			this.Controls.Add(this.mMinimumHeightLabel);
			this.Controls.Add(this.mMinimumHeightTextBox);
			this.Controls.Add(this.mMinimumHeightCheckBox);
			this.Controls.Add(this.mTitleTextBox);
			this.Controls.Add(this.mTitleLabel);
			this.Controls.Add(this.cmdApply);
			this.Controls.Add(this.toolStrip1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "frmBoxProperties";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Box Properties";
			this.TopMost = true;
			this.Deactivate += new System.EventHandler(this.frmBoxProperties_Deactivate);
			this.VisibleChanged += new System.EventHandler(this.frmBoxProperties_VisibleChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmBoxProperties_FormClosing);
			this.Load += new System.EventHandler(this.frmBoxProperties_Load);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		internal BoxArea BoxArea
		{
			get
			{
				return boxArea;
			}
		}

		/// <summary>
		/// Throws FrameworkException when a sibling in the same container already has the typed
		/// name; cmdApply_Click reports it, and AskToSave lets it propagate.
		/// </summary>
		internal void Apply()
		{
			bool bOldWaitCursor = Application.UseWaitCursor;
			Application.UseWaitCursor = true;

			try
			{
				//check against sibling box names
				if (mBox.Container != null)
				{
					foreach (LanveTec.ENFramework.Client.ENCBox Box in mBox.Container.Children)
					{
						// String == is ordinal and case-sensitive, so a sibling named "Main" does
						// not block the name "main".
						if (Box != mBox && Box.Name == mTitleTextBox.Text)
						{
							throw new FrameworkException(string.Format("the name \"{0}\" is in use", mTitleTextBox.Text));
						}
					}
				}
				// Measured before the box is overwritten, because afterwards the box and the
				// controls match and no difference would remain.
				bool bAreVisibilityChanged = mBox.IsNameVisible != mShowNameCheckBox.Checked || mBox.IsMaxButtonVisible != mShowMaxButtonCheckBox.Checked || mBox.Name != mTitleTextBox.Text;
				// When any field is invalid or nothing differs, Apply returns without writing or
				// saving anything.
				if (this.IsDataChanged())
				{
					mBox.MinWidth = MinimumWidth;
					mBox.MinHeight = MinimumHeight;
					mBox.PreferredWidth = PreferredWidth;
					mBox.PreferredHeight = PreferredHeight;
					mBox.MaxWidth = MaximumWidth;
					mBox.MaxHeight = MaximumHeight;
					mBox.Weight = Weight;
					mBox.Orientation = Orientation;
					mBox.Name = mTitleTextBox.Text;
					mBox.IsNameVisible = mShowNameCheckBox.Checked;
					mBox.IsMaxButtonVisible = mShowMaxButtonCheckBox.Checked;
					mBox.Save();

                    // Only name or visibility changes need the controls re-validated; the bounds
                    // are recomputed on every applied change.
                    if (bAreVisibilityChanged)
					{
						//the visibilities need to re-computed
						boxArea.ValidateControls();
					}
					boxArea.SetRootControlBounds();

					// The box now matches the controls, so this disables Apply until the next
					// edit.
					CheckEnabled();
					this.Text = mBox.Name + " Box";
				}
			}
			finally
			{
				Application.UseWaitCursor = bOldWaitCursor;
			}
		}

		/// <summary>
		/// Both conditions must hold: every value valid (non-empty name, no -1 sentinel, no
		/// negative number) and at least one value different from the box. For example, a checked
		/// minimum width holding "abc" gives -1, so this returns false even if the name changed.
		/// </summary>
		private bool IsDataChanged()
		{
			return mTitleTextBox.Text.Length > 0
				&& MinimumWidth >= 0
				&& MinimumHeight >= 0
				&& PreferredWidth >= 0
				&& PreferredHeight >= 0
				&& MaximumWidth >= 0
				&& MaximumHeight >= 0
				&& Weight >= 0
				&& (MinimumWidth != mBox.MinWidth
				|| MinimumHeight != mBox.MinHeight
				|| PreferredWidth != mBox.PreferredWidth
				|| PreferredHeight != mBox.PreferredHeight
				|| MaximumWidth != mBox.MaxWidth
				|| MaximumHeight != mBox.MaxHeight
				|| Weight != mBox.Weight
				|| Orientation != mBox.Orientation
				|| mTitleTextBox.Text != mBox.Name
				|| mShowMaxButtonCheckBox.Checked != mBox.IsMaxButtonVisible
				|| mShowNameCheckBox.Checked != mBox.IsNameVisible
				);
		}

		/// <summary>
		/// Unchecked gives 0, the value SetupDimension treats as unset; text that does not parse as
		/// an int gives -1, which IsDataChanged rejects. The five dimension properties below follow
		/// the same rule.
		/// </summary>
		private int MinimumWidth
		{
			get
            {
                if (!mMinimumWidthCheckBox.Checked)
                {
                    return 0;
                }
                int iValue;
                if (int.TryParse(mMinimumWidthTextBox.Text, out iValue))
                {
                    return iValue;
                }
                return -1;
            }
		}

		private int MinimumHeight
		{
			get
            {
                if (!mMinimumHeightCheckBox.Checked)
                {
                    return 0;
                }
                int iValue;
                if (int.TryParse(mMinimumHeightTextBox.Text, out iValue))
                {
                    return iValue;
                }
                return -1;
            }
		}

		private int PreferredWidth
		{
			get
            {
                if (!mPreferredWidthCheckBox.Checked)
                {
                    return 0;
                }
                int iValue;
                if (int.TryParse(mPreferredWidthTextBox.Text, out iValue))
                {
                    return iValue;
                }
                return -1;
            }
		}

		private int PreferredHeight
		{
			get
            {
                if (!mPreferredHeightCheckBox.Checked)
                {
                    return 0;
                }
                int iValue;
                if (int.TryParse(mPreferredHeightTextBox.Text, out iValue))
                {
                    return iValue;
                }
                return -1;
            }
		}

		private int MaximumWidth
		{
			get
            {
                if (!mMaximumWidthCheckBox.Checked)
                {
                    return 0;
                }
                int iValue;
                if (int.TryParse(mMaximumWidthTextBox.Text, out iValue))
                {
                    return iValue;
                }
                return -1;
            }
		}

		private int MaximumHeight
		{
			get
            {
                if (!mMaximumHeightCheckBox.Checked)
                {
                    return 0;
                }
                int iValue;
                if (int.TryParse(mMaximumHeightTextBox.Text, out iValue))
                {
                    return iValue;
                }
                return -1;
            }
		}

		/// <summary>
		/// No check box here; the text is parsed with the current culture, the same culture
		/// Initialize formats it with ("0.00"), so a loaded value parses back.
		/// </summary>
		private float Weight
		{
			get
			{
				float fValue;
				if (float.TryParse(mWeightTextBox.Text, out fValue))
				{
					return fValue;
				}
				return -1;
			}
		}

		/// <summary>
		/// Index 0 (the "Horizontal" item) gives Horizontal; any other index, including -1 with
		/// nothing selected, gives Vertical.
		/// </summary>
		private BoxOrientation Orientation
		{
			get
			{
				if (mOrientationComboBox.SelectedIndex == 0)
				{
					return BoxOrientation.Horizontal;
				}
				return BoxOrientation.Vertical;
			}
		}

		/// <summary>
		/// Runs after every control change and at the end of Initialize and Apply.
		/// </summary>
		private void CheckEnabled()
		{
			mMinimumWidthTextBox.Enabled = mMinimumWidthCheckBox.Checked;
			mMinimumHeightTextBox.Enabled = mMinimumHeightCheckBox.Checked;
			mPreferredWidthTextBox.Enabled = mPreferredWidthCheckBox.Checked;
			mPreferredHeightTextBox.Enabled = mPreferredHeightCheckBox.Checked;
			mMaximumWidthTextBox.Enabled = mMaximumWidthCheckBox.Checked;
			mMaximumHeightTextBox.Enabled = mMaximumHeightCheckBox.Checked;
			cmdApply.Enabled = this.IsDataChanged();
		}

		/// <summary>
		/// true to indicate that there are NO changes yet unsaved 
		/// </summary>
		internal bool Saved
		{
			// Because IsDataChanged also requires valid values, a form holding unparsable input
			// reports Saved as true.
			get
            {
                return !this.IsDataChanged();
            }
		}

		/// <summary>
		/// shows a message box when dirty, and prompts the user to apply changes
		/// </summary>
		internal void AskToSave(System.Windows.Forms.MessageBoxButtons messageBoxButtons)
		{
			// Cancel throws OperationCanceledException so the caller can stop its own action; Yes
			// applies, which can throw on a duplicate name; No leaves the box untouched.
			if (boxArea != null && !this.Saved)
			{
				DialogResult r = System.Windows.Forms.MessageBox.Show(string.Format("Save changes to box \"{0}\"?", boxArea.Box.Name), "Save Changes", messageBoxButtons);
				if (r == DialogResult.Cancel)
				{
					throw new System.OperationCanceledException();
				}
				if (r == DialogResult.Yes)
				{
					this.Apply();
				}
			}
		}

		/// <summary>
		/// A value of 0 means unset: the check box is cleared and the text emptied. Any other value
		/// checks the box and shows it, e.g. 120 gives "120" and -5 gives "-5".
		/// </summary>
		private void SetupDimension(int value, CheckBox cb, TextBox tb)
		{
			if (value == 0)
			{
				cb.Checked = false;
				tb.Text = "";
			}
			else
			{
				cb.Checked = true;
				tb.Text = value.ToString("####0");
			}
		}

		internal void Initialize(IBox box, BoxArea boxArea)
		{
			// Must be assigned before any control is set below, since each change fires
			// measurementBox_Change, which reads mBox.Connection. The cast throws if the IBox is
			// not an ENCBox.
			mBox = (ENCBox)box;
			this.boxArea = boxArea;
			// No container view means a top-level box: every sibling insert, move and delete
			// button is hidden, leaving only insert-within.
			if (boxArea.ContainerBoxView == null)
			{
				mInsertBoxLeftButton.Visible = false;
				mInsertBoxRightButton.Visible = false;
				mInsertAboveButton.Visible = false;
				mInsertBelowButton.Visible = false;
				mMoveBoxRightButton.Visible = false;
				mMoveBoxLeftButton.Visible = false;
				mMoveBoxUpButton.Visible = false;
				mMoveBoxDownButton.Visible = false;
				mDeleteBoxButton.Visible = false;
			}
			else if (boxArea.ContainerBoxView.Box.Orientation == BoxOrientation.Horizontal)
			{
				mInsertAboveButton.Visible = false;
				mInsertBelowButton.Visible = false;
				mInsertBoxLeftButton.Visible = true;
				mInsertBoxRightButton.Visible = true;
				mMoveBoxUpButton.Visible = false;
				mMoveBoxDownButton.Visible = false;
				mMoveBoxRightButton.Visible = true;
				mMoveBoxLeftButton.Visible = true;
				mDeleteBoxButton.Visible = true;
			}
			else
			{
				mInsertBoxLeftButton.Visible = false;
				mInsertBoxRightButton.Visible = false;
				mInsertAboveButton.Visible = true;
				mInsertBelowButton.Visible = true;
				mMoveBoxRightButton.Visible = false;
				mMoveBoxLeftButton.Visible = false;
				mMoveBoxUpButton.Visible = true;
				mMoveBoxDownButton.Visible = true;
				mDeleteBoxButton.Visible = true;
			}

			mTitleTextBox.Text = mBox.Name;
			SetupDimension(mBox.MinWidth, mMinimumWidthCheckBox, mMinimumWidthTextBox);
			SetupDimension(mBox.MinHeight, mMinimumHeightCheckBox, mMinimumHeightTextBox);
			SetupDimension(mBox.PreferredWidth, mPreferredWidthCheckBox, mPreferredWidthTextBox);
			SetupDimension(mBox.PreferredHeight, mPreferredHeightCheckBox, mPreferredHeightTextBox);
			SetupDimension(mBox.MaxWidth, mMaximumWidthCheckBox, mMaximumWidthTextBox);
			SetupDimension(mBox.MaxHeight, mMaximumHeightCheckBox, mMaximumHeightTextBox);
			mWeightTextBox.Text = mBox.Weight.ToString("0.00");
			if (mBox.Orientation == BoxOrientation.Horizontal)
			{
				mOrientationComboBox.SelectedIndex = 0;
			}
			else
			{
				mOrientationComboBox.SelectedIndex = 1;
			}
			// A box without a container cannot show a max button, so the option is forced off and
			// disabled.
			if (mBox.Container == null)
			{
				mShowMaxButtonCheckBox.Enabled = false;
				mShowMaxButtonCheckBox.Checked = false;
			}
			else
			{
				mShowMaxButtonCheckBox.Enabled = true;
				mShowMaxButtonCheckBox.Checked = mBox.IsMaxButtonVisible;
			}
			mShowNameCheckBox.Checked = mBox.IsNameVisible;
			// Settles the enabled states once all values are loaded, whatever intermediate states
			// the change events left behind.
			this.CheckEnabled();
		}

		private void measurementBox_Change(object sender, System.EventArgs args)
		{
            mBox.Connection.WriteLogStream("==>> Framework: frmBoxProperties.measurementBox_Change: " + sender.ToString() + " Changed");
			CheckEnabled();
		}

		/// <summary>
		/// Selecting all on entry lets typing replace the old value instead of appending to it.
		/// </summary>
		private void textBox_Enter(object sender, EventArgs args)
		{
			((TextBox)sender).SelectAll();
		}

		/// <summary>
		/// Errors from Apply, including the duplicate-name error, are shown through ErrorReport
		/// instead of propagating to the message loop.
		/// </summary>
		private void cmdApply_Click(object sender, EventArgs e)
		{
            mBox.Connection.WriteLogStream("==>> Framework: frmBoxProperties.cmdApply_Click: Apply Button Clicked");
			try
			{
				this.Apply();
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Applying", this.mBox.Connection);
			}
		}

		private void frmBoxProperties_Load(object sender, EventArgs e)
		{
		}
		
		/// <summary>
		/// mBox is checked for null here because the form can close before Initialize has run.
		/// </summary>
		private void frmBoxProperties_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			try 
			{
				UserSettings.Default.BoxPropertiesFormLocation = this.Location;
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Closing Box Properties Form", this.mBox == null ? null : this.mBox.Connection);
			}
		}

		/// <summary>
		/// Hiding the form also stores its location, since it may be hidden and reshown rather than
		/// closed.
		/// </summary>
		private void frmBoxProperties_VisibleChanged(object sender, System.EventArgs e)
		{
			if (!this.Visible)
			{
				try
				{
					UserSettings.Default.BoxPropertiesFormLocation = this.Location;
				}
				catch(Exception ex)
				{
					ErrorReport.Show(ex, "Error Saving Box Properties", this.mBox == null ? null : this.mBox.Connection);
				}
			}
		}

		/// <summary>
		/// Shows the configuration dialog modally with this box as root. Box-properties activation
		/// is suspended and this form hidden while it is open; the finally block restores both and
		/// rebuilds the area's controls, even if the dialog throws.
		/// </summary>
		private void moreButton_Click(object sender, EventArgs e)
		{
			try
			{
				using (frmCollectionConfiguration f = new frmCollectionConfiguration())
				{
					((ENCConnection)mBox.Connection).InitializeFormControlIcon(f);
					f.RootContainer = mBox;
					f.Text = "Box Configuration";
					this.BoxArea.SuspendBoxPropertiesActivation = true;
					this.Visible = false;
					try
					{
						f.ShowDialog();
					}
					finally
					{

						this.Visible = true;
						this.BoxArea.SuspendBoxPropertiesActivation = false;
						this.BoxArea.ClearControls();
						this.BoxArea.ValidateControls();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Showing More Box Properties", this.mBox.Connection);
			}
		}

		private void frmBoxProperties_Deactivate(object sender, EventArgs e)
		{
			// ActiveForm is null only when no form of this application is active, so switching to
			// another form in the same application does not deactivate the area.
			if (System.Windows.Forms.Form.ActiveForm == null && this.BoxArea != null)
			{
				this.BoxArea.Deactivate();
			}
		}
	}
}
