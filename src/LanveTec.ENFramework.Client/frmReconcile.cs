/*
 * A dialog that lists pending offline reconciliations by name and description and lets the user
 * inspect each one before synchronizing. Initialize must be called after construction: it fills
 * the list and stores the dictionary, connection and offline collections that the detail handlers
 * share. Show Details picks a changed-collection or new-collection dialog by the description text.
 * If that dialog returns Ignore, the entry leaves both the dictionary and the list and the offline
 * side is updated. OK and Cancel only close the form with their DialogResult.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace LanveTec.ENFramework.Client
{
	internal class frmReconcile : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button mOKButton;
        private System.Windows.Forms.Button mCancelButton;
        private System.Windows.Forms.Button mShowDetailsButton;
        private System.Windows.Forms.ListView mList;
        private System.Windows.Forms.ColumnHeader mNameColumn;
        private System.Windows.Forms.ColumnHeader mDescriptionColumn;

        /// <summary>
        /// The caller's own dictionary is kept, not a copy, so entries removed through Ignore are
        /// also gone for whoever passed it in.
        /// </summary>
        private IDictionary<Key, Reconciliation> mReconciliations;
        private ENCConnection mConnection;
        private ENCCollections mOfflineCollections;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReconcile));
            this.mOKButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mShowDetailsButton = new System.Windows.Forms.Button();
            this.mList = new System.Windows.Forms.ListView();
            this.mNameColumn = new System.Windows.Forms.ColumnHeader();
            this.mDescriptionColumn = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // mOKButton
            // 
            this.mOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOKButton.Location = new System.Drawing.Point(194, 169);
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.Size = new System.Drawing.Size(80, 25);
            this.mOKButton.TabIndex = 2;
            this.mOKButton.Text = "Synchronize";
            this.mOKButton.UseVisualStyleBackColor = true;
            // 
            // mCancelButton
            // 
            this.mCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Location = new System.Drawing.Point(280, 169);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(80, 25);
            this.mCancelButton.TabIndex = 3;
            this.mCancelButton.Text = "Cancel";
            this.mCancelButton.UseVisualStyleBackColor = true;
            // 
            // mShowDetailsButton
            // 
            this.mShowDetailsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mShowDetailsButton.Location = new System.Drawing.Point(16, 169);
            this.mShowDetailsButton.Name = "mShowDetailsButton";
            this.mShowDetailsButton.Size = new System.Drawing.Size(80, 25);
            this.mShowDetailsButton.TabIndex = 1;
            this.mShowDetailsButton.Text = "Show Details";
            this.mShowDetailsButton.UseVisualStyleBackColor = true;
            this.mShowDetailsButton.Click += new System.EventHandler(this.mShowDetailsButton_Click);
            // 
            // mList
            // 
            this.mList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mNameColumn,
            this.mDescriptionColumn});
            this.mList.FullRowSelect = true;
            this.mList.HideSelection = false;
            this.mList.Location = new System.Drawing.Point(16, 12);
            this.mList.MultiSelect = false;
            this.mList.Name = "mList";
            this.mList.Size = new System.Drawing.Size(344, 151);
            this.mList.TabIndex = 4;
            this.mList.UseCompatibleStateImageBehavior = false;
            this.mList.View = System.Windows.Forms.View.Details;
            this.mList.SelectedIndexChanged += new System.EventHandler(this.mList_SelectedIndexChanged);
            // 
            // mNameColumn
            // 
            this.mNameColumn.Text = "Name";
            this.mNameColumn.Width = 149;
            // 
            // mDescriptionColumn
            // 
            this.mDescriptionColumn.Text = "Description";
            this.mDescriptionColumn.Width = 191;
            // 
            // frmReconcile
            // 
            this.AcceptButton = this.mOKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mCancelButton;
            this.ClientSize = new System.Drawing.Size(372, 206);
            this.Controls.Add(this.mList);
            this.Controls.Add(this.mShowDetailsButton);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mOKButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmReconcile";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Synchronize Changes";
            this.ResumeLayout(false);
        }
		#endregion

		internal frmReconcile ()
		{
			InitializeComponent();
		}

		internal void Initialize(IDictionary<Key, Reconciliation> reconciliations, 
                      ENCConnection connection,
                      ENCCollections offlineCollections)
		{
			this.mReconciliations = reconciliations;
            this.mConnection = connection;
            this.mOfflineCollections = offlineCollections;

			ListViewItem li;
            // Each row keeps its Reconciliation in Tag, which the other handlers cast back; row
            // order follows the dictionary's enumeration order.
            foreach(Reconciliation rec in reconciliations.Values)
			{
				li = new ListViewItem(rec.Name);
				li.Tag = rec;
				li.SubItems.Add(rec.Description);
                mList.Items.Add(li);
			}
			// With entries, the first row is selected so Show Details works at once; with an empty
			// dictionary the button starts disabled.
			if(mReconciliations.Count > 0)
			{
				this.mShowDetailsButton.Enabled = true;
                this.mList.Items[0].Selected = true;
			}
			else
				this.mShowDetailsButton.Enabled = false;		
		}


        /// <summary>
        /// The offline connection may rewrite the Description of the tagged objects, so the loop
        /// copies any changed text into the Description column (SubItems[1]).
        /// </summary>
        internal void MarkIrreconcilableChanges(Reconciliation rec, IDictionary<Key, Reconciliation> reconciliations)
        {
            mConnection.OfflineConnection.MarkIrreconcilableChanges(rec, reconciliations);
            foreach (ListViewItem li in mList.Items)
            {
                if (li.SubItems[1].Text != ((Reconciliation)li.Tag).Description)
                    li.SubItems[1].Text = ((Reconciliation)li.Tag).Description;
            }
        }

        private void mList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is false, so at most one row is selected; the button is disabled
            // whenever the selection is cleared.
            mShowDetailsButton.Enabled = (mList.SelectedItems.Count > 0);
        }


        private void ShowNewCollectionDetails(ListViewItem li)
        {
            frmNewCollection frmNewColl = new frmNewCollection();
            OfflineDocument offDoc;
            Reconciliation rec = (Reconciliation)li.Tag;
            try
            {
                offDoc = new OfflineDocument(mConnection, rec.OfflineData);

                this.mConnection.InitializeFormControlIcon(frmNewColl);

                frmNewColl.Initialize(offDoc.SectionSet);
                // For example, Description "New Collection" and Name "Notes" give the title New
                // Collection "Notes"; other descriptions get the irreconcilable title.
                if(rec.Description.StartsWith("New "))
                    frmNewColl.Text = string.Format("{0} \"{1}\"", rec.Description, rec.Name);
                else
                    frmNewColl.Text = string.Format("Irreconcilable New Collection \"{0}\"", rec.Name);
                // Ignore drops the entry by OfflineKey from the dictionary and the list, then
                // re-marks the remaining reconciliations against the shrunken dictionary.
                if(frmNewColl.ShowDialog() == DialogResult.Ignore)
                {
                    mReconciliations.Remove(rec.OfflineKey);
                    mList.Items.Remove(li);
                    mConnection.OfflineConnection.MarkIrreconcilableChanges(rec, mReconciliations);
                }
            }
            finally
            {
                // ShowDialog does not dispose a modal form on close, so the finally disposes it
                // even if setup or the dialog throws.
                frmNewColl.Dispose();
            }
        }
        private void ShowChangedCollectionDetails
            (ListViewItem li)
        {
            frmChangedCollection frmChangedColl = new frmChangedCollection();
            Reconciliation rec = (Reconciliation)li.Tag;
            try
            {
                this.mConnection.InitializeFormControlIcon(frmChangedColl);

                frmChangedColl.Initialize(mConnection, rec.dataNode, rec.OfflineData, rec.ChangeDescriptions);
                frmChangedColl.MaximizeBox = true;
                // Only the exact text "Content Changed" gets the plain title; the click handler
                // also routes "Irreconcilable Changes" here.
                if (rec.Description == "Content Changed")
                    frmChangedColl.Text = string.Format("Changes to \"{0}\"", rec.Name);
                else
                    frmChangedColl.Text = string.Format("Irreconcilable Changes to \"{0}\"", rec.Name);
                if(frmChangedColl.ShowDialog() == DialogResult.Ignore)
                {
                    // Ignore removes the entry, reverts it in the offline store, then discards
                    // in-memory changes on the collection looked up by rec.Key, when collections
                    // were supplied.
                    mReconciliations.Remove(rec.OfflineKey);
                    mList.Items.Remove(li);
                    // Revert the changes in offline DB
                    this.mConnection.OfflineConnection.RevertCollection(rec);
                    // Revert the changes in offline collection.
                    if (this.mOfflineCollections != null)
                    {
                        ((ENCCollection)(this.mOfflineCollections[rec.Key])).DiscardChanges();
                    }
                }
            }
            finally
            {
                frmChangedColl.Dispose();
            }
        }

        private void mShowDetailsButton_Click(object sender, EventArgs e)
        {
            if(mList.SelectedItems.Count == 0)
                return;

            try
            {
                Reconciliation rec = (Reconciliation)mList.SelectedItems[0].Tag;
                // Routing uses exact string matches; every other description goes to the
                // new-collection dialog.
                if(rec.Description == "Content Changed" ||
                    rec.Description == "Irreconcilable Changes")
                    ShowChangedCollectionDetails(mList.SelectedItems[0]);
                else
                    ShowNewCollectionDetails(mList.SelectedItems[0]);
            }
            catch(Exception ex)
            {
                // Exceptions from either detail dialog are reported here instead of propagating,
                // so this dialog stays open.
                ErrorReport.Show(ex, "Error Showing Details", this.mConnection);
            }
        }
	}
}
