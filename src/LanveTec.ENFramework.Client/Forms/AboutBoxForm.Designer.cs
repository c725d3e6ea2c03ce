namespace LanveTec.ENFramework.Client
{
	partial class AboutBoxForm
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel mBannerPanel;
		private System.Windows.Forms.PictureBox mLogoPictureBox;
		private System.Windows.Forms.Label mProductNameLabel;
		private System.Windows.Forms.Label mVersionLabel;
		private System.Windows.Forms.Label mClientVersionLabel;
		private System.Windows.Forms.Label mCopyrightLabel;
		private System.Windows.Forms.TextBox mDescriptionTextBox;
		private System.Windows.Forms.Button mOKButton;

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
			this.mBannerPanel = new System.Windows.Forms.Panel();
			this.mLogoPictureBox = new System.Windows.Forms.PictureBox();
			this.mProductNameLabel = new System.Windows.Forms.Label();
			this.mVersionLabel = new System.Windows.Forms.Label();
			this.mClientVersionLabel = new System.Windows.Forms.Label();
			this.mCopyrightLabel = new System.Windows.Forms.Label();
			this.mDescriptionTextBox = new System.Windows.Forms.TextBox();
			this.mOKButton = new System.Windows.Forms.Button();
			this.mBannerPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// mBannerPanel
			// 
			this.mBannerPanel.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.mBannerPanel.Controls.Add(this.mLogoPictureBox);
			this.mBannerPanel.Controls.Add(this.mProductNameLabel);
			this.mBannerPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.mBannerPanel.Location = new System.Drawing.Point(0, 0);
			this.mBannerPanel.Name = "mBannerPanel";
			this.mBannerPanel.Size = new System.Drawing.Size(384, 64);
			this.mBannerPanel.TabIndex = 0;
			// 
			// mLogoPictureBox
			// 
			this.mLogoPictureBox.Location = new System.Drawing.Point(12, 8);
			this.mLogoPictureBox.Name = "mLogoPictureBox";
			this.mLogoPictureBox.Size = new System.Drawing.Size(48, 48);
			this.mLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.mLogoPictureBox.TabIndex = 0;
			this.mLogoPictureBox.TabStop = false;
			// 
			// mProductNameLabel
			// 
			this.mProductNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mProductNameLabel.Location = new System.Drawing.Point(70, 8);
			this.mProductNameLabel.Name = "mProductNameLabel";
			this.mProductNameLabel.Size = new System.Drawing.Size(302, 48);
			this.mProductNameLabel.TabIndex = 1;
			this.mProductNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mVersionLabel
			// 
			this.mVersionLabel.Location = new System.Drawing.Point(12, 74);
			this.mVersionLabel.Name = "mVersionLabel";
			this.mVersionLabel.Size = new System.Drawing.Size(360, 17);
			this.mVersionLabel.TabIndex = 1;
			// 
			// mClientVersionLabel
			// 
			this.mClientVersionLabel.Location = new System.Drawing.Point(12, 93);
			this.mClientVersionLabel.Name = "mClientVersionLabel";
			this.mClientVersionLabel.Size = new System.Drawing.Size(360, 17);
			this.mClientVersionLabel.TabIndex = 2;
			// 
			// mCopyrightLabel
			// 
			this.mCopyrightLabel.Location = new System.Drawing.Point(12, 112);
			this.mCopyrightLabel.Name = "mCopyrightLabel";
			this.mCopyrightLabel.Size = new System.Drawing.Size(360, 17);
			this.mCopyrightLabel.TabIndex = 3;
			// 
			// mDescriptionTextBox
			// 
			this.mDescriptionTextBox.Location = new System.Drawing.Point(12, 134);
			this.mDescriptionTextBox.Multiline = true;
			this.mDescriptionTextBox.Name = "mDescriptionTextBox";
			this.mDescriptionTextBox.ReadOnly = true;
			this.mDescriptionTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.mDescriptionTextBox.Size = new System.Drawing.Size(360, 90);
			this.mDescriptionTextBox.TabIndex = 4;
			this.mDescriptionTextBox.TabStop = false;
			// 
			// mOKButton
			// 
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.Location = new System.Drawing.Point(297, 234);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Size = new System.Drawing.Size(75, 23);
			this.mOKButton.TabIndex = 0;
			this.mOKButton.Text = "OK";
			// 
			// AboutBoxForm
			// 
			this.AcceptButton = this.mOKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mOKButton;
			this.ClientSize = new System.Drawing.Size(384, 269);
			this.Controls.Add(this.mBannerPanel);
			this.Controls.Add(this.mVersionLabel);
			this.Controls.Add(this.mClientVersionLabel);
			this.Controls.Add(this.mCopyrightLabel);
			this.Controls.Add(this.mDescriptionTextBox);
			this.Controls.Add(this.mOKButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBoxForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.mBannerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mLogoPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
