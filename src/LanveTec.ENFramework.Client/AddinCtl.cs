/*
 * Edits which implementation an add-in host uses and opens that implementation's custom
 * properties. Initialize must run first. It caches the host and its connection, fills the combo
 * with a blank entry plus the connection's implementations, and selects the host's current one
 * while mIsInitializing suppresses the change handler. A user change of selection disposes the
 * host's Tag. Validation writes the chosen name back to the host and saves it, and the properties
 * button validates before it uses the Tag.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	internal class AddinCtl : System.Windows.Forms.UserControl, IManagedControl
	{
		#region Class Data Members
		ENCConnection mConnection;
		ENCAddinHost mAddinHost;
		/// <summary>
		/// True only inside Initialize, so programmatic selections there do not dispose the host's
		/// Tag.
		/// </summary>
		bool mIsInitializing;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ComboBox mImplementationComboBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button mPropertiesButton;
		#endregion

		#region Housekeeping Methods
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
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
			this.mImplementationComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mPropertiesButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mImplementationComboBox
			// 
			this.mImplementationComboBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.mImplementationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mImplementationComboBox.FormattingEnabled = true;
			this.mImplementationComboBox.Location = new System.Drawing.Point(88, 0);
			this.mImplementationComboBox.Name = "mImplementationComboBox";
			this.mImplementationComboBox.Size = new System.Drawing.Size(337, 21);
			this.mImplementationComboBox.Sorted = true;
			this.mImplementationComboBox.TabIndex = 18;
			this.mImplementationComboBox.SelectedIndexChanged += new System.EventHandler(this.mImplementationComboBox_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(1, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(81, 13);
			this.label1.TabIndex = 17;
			this.label1.Text = "Implementation:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// mPropertiesButton
			// 
			this.mPropertiesButton.Location = new System.Drawing.Point(88, 27);
			this.mPropertiesButton.Name = "mPropertiesButton";
			this.mPropertiesButton.Size = new System.Drawing.Size(118, 25);
			this.mPropertiesButton.TabIndex = 19;
			this.mPropertiesButton.Text = "Custom Properties";
			this.mPropertiesButton.UseVisualStyleBackColor = true;
			this.mPropertiesButton.Click += new System.EventHandler(this.mPropertiesButton_Click);
			// 
			// AddinCtl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mPropertiesButton);
			this.Controls.Add(this.mImplementationComboBox);
			this.Controls.Add(this.label1);
			this.Name = "AddinCtl";
			this.Size = new System.Drawing.Size(425, 130);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion

		#region Constructors
		internal AddinCtl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		#endregion

		#region Public Interface
		internal void Initialize(ENCAddinHost addinHost)
		{
			mIsInitializing = true;
			this.mConnection = (ENCConnection) addinHost.Connection;
			this.mAddinHost = addinHost;

			mImplementationComboBox.Enabled = true;
			{
				mImplementationComboBox.Items.Clear();
				// The blank entry stands for no implementation; its Text is the empty string that
				// ValidateData would store.
				mImplementationComboBox.Items.Add("");
				foreach (object o in mConnection.Implementations)
				{
					mImplementationComboBox.Items.Add(o);
				}
				if (addinHost.ImplementationName == null || addinHost.ImplementationName.Length == 0)
				{
					// A null or empty implementation name selects the entry at index 0.
					mImplementationComboBox.SelectedIndex = 0;
				}
				else
				{
					try
					{
						mImplementationComboBox.SelectedItem = ((ENCConnection)addinHost.Connection).Implementations[addinHost.ImplementationName];
					}
					catch (Exception)
					{
						// implementation must have disappeared from registry or is in wrong branch
						mImplementationComboBox.SelectedIndex = 0;
					}
				}
			}
			mIsInitializing = false;
		}
		#endregion

		#region Event Handlers
		private void mPropertiesButton_Click(object sender, System.EventArgs e)
		{
			using (new ENLogMonitor(mConnection.Log, this, "mPropertiesButton_Click", "Custom Properties Button Clicked"))
			{
				try
				{
					((IManagedControl)this).ValidateData();
					// ValidateData has already saved the chosen name; a null Tag means no add-in
					// object is available and is reported as an error.
					if (mAddinHost.Tag == null)
						throw new FrameworkException("the add-in implementation of " + mAddinHost.Description(DescriptionUsages.Agnostic | DescriptionUsages.Name) + " can not be instantiated");
					if (mAddinHost.Tag is IENCConfigurableAddin)
					{
						// A true result from Properties() is taken as a request to persist the
						// edited configuration through the host.
						if (((IENCConfigurableAddin)mAddinHost.Tag).Properties())
							mAddinHost.SaveConfigurationObject((IENCConfigurationObject)mAddinHost.Tag, "Save changes to [Object]");
					}
					else
					{
						throw new FrameworkException("the " + mAddinHost.Description(DescriptionUsages.Agnostic | DescriptionUsages.Name) + " has no custom properties");
					}
				}
				catch (Exception ex)
				{
					// Any failure, including one from validation or save, is shown to the user
					// rather than propagated.
					ErrorReport.Show(ex, mAddinHost.Name + " Properties", mConnection);
				}
			}
		}

		private void mImplementationComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!mIsInitializing)
				mAddinHost.DisposeTag();
		}
		#endregion

		#region IManagedControl Members
		void IManagedControl.ValidateData()
		{
			// Text of the selected item; the blank entry yields an empty name.
			mAddinHost.ImplementationName = mImplementationComboBox.Text;
			mAddinHost.Save();
		}

		void IManagedControl.Properties()
		{
			// Reuses the click handler so logging and error reporting are the same as for a button
			// click.
			mPropertiesButton_Click(this.mPropertiesButton, new System.EventArgs());
		}
		#endregion
	}
}
