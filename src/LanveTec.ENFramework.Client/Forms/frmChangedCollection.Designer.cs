namespace LanveTec.ENFramework.Client
{
	partial class frmChangedCollection
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TabControl mTabControl;
		private System.Windows.Forms.TabPage mChangesTabPage;
		private System.Windows.Forms.ListBox mChangesListBox;
		private System.Windows.Forms.TabPage mOfflineTabPage;
		private SectionSetView mOfflineSectionSetView;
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
			this.mTabControl = new System.Windows.Forms.TabControl();
			this.mChangesTabPage = new System.Windows.Forms.TabPage();
			this.mChangesListBox = new System.Windows.Forms.ListBox();
			this.mOfflineTabPage = new System.Windows.Forms.TabPage();
			this.mOfflineSectionSetView = new SectionSetView();
			this.mButtonPanel = new System.Windows.Forms.Panel();
			this.mDiscardButton = new System.Windows.Forms.Button();
			this.mCloseButton = new System.Windows.Forms.Button();
			this.mTabControl.SuspendLayout();
			this.mChangesTabPage.SuspendLayout();
			this.mOfflineTabPage.SuspendLayout();
			this.mButtonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mTabControl
			// 
			this.mTabControl.Controls.Add(this.mChangesTabPage);
			this.mTabControl.Controls.Add(this.mOfflineTabPage);
			this.mTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mTabControl.Location = new System.Drawing.Point(0, 0);
			this.mTabControl.Name = "mTabControl";
			this.mTabControl.SelectedIndex = 0;
			this.mTabControl.Size = new System.Drawing.Size(584, 423);
			this.mTabControl.TabIndex = 0;
			// 
			// mChangesTabPage
			// 
			this.mChangesTabPage.Controls.Add(this.mChangesListBox);
			this.mChangesTabPage.Location = new System.Drawing.Point(4, 22);
			this.mChangesTabPage.Name = "mChangesTabPage";
			this.mChangesTabPage.Size = new System.Drawing.Size(576, 397);
			this.mChangesTabPage.TabIndex = 0;
			this.mChangesTabPage.Text = "Changes";
			this.mChangesTabPage.UseVisualStyleBackColor = true;
			// 
			// mChangesListBox
			// 
			this.mChangesListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mChangesListBox.HorizontalScrollbar = true;
			this.mChangesListBox.IntegralHeight = false;
			this.mChangesListBox.Location = new System.Drawing.Point(0, 0);
			this.mChangesListBox.Name = "mChangesListBox";
			this.mChangesListBox.Size = new System.Drawing.Size(576, 397);
			this.mChangesListBox.TabIndex = 0;
			// 
			// mOfflineTabPage
			// 
			this.mOfflineTabPage.Controls.Add(this.mOfflineSectionSetView);
			this.mOfflineTabPage.Location = new System.Drawing.Point(4, 22);
			this.mOfflineTabPage.Name = "mOfflineTabPage";
			this.mOfflineTabPage.Size = new System.Drawing.Size(576, 397);
			this.mOfflineTabPage.TabIndex = 1;
			this.mOfflineTabPage.Text = "Offline Version";
			this.mOfflineTabPage.UseVisualStyleBackColor = true;
			// 
			// mOfflineSectionSetView
			// 
			this.mOfflineSectionSetView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mOfflineSectionSetView.Location = new System.Drawing.Point(0, 0);
			this.mOfflineSectionSetView.Name = "mOfflineSectionSetView";
			this.mOfflineSectionSetView.Size = new System.Drawing.Size(576, 397);
			this.mOfflineSectionSetView.TabIndex = 0;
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
			this.mDiscardButton.Text = "Discard Changes";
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
			// frmChangedCollection
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCloseButton;
			this.ClientSize = new System.Drawing.Size(584, 461);
			this.Controls.Add(this.mTabControl);
			this.Controls.Add(this.mButtonPanel);
			this.MinimizeBox = false;
			this.Name = "frmChangedCollection";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Changed Collection";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmChangedCollection_FormClosed);
			this.mTabControl.ResumeLayout(false);
			this.mChangesTabPage.ResumeLayout(false);
			this.mOfflineTabPage.ResumeLayout(false);
			this.mButtonPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
