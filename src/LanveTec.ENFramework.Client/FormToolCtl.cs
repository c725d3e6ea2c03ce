/*
 * Editing panel for a form tool's implementation name and enabled icon, plus a button that opens
 * the add-in's own property dialog. Initialize loads the tool's current values into the controls.
 * The icon is stored on the tool as a base64 string, and ValidateData copies the chosen
 * implementation back to the tool and saves it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using LanveTec.Controls;
using LanveTec.ENFramework.Configuration;

namespace LanveTec.ENFramework.Client
{
	internal class FormToolCtl : System.Windows.Forms.UserControl, IManagedControl
	{
		#region "Local variables"
		private System.ComponentModel.IContainer components = null;
		private Button mPropertiesButton;
		private ComboBox mImplementationComboBox;
		private Label label1;
		private IconPickerCtl mIconPickerCtl;
		private ENCFormTool mFormTool;
		/// <summary>
		/// Set while Initialize fills the controls, so the selection-changed handler does not treat
		/// that filling as a user change.
		/// </summary>
		private bool mIsInitializing;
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

		private void InitializeComponent()
		{
			this.mPropertiesButton = new System.Windows.Forms.Button();
			this.mImplementationComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mIconPickerCtl = new LanveTec.ENFramework.Client.IconPickerCtl();
			base.SuspendLayout();
			// 
			// mPropertiesButton
			// 
			this.mPropertiesButton.Location = new System.Drawing.Point( 0x58, 0x51 );
			this.mPropertiesButton.Name = "mPropertiesButton";
			this.mPropertiesButton.Size = new System.Drawing.Size( 0x76, 25 );
			this.mPropertiesButton.TabIndex = 0x16;
			this.mPropertiesButton.Text = "Custom Properties";
			this.mPropertiesButton.UseVisualStyleBackColor = true;
			this.mPropertiesButton.Click += new System.EventHandler( this.mPropertiesButton_Click );
			// 
			// mImplementationComboBox
			// 
			this.mImplementationComboBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.mImplementationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mImplementationComboBox.FormattingEnabled = true;
			this.mImplementationComboBox.Location = new System.Drawing.Point( 0x58, 0 );
			this.mImplementationComboBox.Name = "mImplementationComboBox";
			this.mImplementationComboBox.Size = new System.Drawing.Size( 0x140, 0x15 );
			this.mImplementationComboBox.Sorted = true;
			this.mImplementationComboBox.TabIndex = 0x15;
			this.mImplementationComboBox.SelectedIndexChanged += new System.EventHandler( this.mImplementationComboBox_SelectedIndexChanged );
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point( 1, 3 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 0x51, 13 );
			this.label1.TabIndex = 20;
			this.label1.Text = "Implementation:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// mIconPickerCtl
			// 
			this.mIconPickerCtl.Connection = null;
			this.mIconPickerCtl.Icon = null;
			this.mIconPickerCtl.Location = new System.Drawing.Point( 0x58, 0x1b );
			this.mIconPickerCtl.Name = "mIconPickerCtl";
			this.mIconPickerCtl.Size = new System.Drawing.Size( 0x7d, 0x30 );
			this.mIconPickerCtl.TabIndex = 0x17;
			this.mIconPickerCtl.IconChanged += new System.EventHandler( this.mIconPickerCtl_IconChanged );
			// 
			// FormToolCtl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.mIconPickerCtl );
			this.Controls.Add( this.mPropertiesButton );
			this.Controls.Add( this.mImplementationComboBox );
			this.Controls.Add( this.label1 );
			this.Name = "FormToolCtl";
			this.Size = new System.Drawing.Size( 0x19b, 0x6d );
			base.ResumeLayout( false );
			this.PerformLayout();

		}

		internal FormToolCtl()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}
		#endregion

		#region "IManagedControl interface"
		/// <summary>
		/// Index 0 is a blank entry meaning no implementation. It is also selected when the stored
		/// name cannot be looked up in the connection's Implementations.
		/// </summary>
		internal void Initialize(ENCFormTool formTool)
		{
			mIsInitializing = true;
			mFormTool = formTool;
			mImplementationComboBox.Enabled = true;
			mImplementationComboBox.Items.Clear();
			mImplementationComboBox.Items.Add("");
			foreach (IENObject implementation in ((ENCConnection)mFormTool.Connection).Implementations)
				mImplementationComboBox.Items.Add(implementation);
			if (mFormTool.ImplementationName == null || mFormTool.ImplementationName.Length == 0)
				mImplementationComboBox.SelectedIndex = 0;
			else
			{
				try
				{
					mImplementationComboBox.SelectedItem = ((ENCConnection)mFormTool.Connection).Implementations[mFormTool.ImplementationName];
				}
				catch (Exception)
				{
					mImplementationComboBox.SelectedIndex = 0;
				}
			}
			mIconPickerCtl.Connection = (ENCConnection)mFormTool.Connection;
			if (mFormTool.EnabledIcon == null || mFormTool.EnabledIcon.Length == 0)
				mIconPickerCtl.Icon = null;
			else
				mIconPickerCtl.Icon = new Icon(new MemoryStream(Convert.FromBase64String(mFormTool.EnabledIcon)));
			mIsInitializing = false;
		}

		private void mIconPickerCtl_IconChanged( object sender, EventArgs e )
		{
			// A cleared icon is stored as an empty string, which Initialize reads back as no icon.
			MemoryStream stream = new MemoryStream(0);
			if (mIconPickerCtl.Icon == null)
				mFormTool.EnabledIcon = "";
			else
			{
				mIconPickerCtl.Icon.Save(stream);
				mFormTool.EnabledIcon = Convert.ToBase64String(stream.GetBuffer());
			}
		}

		/// <summary>
		/// The combo box text is blank for entry 0, so choosing that entry stores an empty
		/// implementation name.
		/// </summary>
		void IManagedControl.ValidateData()
		{
			mFormTool.ImplementationName = mImplementationComboBox.Text;
			mFormTool.Save();
		}

		void IManagedControl.Properties()
		{
			mPropertiesButton_Click(mPropertiesButton, new EventArgs());
		}

		/// <summary>
		/// Validates and saves first so the tool reflects the current selection before Tag is read.
		/// A null Tag, or an add-in that is not an IENCConfigurableAddin, raises an error that
		/// ErrorReport shows. The add-in's settings are saved only when its Properties call returns
		/// true.
		/// </summary>
		private void mPropertiesButton_Click(object sender, EventArgs e)
		{
			mFormTool.Connection.WriteLogStream("==>> Framework: FormToolCtl.mPropertiesButton_Click: Custom Properties Button Clicked");
			try
			{
				((IManagedControl)this).ValidateData();
				if (mFormTool.Tag == null)
					throw new FrameworkException("the add-in implementation of " + mFormTool.Description(DescriptionUsages.TypeOnly) + " can not be instantiated");
				if (mFormTool.Tag is IENCConfigurableAddin)
				{
					if (((IENCConfigurableAddin)mFormTool.Tag).Properties())
						mFormTool.SaveConfigurationObject((IENCConfigurationObject)mFormTool.Tag, "Save changes to [Object]");
				}
				else
					throw new FrameworkException("the " + mFormTool.Description(DescriptionUsages.TypeOnly) + " has no custom properties");
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, mFormTool.Name + " Properties", mFormTool.Connection);
			}
		}

		/// <summary>
		/// Calls DisposeTag only for user changes, not while Initialize is filling the list.
		/// </summary>
		private void mImplementationComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			if (!mIsInitializing)
				mFormTool.DisposeTag();
		}
		#endregion
	}
}
