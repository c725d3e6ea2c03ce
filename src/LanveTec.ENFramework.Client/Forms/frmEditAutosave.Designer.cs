namespace LanveTec.ENFramework.Client
{
	partial class frmEditAutosave
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.CheckBox mAutosaveCheckBox;
		private System.Windows.Forms.NumericUpDown mIntervalUpDown;
		private System.Windows.Forms.Label mMinutesLabel;
		private System.Windows.Forms.Label mInheritedLabel;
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
			this.mAutosaveCheckBox = new System.Windows.Forms.CheckBox();
			this.mIntervalUpDown = new System.Windows.Forms.NumericUpDown();
			this.mMinutesLabel = new System.Windows.Forms.Label();
			this.mInheritedLabel = new System.Windows.Forms.Label();
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.mIntervalUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// mAutosaveCheckBox
			// 
			this.mAutosaveCheckBox.AutoSize = true;
			this.mAutosaveCheckBox.Location = new System.Drawing.Point(12, 14);
			this.mAutosaveCheckBox.Name = "mAutosaveCheckBox";
			this.mAutosaveCheckBox.Size = new System.Drawing.Size(136, 17);
			this.mAutosaveCheckBox.TabIndex = 0;
			this.mAutosaveCheckBox.Text = "Save automatically every";
			this.mAutosaveCheckBox.UseVisualStyleBackColor = true;
			this.mAutosaveCheckBox.CheckedChanged += new System.EventHandler(this.mAutosaveCheckBox_CheckedChanged);
			// 
			// mIntervalUpDown
			// 
			this.mIntervalUpDown.Location = new System.Drawing.Point(160, 12);
			this.mIntervalUpDown.Maximum = new decimal(new int[] { 1440, 0, 0, 0 });
			this.mIntervalUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.mIntervalUpDown.Name = "mIntervalUpDown";
			this.mIntervalUpDown.Size = new System.Drawing.Size(60, 20);
			this.mIntervalUpDown.TabIndex = 1;
			this.mIntervalUpDown.Value = new decimal(new int[] { 10, 0, 0, 0 });
			// 
			// mMinutesLabel
			// 
			this.mMinutesLabel.AutoSize = true;
			this.mMinutesLabel.Location = new System.Drawing.Point(226, 15);
			this.mMinutesLabel.Name = "mMinutesLabel";
			this.mMinutesLabel.Size = new System.Drawing.Size(43, 13);
			this.mMinutesLabel.TabIndex = 2;
			this.mMinutesLabel.Text = "minutes";
			// 
			// mInheritedLabel
			// 
			this.mInheritedLabel.Location = new System.Drawing.Point(12, 42);
			this.mInheritedLabel.Name = "mInheritedLabel";
			this.mInheritedLabel.Size = new System.Drawing.Size(290, 44);
			this.mInheritedLabel.TabIndex = 3;
			// 
			// mOKButton
			// 
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.Location = new System.Drawing.Point(146, 94);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Size = new System.Drawing.Size(75, 23);
			this.mOKButton.TabIndex = 4;
			this.mOKButton.Text = "OK";
			// 
			// mCancelButton
			// 
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.Location = new System.Drawing.Point(227, 94);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Size = new System.Drawing.Size(75, 23);
			this.mCancelButton.TabIndex = 5;
			this.mCancelButton.Text = "Cancel";
			// 
			// frmEditAutosave
			// 
			this.AcceptButton = this.mOKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new System.Drawing.Size(314, 129);
			this.Controls.Add(this.mAutosaveCheckBox);
			this.Controls.Add(this.mIntervalUpDown);
			this.Controls.Add(this.mMinutesLabel);
			this.Controls.Add(this.mInheritedLabel);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmEditAutosave";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Autosave";
			((System.ComponentModel.ISupportInitialize)(this.mIntervalUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
