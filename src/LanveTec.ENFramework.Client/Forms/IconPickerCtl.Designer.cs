namespace LanveTec.ENFramework.Client
{
	partial class IconPickerCtl
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.PictureBox mPictureBox;
		private System.Windows.Forms.Button mImportButton;
		private System.Windows.Forms.Button mClearButton;
		private System.Windows.Forms.OpenFileDialog mOpenFileDialog;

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
			this.mPictureBox = new System.Windows.Forms.PictureBox();
			this.mImportButton = new System.Windows.Forms.Button();
			this.mClearButton = new System.Windows.Forms.Button();
			this.mOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.mPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// mPictureBox
			// 
			this.mPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.mPictureBox.Location = new System.Drawing.Point(0, 0);
			this.mPictureBox.Name = "mPictureBox";
			this.mPictureBox.Size = new System.Drawing.Size(36, 36);
			this.mPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.mPictureBox.TabIndex = 0;
			this.mPictureBox.TabStop = false;
			// 
			// mImportButton
			// 
			this.mImportButton.Location = new System.Drawing.Point(44, 0);
			this.mImportButton.Name = "mImportButton";
			this.mImportButton.Size = new System.Drawing.Size(75, 21);
			this.mImportButton.TabIndex = 1;
			this.mImportButton.Text = "Import...";
			this.mImportButton.Click += new System.EventHandler(this.mImportButton_Click);
			// 
			// mClearButton
			// 
			this.mClearButton.Location = new System.Drawing.Point(44, 24);
			this.mClearButton.Name = "mClearButton";
			this.mClearButton.Size = new System.Drawing.Size(75, 21);
			this.mClearButton.TabIndex = 2;
			this.mClearButton.Text = "Clear";
			this.mClearButton.Click += new System.EventHandler(this.mClearButton_Click);
			// 
			// mOpenFileDialog
			// 
			this.mOpenFileDialog.Filter = "Icon Files (*.ico)|*.ico|All Files (*.*)|*.*";
			this.mOpenFileDialog.Title = "Import Icon";
			// 
			// IconPickerCtl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mPictureBox);
			this.Controls.Add(this.mImportButton);
			this.Controls.Add(this.mClearButton);
			this.Name = "IconPickerCtl";
			this.Size = new System.Drawing.Size(125, 48);
			this.EnabledChanged += new System.EventHandler(this.IconPickerCtl_EnabledChanged);
			((System.ComponentModel.ISupportInitialize)(this.mPictureBox)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
