namespace LanveTec.ENFramework.Client
{
	partial class frmRename
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label mPromptLabel;
		private System.Windows.Forms.TextBox mValueTextBox;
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
			this.mPromptLabel = new System.Windows.Forms.Label();
			this.mValueTextBox = new System.Windows.Forms.TextBox();
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mPromptLabel
			// 
			this.mPromptLabel.Location = new System.Drawing.Point(12, 9);
			this.mPromptLabel.Name = "mPromptLabel";
			this.mPromptLabel.Size = new System.Drawing.Size(330, 30);
			this.mPromptLabel.TabIndex = 0;
			this.mPromptLabel.Text = "New name of the section:";
			// 
			// mValueTextBox
			// 
			this.mValueTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mValueTextBox.Location = new System.Drawing.Point(12, 42);
			this.mValueTextBox.Name = "mValueTextBox";
			this.mValueTextBox.Size = new System.Drawing.Size(330, 20);
			this.mValueTextBox.TabIndex = 1;
			this.mValueTextBox.TextChanged += new System.EventHandler(this.mValueTextBox_TextChanged);
			// 
			// mOKButton
			// 
			this.mOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mOKButton.Location = new System.Drawing.Point(186, 74);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Size = new System.Drawing.Size(75, 23);
			this.mOKButton.TabIndex = 2;
			this.mOKButton.Text = "Rename";
			this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
			// 
			// mCancelButton
			// 
			this.mCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.Location = new System.Drawing.Point(267, 74);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Size = new System.Drawing.Size(75, 23);
			this.mCancelButton.TabIndex = 3;
			this.mCancelButton.Text = "Cancel";
			// 
			// frmRename
			// 
			this.AcceptButton = this.mOKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new System.Drawing.Size(354, 109);
			this.Controls.Add(this.mPromptLabel);
			this.Controls.Add(this.mValueTextBox);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmRename";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Rename Section";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
