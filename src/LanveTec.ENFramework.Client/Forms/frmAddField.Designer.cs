namespace LanveTec.ENFramework.Client
{
	partial class frmAddField
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label mNameLabel;
		private System.Windows.Forms.TextBox mNameTextBox;
		private System.Windows.Forms.Label mFieldTypeLabel;
		private System.Windows.Forms.ComboBox mFieldTypeComboBox;
		private System.Windows.Forms.Button mOKButton;
		private System.Windows.Forms.Button mCancelButton;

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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mNameLabel = new System.Windows.Forms.Label();
			this.mNameTextBox = new System.Windows.Forms.TextBox();
			this.mFieldTypeLabel = new System.Windows.Forms.Label();
			this.mFieldTypeComboBox = new System.Windows.Forms.ComboBox();
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mNameLabel
			// 
			this.mNameLabel.AutoSize = true;
			this.mNameLabel.Location = new System.Drawing.Point(12, 15);
			this.mNameLabel.Name = "mNameLabel";
			this.mNameLabel.Size = new System.Drawing.Size(38, 13);
			this.mNameLabel.TabIndex = 0;
			this.mNameLabel.Text = "Name:";
			// 
			// mNameTextBox
			// 
			this.mNameTextBox.Location = new System.Drawing.Point(90, 12);
			this.mNameTextBox.Name = "mNameTextBox";
			this.mNameTextBox.Size = new System.Drawing.Size(222, 20);
			this.mNameTextBox.TabIndex = 1;
			this.mNameTextBox.TextChanged += new System.EventHandler(this.control_Changed);
			// 
			// mFieldTypeLabel
			// 
			this.mFieldTypeLabel.AutoSize = true;
			this.mFieldTypeLabel.Location = new System.Drawing.Point(12, 42);
			this.mFieldTypeLabel.Name = "mFieldTypeLabel";
			this.mFieldTypeLabel.Size = new System.Drawing.Size(59, 13);
			this.mFieldTypeLabel.TabIndex = 2;
			this.mFieldTypeLabel.Text = "Field Type:";
			// 
			// mFieldTypeComboBox
			// 
			this.mFieldTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mFieldTypeComboBox.Location = new System.Drawing.Point(90, 39);
			this.mFieldTypeComboBox.Name = "mFieldTypeComboBox";
			this.mFieldTypeComboBox.Size = new System.Drawing.Size(222, 21);
			this.mFieldTypeComboBox.Sorted = true;
			this.mFieldTypeComboBox.TabIndex = 3;
			this.mFieldTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.control_Changed);
			// 
			// mOKButton
			// 
			this.mOKButton.Location = new System.Drawing.Point(156, 74);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Size = new System.Drawing.Size(75, 23);
			this.mOKButton.TabIndex = 4;
			this.mOKButton.Text = "Create";
			this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
			// 
			// mCancelButton
			// 
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.Location = new System.Drawing.Point(237, 74);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Size = new System.Drawing.Size(75, 23);
			this.mCancelButton.TabIndex = 5;
			this.mCancelButton.Text = "Cancel";
			// 
			// frmAddField
			// 
			this.AcceptButton = this.mOKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new System.Drawing.Size(324, 109);
			this.Controls.Add(this.mNameLabel);
			this.Controls.Add(this.mNameTextBox);
			this.Controls.Add(this.mFieldTypeLabel);
			this.Controls.Add(this.mFieldTypeComboBox);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAddField";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Field";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
