namespace LanveTec.ENFramework.Client
{
	partial class frmAdmin
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TabControl mTabControl;
		private System.Windows.Forms.TabPage mSystemOptionsTabPage;
		private SystemOptionsCtl mSystemOptionsCtl;
		private System.Windows.Forms.TabPage mTypesTabPage;
		private LanveTec.Controls.ContainerObjectControl mTypesCtl;
		private System.Windows.Forms.TabPage mCollectionTypeIconsTabPage;
		private CollectionTypeIconsCtl mCollectionTypeIconsCtl;
		private System.Windows.Forms.TabPage mFieldTypesTabPage;
		private FieldTypesCtl mFieldTypesCtl;
		private System.Windows.Forms.Panel mButtonPanel;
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
			this.mSystemOptionsTabPage = new System.Windows.Forms.TabPage();
			this.mSystemOptionsCtl = new SystemOptionsCtl();
			this.mTypesTabPage = new System.Windows.Forms.TabPage();
			this.mTypesCtl = new LanveTec.Controls.ContainerObjectControl();
			this.mCollectionTypeIconsTabPage = new System.Windows.Forms.TabPage();
			this.mCollectionTypeIconsCtl = new CollectionTypeIconsCtl();
			this.mFieldTypesTabPage = new System.Windows.Forms.TabPage();
			this.mFieldTypesCtl = new FieldTypesCtl();
			this.mButtonPanel = new System.Windows.Forms.Panel();
			this.mCloseButton = new System.Windows.Forms.Button();
			this.mTabControl.SuspendLayout();
			this.mSystemOptionsTabPage.SuspendLayout();
			this.mTypesTabPage.SuspendLayout();
			this.mCollectionTypeIconsTabPage.SuspendLayout();
			this.mFieldTypesTabPage.SuspendLayout();
			this.mButtonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mTabControl
			// 
			this.mTabControl.Controls.Add(this.mSystemOptionsTabPage);
			this.mTabControl.Controls.Add(this.mTypesTabPage);
			this.mTabControl.Controls.Add(this.mCollectionTypeIconsTabPage);
			this.mTabControl.Controls.Add(this.mFieldTypesTabPage);
			this.mTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mTabControl.Location = new System.Drawing.Point(0, 0);
			this.mTabControl.Name = "mTabControl";
			this.mTabControl.SelectedIndex = 0;
			this.mTabControl.Size = new System.Drawing.Size(634, 462);
			this.mTabControl.TabIndex = 0;
			this.mTabControl.Deselecting += new System.Windows.Forms.TabControlCancelEventHandler(this.mTabControl_Deselecting);
			// 
			// mSystemOptionsTabPage
			// 
			this.mSystemOptionsTabPage.Controls.Add(this.mSystemOptionsCtl);
			this.mSystemOptionsTabPage.Location = new System.Drawing.Point(4, 22);
			this.mSystemOptionsTabPage.Name = "mSystemOptionsTabPage";
			this.mSystemOptionsTabPage.Size = new System.Drawing.Size(626, 436);
			this.mSystemOptionsTabPage.TabIndex = 0;
			this.mSystemOptionsTabPage.Text = "System Options";
			this.mSystemOptionsTabPage.UseVisualStyleBackColor = true;
			// 
			// mSystemOptionsCtl
			// 
			this.mSystemOptionsCtl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mSystemOptionsCtl.Location = new System.Drawing.Point(0, 0);
			this.mSystemOptionsCtl.Name = "mSystemOptionsCtl";
			this.mSystemOptionsCtl.TabIndex = 0;
			// 
			// mTypesTabPage
			// 
			this.mTypesTabPage.Controls.Add(this.mTypesCtl);
			this.mTypesTabPage.Location = new System.Drawing.Point(4, 22);
			this.mTypesTabPage.Name = "mTypesTabPage";
			this.mTypesTabPage.Size = new System.Drawing.Size(626, 436);
			this.mTypesTabPage.TabIndex = 1;
			this.mTypesTabPage.Text = "Collection and Section Types";
			this.mTypesTabPage.UseVisualStyleBackColor = true;
			// 
			// mTypesCtl
			// 
			this.mTypesCtl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mTypesCtl.Location = new System.Drawing.Point(0, 0);
			this.mTypesCtl.Name = "mTypesCtl";
			this.mTypesCtl.TabIndex = 0;
			// 
			// mCollectionTypeIconsTabPage
			// 
			this.mCollectionTypeIconsTabPage.Controls.Add(this.mCollectionTypeIconsCtl);
			this.mCollectionTypeIconsTabPage.Location = new System.Drawing.Point(4, 22);
			this.mCollectionTypeIconsTabPage.Name = "mCollectionTypeIconsTabPage";
			this.mCollectionTypeIconsTabPage.Size = new System.Drawing.Size(626, 436);
			this.mCollectionTypeIconsTabPage.TabIndex = 2;
			this.mCollectionTypeIconsTabPage.Text = "Collection Type Icons";
			this.mCollectionTypeIconsTabPage.UseVisualStyleBackColor = true;
			// 
			// mCollectionTypeIconsCtl
			// 
			this.mCollectionTypeIconsCtl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mCollectionTypeIconsCtl.Location = new System.Drawing.Point(0, 0);
			this.mCollectionTypeIconsCtl.Name = "mCollectionTypeIconsCtl";
			this.mCollectionTypeIconsCtl.TabIndex = 0;
			// 
			// mFieldTypesTabPage
			// 
			this.mFieldTypesTabPage.Controls.Add(this.mFieldTypesCtl);
			this.mFieldTypesTabPage.Location = new System.Drawing.Point(4, 22);
			this.mFieldTypesTabPage.Name = "mFieldTypesTabPage";
			this.mFieldTypesTabPage.Size = new System.Drawing.Size(626, 436);
			this.mFieldTypesTabPage.TabIndex = 3;
			this.mFieldTypesTabPage.Text = "Field Types";
			this.mFieldTypesTabPage.UseVisualStyleBackColor = true;
			// 
			// mFieldTypesCtl
			// 
			this.mFieldTypesCtl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mFieldTypesCtl.Location = new System.Drawing.Point(0, 0);
			this.mFieldTypesCtl.Name = "mFieldTypesCtl";
			this.mFieldTypesCtl.TabIndex = 0;
			// 
			// mButtonPanel
			// 
			this.mButtonPanel.Controls.Add(this.mCloseButton);
			this.mButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.mButtonPanel.Location = new System.Drawing.Point(0, 462);
			this.mButtonPanel.Name = "mButtonPanel";
			this.mButtonPanel.Size = new System.Drawing.Size(634, 38);
			this.mButtonPanel.TabIndex = 1;
			// 
			// mCloseButton
			// 
			this.mCloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mCloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCloseButton.Location = new System.Drawing.Point(547, 8);
			this.mCloseButton.Name = "mCloseButton";
			this.mCloseButton.Size = new System.Drawing.Size(75, 23);
			this.mCloseButton.TabIndex = 0;
			this.mCloseButton.Text = "Close";
			// 
			// frmAdmin
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCloseButton;
			this.ClientSize = new System.Drawing.Size(634, 500);
			this.Controls.Add(this.mTabControl);
			this.Controls.Add(this.mButtonPanel);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(500, 400);
			this.Name = "frmAdmin";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "System Configuration";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAdmin_FormClosing);
			this.mTabControl.ResumeLayout(false);
			this.mSystemOptionsTabPage.ResumeLayout(false);
			this.mTypesTabPage.ResumeLayout(false);
			this.mCollectionTypeIconsTabPage.ResumeLayout(false);
			this.mFieldTypesTabPage.ResumeLayout(false);
			this.mButtonPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
