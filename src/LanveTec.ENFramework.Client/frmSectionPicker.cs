/*
 * Modal picker dialog that shows a connection's tree and lets the user choose a section or, with
 * sections hidden, a collection. Initialize configures the tree and the OK button. Each selection
 * change re-checks, through the optional filter, whether OK may be enabled, and copies the view's
 * current selection into fields. Callers read those fields, such as SelectedSection or
 * SelectedPath, after the dialog closes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	internal class frmSectionPicker : System.Windows.Forms.Form
	{
		#region "Local variables"
		private System.ComponentModel.IContainer components = null;
		private Button mOKButton;
		private Button mCancelButton;
		private ConnectionView mConnectionView;
		#endregion

		#region "Constructor and destructor"
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// OK and Cancel set DialogResult, which closes the dialog when it is shown modally.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSectionPicker));
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.mConnectionView = new LanveTec.ENFramework.Client.ConnectionView();
			base.SuspendLayout();
			// 
			// mOKButton
			// 
			this.mOKButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.Location = new System.Drawing.Point( 0x1ed, 0x1b6 );
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Size = new System.Drawing.Size( 80, 25 );
			this.mOKButton.TabIndex = 0;
			this.mOKButton.Text = "OK";
			this.mOKButton.UseVisualStyleBackColor = true;
			// 
			// mCancelButton
			// 
			this.mCancelButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.Location = new System.Drawing.Point( 0x243, 0x1b6 );
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Size = new System.Drawing.Size( 80, 25 );
			this.mCancelButton.TabIndex = 1;
			this.mCancelButton.Text = "Cancel";
			this.mCancelButton.UseVisualStyleBackColor = true;
			// 
			// mConnectionView
			// 
			this.mConnectionView.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.mConnectionView.CollectionsVisible = false;
			this.mConnectionView.Connection = null;
			this.mConnectionView.CurrentTaskReference = null;
			this.mConnectionView.HelpFile = "E-Notebook Guide.chm";
			this.mConnectionView.HistoryVisible = false;
			this.mConnectionView.Location = new System.Drawing.Point( 0, 0 );
			this.mConnectionView.Name = "mConnectionView";
			this.mConnectionView.ReadOnly = true;
			this.mConnectionView.ReadOnlyCollectionContents = true;
			this.mConnectionView.RootCollection = null;
			this.mConnectionView.SectionsVisible = true;
			this.mConnectionView.SelectedCollection = null;
			this.mConnectionView.SelectedPath = null;
			this.mConnectionView.SelectedSection = null;
			this.mConnectionView.Size = new System.Drawing.Size( 0x2a0, 0x1a9 );
			this.mConnectionView.TabIndex = 2;
			this.mConnectionView.ToolBarVisible = true;
			this.mConnectionView.SelectionChanged += new System.EventHandler( this.mConnectionView_SelectionChanged );
			// 
			// frmSectionPicker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(671, 475);
			this.Controls.Add( this.mConnectionView );
			this.Controls.Add( this.mCancelButton );
			this.Controls.Add( this.mOKButton );
			this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
			this.MinimizeBox = false;
			this.Name = "frmSectionPicker";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Form1";
			this.Activated += new System.EventHandler( this.frmSectionPicker_Activated );
			base.ResumeLayout( false );

		}

		public frmSectionPicker()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}
		#endregion

		#region "Local variables"
		private IConnection mConnection;
		private IENPickSectionFilter mSectionFilter;
		private IENPickCollectionFilter mCollectionFilter;
		private ISection mSelectedSection;
		private ICollection mSelectedCollection;
		private ICollection mRootCollection;
		private IENObject mSelectedObject;
		private string mSelectedPath;
		#endregion

		#region "Properties"
		internal IConnection Connection
		{
			get { return mConnection; }
		}

		internal IENPickSectionFilter SectionFilter
		{
			get { return mSectionFilter; }
			set { mSectionFilter = value; }
		}

		internal IENPickCollectionFilter CollectionFilter
		{
			get { return mCollectionFilter; }
			set { mCollectionFilter = value; }
		}

		internal ISection SelectedSection
		{
			get { return mSelectedSection; }
		}

		internal ICollection SelectedCollection
		{
			get { return mSelectedCollection; }
		}

		internal ICollection RootCollection
		{
			get { return mRootCollection; }
		}

		internal IENObject SelectedObject
		{
			get { return mSelectedObject; }
		}

		internal string SelectedPath
		{
			get { return mSelectedPath; }
		}

		internal IReference CurrentTaskReference
		{
			get { return mConnectionView.CurrentTaskReference; }
		}
		#endregion

		#region "Events"
		/// <summary>
		/// OK is enabled only for a non-null selection that passes the filter for the current mode.
		/// A missing filter accepts everything, and a filter that throws disables OK.
		/// </summary>
		private void mConnectionView_SelectionChanged( object sender, EventArgs e )
		{
			if( mConnection != null )
				mConnection.WriteLogStream("==>> Framework: frmSectionPicker.mConnectionView_SelectionChanged: Selection Changed");
			if (mConnectionView.SectionsVisible)
			{
				ISection section = mConnectionView.SelectedSection;
				if (section == null)
					mOKButton.Enabled = false;
				else
				{
					if ( mSectionFilter == null )
						mOKButton.Enabled = true;
					else
					{
						try
						{
							mOKButton.Enabled = mSectionFilter.CanPick( section );
						}
						catch
						{
							mOKButton.Enabled = false;
						}
					}
				}
			}
			else
			{
				ICollection collection = mConnectionView.SelectedCollection;
				if ( collection == null )
					mOKButton.Enabled = false;
				else
				{
					if ( mCollectionFilter == null )
						mOKButton.Enabled = true;
					else
					{
						try
						{
							mOKButton.Enabled = mCollectionFilter.CanPick( collection );
						}
						catch
						{
							mOKButton.Enabled = false;
						}
					}
				}
			}
			// The snapshot is taken on every change, so the properties hold the last selection
			// when the dialog closes.
			mSelectedCollection = mConnectionView.SelectedCollection;
			mSelectedSection = mConnectionView.SelectedSection;
			mRootCollection = mConnectionView.RootCollection;
			mSelectedObject = mConnectionView.SelectedObject;
			mSelectedPath = mConnectionView.SelectedPath;
		}

		/// <summary>
		/// Re-running the check on activation sets the OK state for the initial selection,
		/// including filters assigned after Initialize.
		/// </summary>
		private void frmSectionPicker_Activated( object sender, EventArgs e )
		{
			mConnectionView_SelectionChanged( sender, e );
		}
		#endregion

		#region "Methods"
		/// <summary>
		/// Call this before showing the dialog. The connection and rootCollection arguments are
		/// cast to ENCConnection and ENCCollection.
		/// </summary>
		internal void Initialize(
			IConnection connection,
			ICollection rootCollection,
			string nodePathPrefix,
			string OKText,
			bool showSections,
			bool readOnlyCollections,
			bool readOnlyCollectionContents,
			IReference currentTaskReference,
			string selectedPath )
		{
			mConnection = connection;
			mConnectionView.SectionsVisible = showSections;
			if ( !showSections )
				mConnectionView.HistoryVisible = false;
			mConnectionView.Initialize( (ENCConnection)connection, (ENCCollection)rootCollection, nodePathPrefix );
			// An unusable selectedPath is ignored, and the view keeps its default selection.
			if ( selectedPath != null && selectedPath.Length > 0 )
			{
				try
				{
					mConnectionView.SelectedPath = selectedPath;
				}
				catch
				{
				}
			}
			mConnectionView.CurrentTaskReference = currentTaskReference;
			mConnectionView.ReadOnly = readOnlyCollections;
			mConnectionView.ReadOnlyCollectionContents = readOnlyCollectionContents;
			// The width is the view's preferred width plus the window border, taken as the outer
			// width minus the client width.
			this.Width = mConnectionView.PreferredSize.Width + (this.Bounds.Width - this.ClientRectangle.Width);
			mOKButton.Text = OKText;
		}
		#endregion
	}
}
