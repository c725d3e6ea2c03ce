using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Shows an icon and lets the user import another one from an icon file, or clear it.
	/// IconChanged is raised only when the user changes the icon; Saved tells whether the
	/// icon changed since it was set or since OnSaved was called.
	/// </summary>
	internal partial class IconPickerCtl : UserControl
	{
		private ENCConnection mConnection;
		private Icon mIcon;
		private bool mSaved = true;

		/// <summary>
		/// Occurs when the user imports or clears the icon.
		/// </summary>
		public event EventHandler IconChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="IconPickerCtl"/> class.
		/// </summary>
		public IconPickerCtl()
		{
			InitializeComponent();
			CheckEnabled();
		}

		/// <summary>
		/// Gets or sets the connection used to log and report errors.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal ENCConnection Connection
		{
			get { return mConnection; }
			set { mConnection = value; }
		}

		/// <summary>
		/// Gets or sets the icon shown. Setting it marks the icon as saved and does not raise IconChanged.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Icon Icon
		{
			get { return mIcon; }
			set
			{
				ShowIcon(value);
				mSaved = true;
			}
		}

		/// <summary>
		/// Gets whether the icon is unchanged since it was set or saved.
		/// </summary>
		[Browsable(false)]
		public bool Saved
		{
			get { return mSaved; }
		}

		/// <summary>
		/// Marks the current icon as saved.
		/// </summary>
		public void OnSaved()
		{
			mSaved = true;
		}

		private void ShowIcon(Icon icon)
		{
			mIcon = icon;
			Image oldImage = mPictureBox.Image;
			mPictureBox.Image = icon == null ? null : new Icon(icon, mPictureBox.Width, mPictureBox.Height).ToBitmap();
			if (oldImage != null)
			{
				oldImage.Dispose();
			}
			CheckEnabled();
		}

		private void CheckEnabled()
		{
			mClearButton.Enabled = this.Enabled && mIcon != null;
		}

		private void OnIconChanged()
		{
			mSaved = false;
			if (IconChanged != null)
			{
				IconChanged(this, EventArgs.Empty);
			}
		}

		private void mImportButton_Click(object sender, EventArgs e)
		{
			if (mConnection != null)
			{
				mConnection.WriteLogStream("==>> Framework: IconPickerCtl.mImportButton_Click: Import Icon Chosen");
			}
			try
			{
				if (mOpenFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					Icon newIcon;
					// read the whole file so that it is not kept open
					using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(mOpenFileDialog.FileName)))
					{
						newIcon = new Icon(stream);
					}
					ShowIcon(newIcon);
					OnIconChanged();
				}
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Importing Icon", mConnection);
			}
		}

		private void mClearButton_Click(object sender, EventArgs e)
		{
			if (mConnection != null)
			{
				mConnection.WriteLogStream("==>> Framework: IconPickerCtl.mClearButton_Click: Clear Icon Chosen");
			}
			try
			{
				ShowIcon(null);
				OnIconChanged();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Clearing Icon", mConnection);
			}
		}

		private void IconPickerCtl_EnabledChanged(object sender, EventArgs e)
		{
			CheckEnabled();
		}
	}
}
