namespace LanveTec.ENFramework.Client
{
	partial class frmNewCollection
	{
		private System.ComponentModel.IContainer components = null;
		private SectionSetView mSectionSetView;
		private System.Windows.Forms.Panel mButtonPanel;
		private System.Windows.Forms.Button mDiscardButton;
		private System.Windows.Forms.Button mCloseButton;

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
			this.mSectionSetView = new SectionSetView();
			this.mButtonPanel = new System.Windows.Forms.Panel();
			this.mDiscardButton = new System.Windows.Forms.Button();
			this.mCloseButton = new System.Windows.Forms.Button();
			this.mButtonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mSectionSetView
			// 
			this.mSectionSetView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mSectionSetView.Location = new System.Drawing.Point(0, 0);
			this.mSectionSetView.Name = "mSectionSetView";
			this.mSectionSetView.Size = new System.Drawing.Size(584, 423);
			this.mSectionSetView.TabIndex = 0;
			// 
			// mButtonPanel
			// 
			this.mButtonPanel.Controls.Add(this.mDiscardButton);
			this.mButtonPanel.Controls.Add(this.mCloseButton);
			this.mButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.mButtonPanel.Location = new System.Drawing.Point(0, 423);
			this.mButtonPanel.Name = "mButtonPanel";
			this.mButtonPanel.Size = new System.Drawing.Size(584, 38);
			this.mButtonPanel.TabIndex = 1;
			// 
			// mDiscardButton
			// 
			this.mDiscardButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mDiscardButton.Location = new System.Drawing.Point(376, 8);
			this.mDiscardButton.Name = "mDiscardButton";
			this.mDiscardButton.Size = new System.Drawing.Size(115, 23);
			this.mDiscardButton.TabIndex = 0;
			this.mDiscardButton.Text = "Discard Collection";
			this.mDiscardButton.Click += new System.EventHandler(this.mDiscardButton_Click);
			// 
			// mCloseButton
			// 
			this.mCloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mCloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCloseButton.Location = new System.Drawing.Point(497, 8);
			this.mCloseButton.Name = "mCloseButton";
			this.mCloseButton.Size = new System.Drawing.Size(75, 23);
			this.mCloseButton.TabIndex = 1;
			this.mCloseButton.Text = "Close";
			// 
			// frmNewCollection
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCloseButton;
			this.ClientSize = new System.Drawing.Size(584, 461);
			this.Controls.Add(this.mSectionSetView);
			this.Controls.Add(this.mButtonPanel);
			this.MinimizeBox = false;
			this.Name = "frmNewCollection";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Collection";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmNewCollection_FormClosed);
			this.mButtonPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
