/*
 * Window that lists the connection's open sessions and lets the user end any of them except the
 * current one. Initialize stores the connection and fills the grid once, tagging each row with its
 * ENCSession. Selection changes re-evaluate whether End Session is enabled, and ending a session
 * closes it and removes its row. Initialize must be called before the form is used, since every
 * handler reads the connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	internal class frmSessionManager : Form
	{
		private IConnection mConnection;
		private System.ComponentModel.IContainer components = null;
		private DataGridView mGrid;
		private Button mEndSessionButton;
		private DataGridViewTextBoxColumn mUserColumn;
		private DataGridViewTextBoxColumn mSessionColumn;
		private DataGridViewTextBoxColumn mStartTimeColumn;

		#region Constructors

		public frmSessionManager()
		{
			InitializeComponent();
		}

		#endregion

		#region Public Methods

		internal void Initialize(IConnection connection)
		{
			this.mConnection = connection;
			RefreshGrid();
		}

		#endregion

		#region Private Methods

    private void RefreshGrid()
    {
      // An empty list is taken to mean the user lacks rights to manage sessions, so an exception
      // is raised instead of showing an empty grid. This also guarantees that row 0 exists for the
      // selection below.
      IList<ENCSession> sessions = ((ENCConnection)mConnection).OpenSessions;
      if (sessions.Count == 0)
        throw new FrameworkException("you do not have permission to manage sessions");

      foreach (ENCSession session in sessions)
      {
        object[] cells = new object[mGrid.ColumnCount];
        cells[0] = mConnection.People[session.OwnerKey].Name;
        // The current session's key is prefixed with "*" to mark it in the grid.
        cells[1] = (session.Key == mConnection.Session.Key ? "*" : "") + session.Key;
        cells[2] = session.StartTime.ToString();
        int row = mGrid.Rows.Add(cells);
        // The row's Tag holds the session so that the selection check and EndSession can reach it.
        mGrid.Rows[row].Tag = session;
      }
      mGrid.Rows[0].Selected = true;
      CheckEndSessionEnabled();
    }

		/// <summary>
		/// Disables the button when nothing is selected or when the selection includes the current
		/// session, so the user cannot end their own session here.
		/// </summary>
		private void CheckEndSessionEnabled()
		{
			if (mGrid.SelectedRows.Count == 0)
			{
				mEndSessionButton.Enabled = false;
				return;
			}
			foreach (DataGridViewRow row in mGrid.SelectedRows)
			{
				if (((ISession)row.Tag).Key == mConnection.Session.Key)
				{
					mEndSessionButton.Enabled = false;
					return;
				}
			}
			mEndSessionButton.Enabled = true;
		}

		#endregion

		private void mGrid_SelectionChanged(object sender, EventArgs e)
		{
			CheckEndSessionEnabled();
		}

		private void mEndSessionButton_Click(object sender, EventArgs e)
		{
			mConnection.WriteLogStream("==>> Framework: frmSessionManager.mEndSessionButton_Click: End Session Button Clicked");
			try
			{
				if (mGrid.SelectedRows.Count > 1)
				{
          if (MessageBox.Show("Are you sure you want to end the selected sessions?", "Confirm End Sessions", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						Application.UseWaitCursor = true;
						// Iterates from the end because removing a row also removes it from
						// SelectedRows, which shifts the later indexes.
						for (int i = mGrid.SelectedRows.Count - 1; i >= 0 ; i--)
						{
							EndSession(mGrid.SelectedRows[i]);
						}
					}
				}
				else
				{
					// The single-selection path relies on the button being enabled only when at
					// least one row is selected.
					ENCSession session = (ENCSession)mGrid.SelectedRows[0].Tag;
          if (MessageBox.Show("Are you sure you want to end " + session.Description() + " of " + mConnection.People[session.OwnerKey].Name + "?",
						"Confirm End Session", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						Application.UseWaitCursor = true;
						EndSession(mGrid.SelectedRows[0]);
					}
				}
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Ending Session", mConnection);
			}
			finally
			{
				// Clears the wait cursor whether ending succeeded, failed or was cancelled.
				Application.UseWaitCursor = false;
			}
		}

    /// <summary>
    /// Closes the session before removing its row, so a failed Close leaves the row in the grid and
    /// the error reaches the report in the click handler.
    /// </summary>
    private void EndSession(DataGridViewRow row)
    {
      ENCSession session = (ENCSession)row.Tag;
      session.Close();
      mGrid.Rows.Remove(row);
    }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle rowHeaderStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSessionManager));
			this.mGrid = new System.Windows.Forms.DataGridView();
			this.mUserColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.mSessionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.mStartTimeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.mEndSessionButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.mGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// mGrid
			// 
			this.mGrid.AllowUserToAddRows = false;
			this.mGrid.AllowUserToDeleteRows = false;
			this.mGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
			this.mGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
			this.mGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.mGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.mGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
						this.mUserColumn,
						this.mSessionColumn,
						this.mStartTimeColumn});
			this.mGrid.Location = new System.Drawing.Point(12, 12);
			this.mGrid.Name = "mGrid";
			rowHeaderStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			rowHeaderStyle.BackColor = System.Drawing.SystemColors.Control;
			rowHeaderStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			rowHeaderStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			rowHeaderStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			rowHeaderStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			rowHeaderStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.mGrid.RowHeadersDefaultCellStyle = rowHeaderStyle;
			this.mGrid.RowHeadersVisible = false;
			this.mGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
			this.mGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.mGrid.Size = new System.Drawing.Size(323, 191);
			this.mGrid.TabIndex = 0;
			this.mGrid.SelectionChanged += new System.EventHandler(this.mGrid_SelectionChanged);
			// 
			// mUserColumn
			// 
			this.mUserColumn.HeaderText = "User";
			this.mUserColumn.Name = "mUserColumn";
			this.mUserColumn.ReadOnly = true;
			this.mUserColumn.Width = 54;
			// 
			// mSessionColumn
			// 
			this.mSessionColumn.HeaderText = "Session #";
			this.mSessionColumn.Name = "mSessionColumn";
			this.mSessionColumn.ReadOnly = true;
			this.mSessionColumn.Width = 79;
			// 
			// mStartTimeColumn
			// 
			this.mStartTimeColumn.HeaderText = "Start Time";
			this.mStartTimeColumn.Name = "mStartTimeColumn";
			this.mStartTimeColumn.ReadOnly = true;
			this.mStartTimeColumn.Width = 80;
			// 
			// mEndSessionButton
			// 
			this.mEndSessionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mEndSessionButton.Location = new System.Drawing.Point(255, 209);
			this.mEndSessionButton.Name = "mEndSessionButton";
			this.mEndSessionButton.Size = new System.Drawing.Size(80, 25);
			this.mEndSessionButton.TabIndex = 1;
			this.mEndSessionButton.Text = "End Session";
			this.mEndSessionButton.UseVisualStyleBackColor = true;
			this.mEndSessionButton.Click += new System.EventHandler(this.mEndSessionButton_Click);
			// 
			// frmSessionManager
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(347, 246);
			this.Controls.Add(this.mEndSessionButton);
			this.Controls.Add(this.mGrid);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.Name = "frmSessionManager";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Session Manager";
			((System.ComponentModel.ISupportInitialize)(this.mGrid)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
