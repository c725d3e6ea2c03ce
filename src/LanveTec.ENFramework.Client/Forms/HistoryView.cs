using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Lists the history of a collection: its versions and transitions, oldest first.
	/// Selecting an item with the mouse or the keyboard raises ActionSelected so that the
	/// owner can show the sections of that version; setting SelectedAction does not.
	/// </summary>
	public partial class HistoryView : UserControl
	{
		private ICollection mCollection;
		private int mSuppressSelectionEvents = 0;

		/// <summary>
		/// Occurs when the user selects an action of the history.
		/// </summary>
		public event EventHandler<ActionEventArgs> ActionSelected;

		/// <summary>
		/// Initializes a new instance of the <see cref="HistoryView"/> class.
		/// </summary>
		public HistoryView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the collection whose history is shown. Setting another collection loads its
		/// history when the collection is auditable and connected; null clears the list.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ICollection Collection
		{
			get { return mCollection; }
			set
			{
				if (value == mCollection)
				{
					return;
				}
				if (value == null)
				{
					Clear();
				}
				else
				{
					LoadHistory((ENCCollection)value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the selected action, or null. Setting it does not raise ActionSelected.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IAction SelectedAction
		{
			get
			{
				if (mListView.SelectedItems.Count == 0)
				{
					return null;
				}
				return (IAction)mListView.SelectedItems[0].Tag;
			}
			set
			{
				mSuppressSelectionEvents++;
				try
				{
					ListViewItem found = null;
					if (value != null)
					{
						foreach (ListViewItem item in mListView.Items)
						{
							if (item.Tag == value)
							{
								found = item;
								break;
							}
						}
					}
					foreach (ListViewItem item in mListView.SelectedItems)
					{
						if (item != found)
						{
							item.Selected = false;
						}
					}
					if (found != null)
					{
						found.Selected = true;
						found.Focused = true;
						found.EnsureVisible();
					}
				}
				finally
				{
					mSuppressSelectionEvents--;
				}
			}
		}

		/// <summary>
		/// Shows the history of a collection, selecting its latest action.
		/// </summary>
		/// <param name="collection">the collection whose history to show</param>
		public void LoadHistory(ENCCollection collection)
		{
			IAction selected = (collection == mCollection) ? this.SelectedAction : null;
			mCollection = collection;
			mSuppressSelectionEvents++;
			mListView.BeginUpdate();
			try
			{
				mListView.Items.Clear();
				if (collection != null && CanShowHistory(collection))
				{
					ENCActions actions = (ENCActions)collection.Actions;
					for (int i = 0; i < actions.Count; i++)
					{
						mListView.Items.Add(CreateItem(actions[i]));
					}
				}
			}
			finally
			{
				mListView.EndUpdate();
				mSuppressSelectionEvents--;
			}
			if (selected == null && mListView.Items.Count > 0)
			{
				selected = (IAction)mListView.Items[mListView.Items.Count - 1].Tag;
			}
			this.SelectedAction = selected;
		}

		/// <summary>
		/// Appends the actions added to the collection since its history was loaded, and selects the latest one.
		/// </summary>
		/// <param name="collection">the collection to which an action was added</param>
		public void ActionAdded(ENCCollection collection)
		{
			if (collection != mCollection || !CanShowHistory(collection))
			{
				return;
			}
			ENCActions actions = (ENCActions)collection.Actions;
			mSuppressSelectionEvents++;
			mListView.BeginUpdate();
			try
			{
				for (int i = mListView.Items.Count; i < actions.Count; i++)
				{
					mListView.Items.Add(CreateItem(actions[i]));
				}
			}
			finally
			{
				mListView.EndUpdate();
				mSuppressSelectionEvents--;
			}
			if (actions.Count > 0)
			{
				this.SelectedAction = actions[actions.Count - 1];
			}
		}

		/// <summary>
		/// Raises ActionSelected for the selected action, as if the user had selected it.
		/// </summary>
		public void ShowSelectedAction()
		{
			IAction action = this.SelectedAction;
			if (action != null)
			{
				mListView.SelectedItems[0].EnsureVisible();
				OnActionSelected(new ActionEventArgs(action));
			}
		}

		/// <summary>
		/// Empties the list and forgets the collection.
		/// </summary>
		public void Clear()
		{
			mSuppressSelectionEvents++;
			try
			{
				mListView.Items.Clear();
			}
			finally
			{
				mSuppressSelectionEvents--;
			}
			mCollection = null;
		}

		/// <summary>
		/// Raises the ActionSelected event.
		/// </summary>
		protected virtual void OnActionSelected(ActionEventArgs e)
		{
			if (ActionSelected != null)
			{
				ActionSelected(this, e);
			}
		}

		private static bool CanShowHistory(ENCCollection collection)
		{
			// the history is kept by the central database only
			return collection.IsAuditable && ((ENCConnection)collection.Connection).IsConnected;
		}

		private static ListViewItem CreateItem(IAction action)
		{
			ListViewItem item = new ListViewItem(action.ActionDate == null ? "" : action.ActionDate.LocalDate.ToString("g"));
			item.SubItems.Add(action.Verb);
			item.SubItems.Add(action.Annotation == null ? "" : action.Annotation);
			item.ToolTipText = action.ActionDate == null ? action.Verb : action.ActionDate.ToString();
			if (action is ITransition)
			{
				item.Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
			}
			item.Tag = action;
			return item;
		}

		private void mListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (mSuppressSelectionEvents == 0 && e.IsSelected)
			{
				OnActionSelected(new ActionEventArgs((IAction)e.Item.Tag));
			}
		}

		private void mListView_MouseDown(object sender, MouseEventArgs e)
		{
			// a right click selects the item under the mouse before the context menu opens
			if (e.Button == MouseButtons.Right)
			{
				ListViewItem item = mListView.GetItemAt(e.X, e.Y);
				if (item != null && !item.Selected)
				{
					item.Selected = true;
					item.Focused = true;
				}
			}
		}

		private void HistoryView_ContextMenuStripChanged(object sender, EventArgs e)
		{
			// the owner assigns the actions menu to this control; the list shows it
			mListView.ContextMenuStrip = this.ContextMenuStrip;
		}

		private void mListView_Resize(object sender, EventArgs e)
		{
			int width = mListView.ClientSize.Width - mDateColumn.Width - mActionColumn.Width;
			mAnnotationColumn.Width = Math.Max(60, width);
		}
	}
}
