namespace LanveTec.ENFramework.Client
{
	partial class HistoryView
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ListView mListView;
		private System.Windows.Forms.ColumnHeader mDateColumn;
		private System.Windows.Forms.ColumnHeader mActionColumn;
		private System.Windows.Forms.ColumnHeader mAnnotationColumn;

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
			this.mListView = new System.Windows.Forms.ListView();
			this.mDateColumn = new System.Windows.Forms.ColumnHeader();
			this.mActionColumn = new System.Windows.Forms.ColumnHeader();
			this.mAnnotationColumn = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// mListView
			// 
			this.mListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.mDateColumn,
			this.mActionColumn,
			this.mAnnotationColumn});
			this.mListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mListView.FullRowSelect = true;
			this.mListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.mListView.HideSelection = false;
			this.mListView.Location = new System.Drawing.Point(0, 0);
			this.mListView.MultiSelect = false;
			this.mListView.Name = "mListView";
			this.mListView.ShowItemToolTips = true;
			this.mListView.Size = new System.Drawing.Size(187, 141);
			this.mListView.TabIndex = 0;
			this.mListView.UseCompatibleStateImageBehavior = false;
			this.mListView.View = System.Windows.Forms.View.Details;
			this.mListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.mListView_ItemSelectionChanged);
			this.mListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mListView_MouseDown);
			this.mListView.Resize += new System.EventHandler(this.mListView_Resize);
			// 
			// mDateColumn
			// 
			this.mDateColumn.Text = "Date";
			this.mDateColumn.Width = 110;
			// 
			// mActionColumn
			// 
			this.mActionColumn.Text = "Action";
			this.mActionColumn.Width = 70;
			// 
			// mAnnotationColumn
			// 
			this.mAnnotationColumn.Text = "Annotation";
			this.mAnnotationColumn.Width = 120;
			// 
			// HistoryView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mListView);
			this.Name = "HistoryView";
			this.Size = new System.Drawing.Size(187, 141);
			this.ContextMenuStripChanged += new System.EventHandler(this.HistoryView_ContextMenuStripChanged);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
