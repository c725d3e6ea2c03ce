/*
 * A settings page that loads system-wide parameters from an ENCConnection into check boxes, text
 * boxes, two icon pickers and a color swatch, then writes each edit back with SetParameterValue.
 * Initialize must run first: it stores the connection, fills every control and gives the text
 * boxes and pickers a Tag holding their parameter name. The check boxes get their Tag from
 * InitializeComponent. The event handlers use the sender's Tag as the key, and most skip the write
 * when the value already matches the stored one. Icons are stored as base64 text and colors as a
 * known name or "R,G,B".
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	internal class SystemOptionsCtl : System.Windows.Forms.UserControl
	{
		public SystemOptionsCtl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Null until Initialize runs; the check box, text box and icon handlers then do nothing.
		/// </summary>
		ENCConnection mConnection;

		internal void Initialize(ENCConnection connection)
		{
			// Assigned before the check boxes are set, so any Checked change below raises
			// parameterCheckBox_CheckedChanged and stores the value straight back.
			mConnection = connection;

			string parameterValue;
			parameterValue = connection.GetParameterValue("Persist SelectedPath");
			// Persist options count as off when the parameter is empty.
			this.mPersistSelectedPathCheckBox.Checked = (parameterValue.Length > 0) && ENXmlConvert.ToBoolean(parameterValue);
			parameterValue = connection.GetParameterValue("Persist ShowCollections");
			this.mPersistShowCollectionsCheckBox.Checked = (parameterValue.Length > 0) && ENXmlConvert.ToBoolean(parameterValue);

			parameterValue = connection.GetParameterValue("Allow Discard Changes");
			// Allow options count as on when the parameter is empty, so an empty value here turns
			// the box on and its handler stores "true".
			this.mAllowDiscardChangesCheckBox.Checked = (parameterValue.Length == 0) || ENXmlConvert.ToBoolean(parameterValue); 
			parameterValue = connection.GetParameterValue("Allow Work Offline When Connected");
			this.mAllowWorkOfflineConnectedCheckBox.Checked = (parameterValue.Length == 0) || ENXmlConvert.ToBoolean(parameterValue); 

			parameterValue = connection.GetParameterValue("database description");
			this.mProductTitleTextBox.Text = parameterValue;
			// The Tag is the key that parameterTextBox_Validating and CheckSaveChanges read and
			// write.
			this.mProductTitleTextBox.Tag = "database description";

			parameterValue = connection.GetParameterValue("Product Name"); 
			this.mProductNameTextBox.Text = parameterValue;
			this.mProductNameTextBox.Tag = "Product Name";

			parameterValue = connection.GetParameterValue("Product Description");
			this.mProductDescriptionTextBox.Text = parameterValue;
			this.mProductDescriptionTextBox.Tag = "Product Description";

			mProductIconPicker.Connection = connection;
			mProductControlIconPicker.Connection = connection;

			parameterValue = connection.GetParameterValue("Product Icon"); 
			if(parameterValue.Length > 0)
			{
				// Runs only when a value is stored; an empty value leaves the picker's current
				// icon in place.
				this.mProductIconPicker.Icon = new Icon(new MemoryStream(Convert.FromBase64String(parameterValue)));
			}
			this.mProductIconPicker.Tag = "Product Icon";

			parameterValue = connection.GetParameterValue("Product Control Icon"); 
			if(parameterValue.Length > 0)
			{
				this.mProductControlIconPicker.Icon = new Icon(new MemoryStream(Convert.FromBase64String(parameterValue)));
			}
			this.mProductControlIconPicker.Tag = "Product Control Icon";

			// Empty or unparsable stored text shows as black.
			this.mProductColorBox.BackColor = ColorFromString(connection.GetParameterValue("Product Color"));
		}

		private void parameterCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// Shared by all four check boxes; the designer sets each Tag to its parameter name,
			// and XmlConvert writes the state as "true" or "false".
			CheckBox parameterSender = (CheckBox) sender;
			try
			{
				if(mConnection != null)
					mConnection.SetParameterValue((string) parameterSender.Tag, XmlConvert.ToString(parameterSender.Checked));
			}
			catch(Exception error)
			{
				// Errors are shown to the user rather than rethrown, so the box keeps its new
				// state.
				ErrorReport.Show(error, "Error Setting Parameter", mConnection);
			}		
		}

		/// <summary>
		/// A focused text box has not yet raised Validating, so this writes its text now if it
		/// differs from the stored value. It returns with no write when none of the three has
		/// focus, and it has no catch, so errors reach the caller.
		/// </summary>
		public void CheckSaveChanges()
		{
			TextBox changedTextBox;
			if(mProductDescriptionTextBox.Focused)
				changedTextBox = mProductDescriptionTextBox;
			else if(mProductNameTextBox.Focused)
				changedTextBox = mProductNameTextBox;
			else if(mProductTitleTextBox.Focused)
				changedTextBox = mProductTitleTextBox;
			else 
				return;

			if(mConnection != null
			&& changedTextBox.Text != mConnection.GetParameterValue((string) changedTextBox.Tag))
				mConnection.SetParameterValue((string) changedTextBox.Tag, changedTextBox.Text);
		}
		/// <summary>
		/// e.Cancel is never set, so focus always moves on, even after a failed write.
		/// </summary>
		private void parameterTextBox_Validating(object sender, CancelEventArgs e)
		{
			TextBox parameterSender = (TextBox) sender;
			try
			{
				if(mConnection != null
				&& parameterSender.Text != mConnection.GetParameterValue((string) parameterSender.Tag))
					mConnection.SetParameterValue((string) parameterSender.Tag, parameterSender.Text);
			}
			catch(Exception error)
			{
				ErrorReport.Show(error, "Error Setting Parameter", mConnection);
			}		
		}

		private void parameterIconPicker_IconChanged(object sender, EventArgs e)
		{
			IconPickerCtl parameterSender = (IconPickerCtl) sender;
			try
			{
				if(mConnection != null)
				{
					// The icon is saved to memory and base64 encoded to match the form Initialize
					// decodes.
					MemoryStream memoryStream = new MemoryStream(0);
					parameterSender.Icon.Save(memoryStream);
					string iconString = Convert.ToBase64String(memoryStream.ToArray());
					// 3000 base64 characters hold 2250 bytes of icon data; the exception lands in
					// the catch below and is shown as an error.
					if(iconString.Length > 3000)
					{
						throw new InvalidOperationException("the icon is too large to be used in this context. Try removing images from the icon source and importing again");
					}

					if(iconString != mConnection.GetParameterValue((string) parameterSender.Tag))
						mConnection.SetParameterValue((string) parameterSender.Tag, iconString);
				}
			}
			catch(Exception error)
			{
				ErrorReport.Show(error, "Error Setting Icon", mConnection);
			}		
		}

		private void mProductColorBox_Click(object sender, System.EventArgs e)
		{
			// The dialog starts on the stored color, black if none is stored.
			string productColorString = mConnection.GetParameterValue("Product Color");
			Color productColor = ColorFromString(productColorString);

			mColorDialog.Color = productColor;

			mColorDialog.ShowDialog();

			// Color.Equals also tells named colors apart from plain ARGB values, so Red picked
			// against a stored "255,0,0" still counts as a change.
			if( ! mColorDialog.Color.Equals(productColor) )
			{
				string newProductColorString = ColorToString(mColorDialog.Color);

				mConnection.SetParameterValue("Product Color", newProductColorString);
				this.mProductColorBox.BackColor = mColorDialog.Color;
			}
		}


		/// <summary>
		/// Known colors are stored by name, for example "Red"; others become "R,G,B" text such as
		/// "12,34,56", with alpha dropped.
		/// </summary>
		internal static string ColorToString(Color c)
		{
			if(c.IsKnownColor)
				return c.Name;
			else
				return String.Format("{0},{1},{2}", c.R.ToString(), c.G.ToString(), c.B.ToString());
		}


		/// <summary>
		/// Reverses ColorToString and falls back to black: "12,34,56" gives that RGB color, while
		/// "", "12,34" or "300,0,0" give Black.
		/// </summary>
		internal static Color ColorFromString(string s)
		{
			Color returnColor = Color.Black;
			if(s.Length > 0)
			{
				// FromName on an unknown name gives a color that is not known, so this tells names
				// apart from "R,G,B" text.
				if(Color.FromName(s).IsKnownColor)
					returnColor = Color.FromName(s);
				else
				{
					char[] delim = new[]{','};

					string[] array = s.Split(delim);

                    int red,green,blue;
					if(array.Length == 3
					&& int.TryParse(array[0], out red) && int.TryParse(array[1], out green) && int.TryParse(array[2], out blue)
					&& red >= 0 && red <= 255 && green >= 0 && green <= 255 && blue >= 0 && blue <= 255)
						returnColor = Color.FromArgb(red, green, blue);
				}
			}

			return returnColor;
		}

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.rememberFrame = new System.Windows.Forms.GroupBox();
            this.mPersistShowCollectionsCheckBox = new System.Windows.Forms.CheckBox();
            this.mPersistSelectedPathCheckBox = new System.Windows.Forms.CheckBox();
            this.allowFrame = new System.Windows.Forms.GroupBox();
            this.mAllowDiscardChangesCheckBox = new System.Windows.Forms.CheckBox();
            this.mAllowWorkOfflineConnectedCheckBox = new System.Windows.Forms.CheckBox();
            this.productInfoFrame = new System.Windows.Forms.GroupBox();
            this.mProductColorBox = new System.Windows.Forms.PictureBox();
            this.mProductColorLabel = new System.Windows.Forms.Label();
            this.mProductControlIconPicker = new LanveTec.ENFramework.Client.IconPickerCtl();
            this.mProductControlIconLabel = new System.Windows.Forms.Label();
            this.mProductIconPicker = new LanveTec.ENFramework.Client.IconPickerCtl();
            this.mProductIconLabel = new System.Windows.Forms.Label();
            this.mProductTitleTextBox = new System.Windows.Forms.TextBox();
            this.mProductTitleLabel = new System.Windows.Forms.Label();
            this.mProductDescriptionTextBox = new System.Windows.Forms.TextBox();
            this.mProductDescriptionLabel = new System.Windows.Forms.Label();
            this.mProductNameTextBox = new System.Windows.Forms.TextBox();
            this.mProductNameLabel = new System.Windows.Forms.Label();
            this.mColorDialog = new System.Windows.Forms.ColorDialog();
            this.rememberFrame.SuspendLayout();
            this.allowFrame.SuspendLayout();
            this.productInfoFrame.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mProductColorBox)).BeginInit();
            this.SuspendLayout();
            // 
            // rememberFrame
            // 
            this.rememberFrame.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.rememberFrame.Controls.Add(this.mPersistShowCollectionsCheckBox);
            this.rememberFrame.Controls.Add(this.mPersistSelectedPathCheckBox);
            this.rememberFrame.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rememberFrame.Location = new System.Drawing.Point(8, 8);
            this.rememberFrame.Name = "rememberFrame";
            this.rememberFrame.Size = new System.Drawing.Size(479, 72);
            this.rememberFrame.TabIndex = 0;
            this.rememberFrame.TabStop = false;
            this.rememberFrame.Text = "From the Last Login, Remember...";
            // 
            // mPersistShowCollectionsCheckBox
            // 
            this.mPersistShowCollectionsCheckBox.AutoSize = true;
            this.mPersistShowCollectionsCheckBox.Location = new System.Drawing.Point(13, 47);
            this.mPersistShowCollectionsCheckBox.Name = "mPersistShowCollectionsCheckBox";
            this.mPersistShowCollectionsCheckBox.Size = new System.Drawing.Size(195, 17);
            this.mPersistShowCollectionsCheckBox.TabIndex = 1;
            this.mPersistShowCollectionsCheckBox.Tag = "Persist ShowCollections";
            this.mPersistShowCollectionsCheckBox.Text = "Whether or Not to Show Collections";
            this.mPersistShowCollectionsCheckBox.UseVisualStyleBackColor = true;
            this.mPersistShowCollectionsCheckBox.CheckedChanged += new System.EventHandler(this.parameterCheckBox_CheckedChanged);
            // 
            // mPersistSelectedPathCheckBox
            // 
            this.mPersistSelectedPathCheckBox.AutoSize = true;
            this.mPersistSelectedPathCheckBox.Location = new System.Drawing.Point(13, 22);
            this.mPersistSelectedPathCheckBox.Name = "mPersistSelectedPathCheckBox";
            this.mPersistSelectedPathCheckBox.Size = new System.Drawing.Size(139, 17);
            this.mPersistSelectedPathCheckBox.TabIndex = 0;
            this.mPersistSelectedPathCheckBox.Tag = "Persist SelectedPath";
            this.mPersistSelectedPathCheckBox.Text = "The Selected Collection";
            this.mPersistSelectedPathCheckBox.UseVisualStyleBackColor = true;
            this.mPersistSelectedPathCheckBox.CheckedChanged += new System.EventHandler(this.parameterCheckBox_CheckedChanged);
            // 
            // allowFrame
            // 
            this.allowFrame.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.allowFrame.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.allowFrame.Controls.Add(this.mAllowDiscardChangesCheckBox);
            this.allowFrame.Controls.Add(this.mAllowWorkOfflineConnectedCheckBox);
            this.allowFrame.ForeColor = System.Drawing.SystemColors.ControlText;
            this.allowFrame.Location = new System.Drawing.Point(8, 88);
            this.allowFrame.Name = "allowFrame";
            this.allowFrame.Size = new System.Drawing.Size(479, 72);
            this.allowFrame.TabIndex = 1;
            this.allowFrame.TabStop = false;
            this.allowFrame.Text = "Allow Users To...";
            // 
            // mAllowDiscardChangesCheckBox
            // 
            this.mAllowDiscardChangesCheckBox.AutoSize = true;
            this.mAllowDiscardChangesCheckBox.Location = new System.Drawing.Point(13, 47);
            this.mAllowDiscardChangesCheckBox.Name = "mAllowDiscardChangesCheckBox";
            this.mAllowDiscardChangesCheckBox.Size = new System.Drawing.Size(249, 17);
            this.mAllowDiscardChangesCheckBox.TabIndex = 1;
            this.mAllowDiscardChangesCheckBox.Tag = "Allow Discard Changes";
            this.mAllowDiscardChangesCheckBox.Text = "Discard Changes Made During Synchronization";
            this.mAllowDiscardChangesCheckBox.UseVisualStyleBackColor = true;
            this.mAllowDiscardChangesCheckBox.CheckedChanged += new System.EventHandler(this.parameterCheckBox_CheckedChanged);
            // 
            // mAllowWorkOfflineConnectedCheckBox
            // 
            this.mAllowWorkOfflineConnectedCheckBox.AutoSize = true;
            this.mAllowWorkOfflineConnectedCheckBox.Location = new System.Drawing.Point(13, 22);
            this.mAllowWorkOfflineConnectedCheckBox.Name = "mAllowWorkOfflineConnectedCheckBox";
            this.mAllowWorkOfflineConnectedCheckBox.Size = new System.Drawing.Size(251, 17);
            this.mAllowWorkOfflineConnectedCheckBox.TabIndex = 0;
            this.mAllowWorkOfflineConnectedCheckBox.Tag = "Allow Work Offline When Connected";
            this.mAllowWorkOfflineConnectedCheckBox.Text = "Work Offline While Connected To The Network";
            this.mAllowWorkOfflineConnectedCheckBox.UseVisualStyleBackColor = true;
            this.mAllowWorkOfflineConnectedCheckBox.CheckedChanged += new System.EventHandler(this.parameterCheckBox_CheckedChanged);
            // 
            // productInfoFrame
            // 
            this.productInfoFrame.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.productInfoFrame.Controls.Add(this.mProductColorBox);
            this.productInfoFrame.Controls.Add(this.mProductColorLabel);
            this.productInfoFrame.Controls.Add(this.mProductControlIconPicker);
            this.productInfoFrame.Controls.Add(this.mProductControlIconLabel);
            this.productInfoFrame.Controls.Add(this.mProductIconPicker);
            this.productInfoFrame.Controls.Add(this.mProductIconLabel);
            this.productInfoFrame.Controls.Add(this.mProductTitleTextBox);
            this.productInfoFrame.Controls.Add(this.mProductTitleLabel);
            this.productInfoFrame.Controls.Add(this.mProductDescriptionTextBox);
            this.productInfoFrame.Controls.Add(this.mProductDescriptionLabel);
            this.productInfoFrame.Controls.Add(this.mProductNameTextBox);
            this.productInfoFrame.Controls.Add(this.mProductNameLabel);
            this.productInfoFrame.Location = new System.Drawing.Point(12, 174);
            this.productInfoFrame.Name = "productInfoFrame";
            this.productInfoFrame.Size = new System.Drawing.Size(474, 245);
            this.productInfoFrame.TabIndex = 2;
            this.productInfoFrame.TabStop = false;
            this.productInfoFrame.Text = "Product Info";
            // 
            // mProductColorBox
            // 
            this.mProductColorBox.BackColor = System.Drawing.SystemColors.Window;
            this.mProductColorBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.mProductColorBox.Location = new System.Drawing.Point(115, 208);
            this.mProductColorBox.Name = "mProductColorBox";
            this.mProductColorBox.Size = new System.Drawing.Size(33, 24);
            this.mProductColorBox.TabIndex = 28;
            this.mProductColorBox.TabStop = false;
            this.mProductColorBox.Click += new System.EventHandler(this.mProductColorBox_Click);
            // 
            // mProductColorLabel
            // 
            this.mProductColorLabel.AutoSize = true;
            this.mProductColorLabel.Location = new System.Drawing.Point(35, 216);
            this.mProductColorLabel.Name = "mProductColorLabel";
            this.mProductColorLabel.Size = new System.Drawing.Size(74, 13);
            this.mProductColorLabel.TabIndex = 27;
            this.mProductColorLabel.Text = "Product Color:";
            this.mProductColorLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // mProductControlIconPicker
            // 
            this.mProductControlIconPicker.Connection = null;
            this.mProductControlIconPicker.Icon = null;
            this.mProductControlIconPicker.Location = new System.Drawing.Point(115, 153);
            this.mProductControlIconPicker.Name = "mProductControlIconPicker";
            this.mProductControlIconPicker.Size = new System.Drawing.Size(125, 48);
            this.mProductControlIconPicker.TabIndex = 26;
            this.mProductControlIconPicker.IconChanged += new System.EventHandler(this.parameterIconPicker_IconChanged);
            // 
            // mProductControlIconLabel
            // 
            this.mProductControlIconLabel.AutoSize = true;
            this.mProductControlIconLabel.Location = new System.Drawing.Point(2, 162);
            this.mProductControlIconLabel.Name = "mProductControlIconLabel";
            this.mProductControlIconLabel.Size = new System.Drawing.Size(107, 13);
            this.mProductControlIconLabel.TabIndex = 25;
            this.mProductControlIconLabel.Text = "Product Control Icon:";
            this.mProductControlIconLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // mProductIconPicker
            // 
            this.mProductIconPicker.Connection = null;
            this.mProductIconPicker.Icon = null;
            this.mProductIconPicker.Location = new System.Drawing.Point(115, 99);
            this.mProductIconPicker.Name = "mProductIconPicker";
            this.mProductIconPicker.Size = new System.Drawing.Size(125, 48);
            this.mProductIconPicker.TabIndex = 24;
            this.mProductIconPicker.IconChanged += new System.EventHandler(this.parameterIconPicker_IconChanged);
            // 
            // mProductIconLabel
            // 
            this.mProductIconLabel.AutoSize = true;
            this.mProductIconLabel.Location = new System.Drawing.Point(38, 108);
            this.mProductIconLabel.Name = "mProductIconLabel";
            this.mProductIconLabel.Size = new System.Drawing.Size(71, 13);
            this.mProductIconLabel.TabIndex = 6;
            this.mProductIconLabel.Text = "Product Icon:";
            this.mProductIconLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // mProductTitleTextBox
            // 
            this.mProductTitleTextBox.Location = new System.Drawing.Point(115, 73);
            this.mProductTitleTextBox.Name = "mProductTitleTextBox";
            this.mProductTitleTextBox.Size = new System.Drawing.Size(342, 20);
            this.mProductTitleTextBox.TabIndex = 5;
            this.mProductTitleTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.parameterTextBox_Validating);
            // 
            // mProductTitleLabel
            // 
            this.mProductTitleLabel.AutoSize = true;
            this.mProductTitleLabel.Location = new System.Drawing.Point(39, 76);
            this.mProductTitleLabel.Name = "mProductTitleLabel";
            this.mProductTitleLabel.Size = new System.Drawing.Size(70, 13);
            this.mProductTitleLabel.TabIndex = 4;
            this.mProductTitleLabel.Text = "Product Title:";
            this.mProductTitleLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // mProductDescriptionTextBox
            // 
            this.mProductDescriptionTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.mProductDescriptionTextBox.Location = new System.Drawing.Point(115, 46);
            this.mProductDescriptionTextBox.Name = "mProductDescriptionTextBox";
            this.mProductDescriptionTextBox.Size = new System.Drawing.Size(342, 20);
            this.mProductDescriptionTextBox.TabIndex = 3;
            this.mProductDescriptionTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.parameterTextBox_Validating);
            // 
            // mProductDescriptionLabel
            // 
            this.mProductDescriptionLabel.AutoSize = true;
            this.mProductDescriptionLabel.Location = new System.Drawing.Point(6, 49);
            this.mProductDescriptionLabel.Name = "mProductDescriptionLabel";
            this.mProductDescriptionLabel.Size = new System.Drawing.Size(103, 13);
            this.mProductDescriptionLabel.TabIndex = 2;
            this.mProductDescriptionLabel.Text = "Product Description:";
            this.mProductDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // mProductNameTextBox
            // 
            this.mProductNameTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.mProductNameTextBox.Location = new System.Drawing.Point(115, 20);
            this.mProductNameTextBox.Name = "mProductNameTextBox";
            this.mProductNameTextBox.Size = new System.Drawing.Size(342, 20);
            this.mProductNameTextBox.TabIndex = 1;
            this.mProductNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.parameterTextBox_Validating);
            // 
            // mProductNameLabel
            // 
            this.mProductNameLabel.AutoSize = true;
            this.mProductNameLabel.Location = new System.Drawing.Point(31, 23);
            this.mProductNameLabel.Name = "mProductNameLabel";
            this.mProductNameLabel.Size = new System.Drawing.Size(78, 13);
            this.mProductNameLabel.TabIndex = 0;
            this.mProductNameLabel.Text = "Product Name:";
            this.mProductNameLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // SystemOptionsCtl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.productInfoFrame);
            this.Controls.Add(this.allowFrame);
            this.Controls.Add(this.rememberFrame);
            this.Name = "SystemOptionsCtl";
            this.Size = new System.Drawing.Size(501, 435);
            this.rememberFrame.ResumeLayout(false);
            this.rememberFrame.PerformLayout();
            this.allowFrame.ResumeLayout(false);
            this.allowFrame.PerformLayout();
            this.productInfoFrame.ResumeLayout(false);
            this.productInfoFrame.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mProductColorBox)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		#region Windows Component Designer generated code
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox rememberFrame;
		private System.Windows.Forms.CheckBox mPersistShowCollectionsCheckBox;
		private System.Windows.Forms.CheckBox mPersistSelectedPathCheckBox;
		private System.Windows.Forms.GroupBox allowFrame;
		private System.Windows.Forms.CheckBox mAllowDiscardChangesCheckBox;
		private System.Windows.Forms.CheckBox mAllowWorkOfflineConnectedCheckBox;
		private System.Windows.Forms.GroupBox productInfoFrame;
		private System.Windows.Forms.TextBox mProductNameTextBox;
		private System.Windows.Forms.Label mProductNameLabel;
		private System.Windows.Forms.TextBox mProductDescriptionTextBox;
		private System.Windows.Forms.Label mProductDescriptionLabel;
		private System.Windows.Forms.Label mProductIconLabel;
		private System.Windows.Forms.TextBox mProductTitleTextBox;
		private System.Windows.Forms.Label mProductTitleLabel;
		private IconPickerCtl mProductControlIconPicker;
		private System.Windows.Forms.Label mProductControlIconLabel;
		private IconPickerCtl mProductIconPicker;
		private System.Windows.Forms.PictureBox mProductColorBox;
		private System.Windows.Forms.Label mProductColorLabel;
		private System.Windows.Forms.ColorDialog mColorDialog;
		#endregion

	}
}
