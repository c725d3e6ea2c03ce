using System;
using System.Collections;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Lets the user pick one or more items from a list of objects, shown by their ToString text.
	/// </summary>
	internal partial class PickerForm : Form
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PickerForm"/> class.
		/// </summary>
		public PickerForm()
		{
			InitializeComponent();
			CheckEnabled();
		}

		/// <summary>
		/// Adds an item to the list.
		/// </summary>
		/// <param name="item">the item to offer</param>
		internal void Add(object item)
		{
			mListBox.Items.Add(item);
			if (mListBox.SelectedIndex < 0 && mListBox.SelectionMode == SelectionMode.One)
			{
				mListBox.SelectedIndex = 0;
			}
			CheckEnabled();
		}

		/// <summary>
		/// Gets or sets whether the items are listed in alphabetical order.
		/// </summary>
		internal bool Sorted
		{
			get { return mListBox.Sorted; }
			set { mListBox.Sorted = value; }
		}

		/// <summary>
		/// Gets or sets the text of the button that accepts the selection.
		/// </summary>
		internal string OkButtonText
		{
			get { return mOKButton.Text; }
			set { mOKButton.Text = value; }
		}

		/// <summary>
		/// Gets or sets whether one or several items can be selected.
		/// </summary>
		internal SelectionMode SelectionMode
		{
			get { return mListBox.SelectionMode; }
			set { mListBox.SelectionMode = value; }
		}

		/// <summary>
		/// Gets the selected item, or null.
		/// </summary>
		internal object SelectedItem
		{
			get { return mListBox.SelectedItem; }
		}

		/// <summary>
		/// Gets the selected items.
		/// </summary>
		internal IList SelectedItems
		{
			get { return mListBox.SelectedItems; }
		}

		private void CheckEnabled()
		{
			mOKButton.Enabled = mListBox.SelectedItems.Count > 0;
		}

		private void mListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			CheckEnabled();
		}

		private void mListBox_DoubleClick(object sender, EventArgs e)
		{
			if (mListBox.SelectedItems.Count > 0)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}
	}
}
