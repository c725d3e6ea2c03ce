namespace LanveTec.ENFramework.Client
{
	partial class StateCtl
	{
		#region Component Designer generated code

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mChangeLabel = new System.Windows.Forms.Label();
			this.mExistingLevelLabel = new System.Windows.Forms.Label();
			this.mNewLevelLabel = new System.Windows.Forms.Label();
			this.mExistingLevelBox = new System.Windows.Forms.ComboBox();
			this.mNewLevelBox = new System.Windows.Forms.ComboBox();
			this.mIconNameListBox = new System.Windows.Forms.ListView();
			this.mColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.mIconNameLabel = new System.Windows.Forms.Label();
			this.canWriterGrantReadCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// mChangeLabel
			// 
			this.mChangeLabel.AutoSize = true;
			this.mChangeLabel.Location = new System.Drawing.Point(-3, 0);
			this.mChangeLabel.Name = "mChangeLabel";
			this.mChangeLabel.Size = new System.Drawing.Size(152, 13);
			this.mChangeLabel.TabIndex = 0;
			this.mChangeLabel.Text = "Change and Annotation Rules:";
			// 
			// mExistingLevelLabel
			// 
			this.mExistingLevelLabel.AutoSize = true;
			this.mExistingLevelLabel.Location = new System.Drawing.Point(8, 28);
			this.mExistingLevelLabel.Name = "mExistingLevelLabel";
			this.mExistingLevelLabel.Size = new System.Drawing.Size(108, 13);
			this.mExistingLevelLabel.TabIndex = 1;
			this.mExistingLevelLabel.Text = "For Existing Sections:";
			// 
			// mNewLevelLabel
			// 
			this.mNewLevelLabel.AutoSize = true;
			this.mNewLevelLabel.Location = new System.Drawing.Point(22, 55);
			this.mNewLevelLabel.Name = "mNewLevelLabel";
			this.mNewLevelLabel.Size = new System.Drawing.Size(94, 13);
			this.mNewLevelLabel.TabIndex = 2;
			this.mNewLevelLabel.Text = "For New Sections:";
			// 
			// mExistingLevelBox
			// 
			this.mExistingLevelBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mExistingLevelBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mExistingLevelBox.FormattingEnabled = true;
			this.mExistingLevelBox.Items.AddRange(new object[] {
            "Read-only",
            "Writable with Optional Annotation",
            "Writable with Prompted Optional Annotation",
            "Writable with Required Annotation"});
			this.mExistingLevelBox.Location = new System.Drawing.Point(122, 25);
			this.mExistingLevelBox.Name = "mExistingLevelBox";
			this.mExistingLevelBox.Size = new System.Drawing.Size(258, 21);
			this.mExistingLevelBox.TabIndex = 3;
			// 
			// mNewLevelBox
			// 
			this.mNewLevelBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mNewLevelBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mNewLevelBox.FormattingEnabled = true;
			this.mNewLevelBox.Items.AddRange(new object[] {
            "Read-only",
            "Writable with Optional Annotation",
            "Writable with Prompted Optional Annotation",
            "Writable with Required Annotation"});
			this.mNewLevelBox.Location = new System.Drawing.Point(122, 52);
			this.mNewLevelBox.Name = "mNewLevelBox";
			this.mNewLevelBox.Size = new System.Drawing.Size(258, 21);
			this.mNewLevelBox.TabIndex = 4;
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
			this.mIconNameListBox.Location = new System.Drawing.Point(122, 79);
			this.mIconNameListBox.MultiSelect = false;
			this.mIconNameListBox.Name = "mIconNameListBox";
			this.mIconNameListBox.Size = new System.Drawing.Size(258, 76);
			this.mIconNameListBox.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.mIconNameListBox.TabIndex = 6;
			this.mIconNameListBox.UseCompatibleStateImageBehavior = false;
			this.mIconNameListBox.View = System.Windows.Forms.View.Details;
			this.mIconNameListBox.Layout += new System.Windows.Forms.LayoutEventHandler(this.mIconNameListBox_Layout);
			// 
			// mColumnHeader
			// 
			this.mColumnHeader.Text = "Icon";
			// 
			// mIconNameLabel
			// 
			this.mIconNameLabel.AutoSize = true;
			this.mIconNameLabel.Location = new System.Drawing.Point(53, 79);
			this.mIconNameLabel.Name = "mIconNameLabel";
			this.mIconNameLabel.Size = new System.Drawing.Size(62, 13);
			this.mIconNameLabel.TabIndex = 5;
			this.mIconNameLabel.Text = "Icon Name:";
			this.mIconNameLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// canWriterGrantReadCheckBox
			// 
			this.canWriterGrantReadCheckBox.AutoSize = true;
			this.canWriterGrantReadCheckBox.Location = new System.Drawing.Point(122, 161);
			this.canWriterGrantReadCheckBox.Name = "canWriterGrantReadCheckBox";
			this.canWriterGrantReadCheckBox.Size = new System.Drawing.Size(172, 17);
			this.canWriterGrantReadCheckBox.TabIndex = 7;
			this.canWriterGrantReadCheckBox.Text = "Writer Can Grant Read Access";
			this.canWriterGrantReadCheckBox.UseVisualStyleBackColor = true;
			// 
			// StateCtl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.canWriterGrantReadCheckBox);
			this.Controls.Add(this.mIconNameListBox);
			this.Controls.Add(this.mIconNameLabel);
			this.Controls.Add(this.mNewLevelBox);
			this.Controls.Add(this.mExistingLevelBox);
			this.Controls.Add(this.mNewLevelLabel);
			this.Controls.Add(this.mExistingLevelLabel);
			this.Controls.Add(this.mChangeLabel);
			this.Name = "StateCtl";
			this.Size = new System.Drawing.Size(391, 202);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label mChangeLabel;
		private System.Windows.Forms.Label mExistingLevelLabel;
		private System.Windows.Forms.Label mNewLevelLabel;
		private System.Windows.Forms.ComboBox mExistingLevelBox;
		private System.Windows.Forms.ComboBox mNewLevelBox;
		private System.Windows.Forms.ListView mIconNameListBox;
		private System.Windows.Forms.ColumnHeader mColumnHeader;
		private System.Windows.Forms.Label mIconNameLabel;
		private System.Windows.Forms.CheckBox canWriterGrantReadCheckBox;
	}
}
