/*
 * Edits one ENCState: Initialize copies the state's values into the controls, and ValidateData
 * writes them back and saves. Initialize must run before ValidateData, because mState is set only
 * there.
 */
using System.Windows.Forms;


namespace LanveTec.ENFramework.Client
{
	internal partial class StateCtl : UserControl, LanveTec.Controls.IManagedControl
	{
		#region LanveTec.Controls.IManagedControl implementation

		void LanveTec.Controls.IManagedControl.ValidateData()
		{
			// The combo box index is cast straight to AnnotationLevel, so the order of items in
			// the designer must match the enum values.
			this.mState.ExistingAnnotationLevel = (AnnotationLevel)this.mExistingLevelBox.SelectedIndex;
			this.mState.NewAnnotationLevel = (AnnotationLevel)this.mNewLevelBox.SelectedIndex;
			// Having no selection, or selecting the item at index 0, clears the icon name.
			if (this.mIconNameListBox.SelectedIndices.Count == 0 || this.mIconNameListBox.SelectedIndices[0] == 0)
			{
				this.mState.IconName = "";
			}
			else
			{
				// Each image item was added with its key as its Name, so Name yields the image
				// key.
				this.mState.IconName = this.mIconNameListBox.SelectedItems[0].Name;
			}
			this.mState.CanWriterGrantRead = this.canWriterGrantReadCheckBox.Checked;
			this.mState.Save();
		}

		void LanveTec.Controls.IManagedControl.Properties()
		{
		}

		#endregion

		#region data members

		ENCState mState;

		public StateCtl()
			: base()
		{
			InitializeComponent();
		}
		#endregion

		#region manipulation

		CollectionImageList mCollectionImageList = new CollectionImageList();

		internal void Initialize(ENCState state)
		{
			this.mState = state;
			this.mExistingLevelBox.SelectedIndex = (int)state.ExistingAnnotationLevel;
			this.mNewLevelBox.SelectedIndex = (int)state.NewAnnotationLevel;
			this.mCollectionImageList.ResetListImages(state.Connection);
			this.mIconNameListBox.SmallImageList = this.mCollectionImageList.ImageList;
			this.mIconNameListBox.Items.Add("[None]");
			foreach (string key in this.mCollectionImageList.ImageNames)
			{
				this.mIconNameListBox.Items.Add(key, key, this.mCollectionImageList.GetCollectionImageIndex(key));
			}
			this.mIconNameListBox.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
			ListViewItem item;
			// ContainsKey matches an item's Name, and the "[None]" item has none, so an empty or
			// unknown icon name falls back to the item at index 0.
			if (this.mIconNameListBox.Items.ContainsKey(state.IconName))
				item = this.mIconNameListBox.Items[state.IconName];
			else
				item = this.mIconNameListBox.Items[0];
			item.Selected = true;
			item.EnsureVisible();
			this.canWriterGrantReadCheckBox.Checked = this.mState.CanWriterGrantRead;
		}

		#endregion

		private void mIconNameListBox_Layout(object sender, LayoutEventArgs e)
		{
			if (!this.mIconNameListBox.Visible && this.mIconNameListBox.SelectedItems.Count == 1)
				this.mIconNameListBox.EnsureVisible(0);
		}

	}
}
