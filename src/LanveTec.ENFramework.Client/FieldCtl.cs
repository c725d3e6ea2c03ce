/*
 * A small panel showing a field's type name and a button that opens that field's custom
 * properties. Initialize must be called before the button is used, because the click handler and
 * Properties read the stored field. Properties saves the field's addin through the owning
 * collection only when the addin's dialog reports a change. Every failure is shown in an error
 * report, not thrown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Shows the field type of a field and gives access to its custom properties.
	/// </summary>
	internal class FieldCtl : System.Windows.Forms.UserControl,  LanveTec.Controls.IManagedControl
	{
		private ENCField mField;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label mFieldTypeName;
        private System.Windows.Forms.Button mPropertiesButton;
        private System.Windows.Forms.Label mFieldTypeLabel;

		public FieldCtl()
		{
			InitializeComponent();
		}
		/// <summary>
		/// A null field throws here, because the type name is read at once.
		/// </summary>
		internal void Initialize(ENCField field)
		{
			mField = field;
            mFieldTypeName.Text = field.FieldType.Name;
		}
		private void mPropertiesButton_Click(object sender, System.EventArgs e)
		{
			mField.Connection.WriteLogStream(
				"==>> Framework: FormToolCtl.mPropertiesButton_Click: Custom Properties Button Clicked");
			((LanveTec.Controls.IManagedControl)this).Properties();
		}
		#region IManagedControl Members
		void LanveTec.Controls.IManagedControl.ValidateData()
		{
		}

		/// <summary>
		/// Saving happens only when the addin's Properties returns true. A Tag that is not a
		/// configurable addin raises an error. That error and any other are caught below and shown
		/// to the user with the field's name.
		/// </summary>
		void LanveTec.Controls.IManagedControl.Properties()
		{
			try
			{
				if (mField.Tag is IENCConfigurableAddin)
				{
					if(((IENCConfigurableAddin)mField.Tag).Properties())
					{
						((ENCCollection)((IAddinHostContainer)mField.SectionConfiguration).Collection).SaveConfigurationObject(
							(IENCConfigurationObject)mField.Tag, "Save changes to [Object]");
					}
				}
				else
				{
					throw new FrameworkException("the "+mField.Description((DescriptionUsages.Context))+" has no custom properties");
				}
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, mField.Name + " Properties", mField.Connection);
			}
		}

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.mFieldTypeName = new System.Windows.Forms.Label();
			this.mPropertiesButton = new System.Windows.Forms.Button();
			this.mFieldTypeLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mFieldTypeName
			// 
			this.mFieldTypeName.AutoSize = true;
			this.mFieldTypeName.Location = new System.Drawing.Point(65, 0);
			this.mFieldTypeName.Name = "mFieldTypeName";
			this.mFieldTypeName.Size = new System.Drawing.Size(35, 13);
			this.mFieldTypeName.TabIndex = 0;
			this.mFieldTypeName.Text = "label1";
			// 
			// mPropertiesButton
			// 
			this.mPropertiesButton.Location = new System.Drawing.Point(68, 27);
			this.mPropertiesButton.Name = "mPropertiesButton";
			this.mPropertiesButton.Size = new System.Drawing.Size(118, 25);
			this.mPropertiesButton.TabIndex = 21;
			this.mPropertiesButton.Text = "Custom Properties";
			this.mPropertiesButton.UseVisualStyleBackColor = true;
			this.mPropertiesButton.Click += new System.EventHandler(this.mPropertiesButton_Click);
			// 
			// mFieldTypeLabel
			// 
			this.mFieldTypeLabel.AutoSize = true;
			this.mFieldTypeLabel.Location = new System.Drawing.Point(0, 0);
			this.mFieldTypeLabel.Name = "mFieldTypeLabel";
			this.mFieldTypeLabel.Size = new System.Drawing.Size(59, 13);
			this.mFieldTypeLabel.TabIndex = 20;
			this.mFieldTypeLabel.Text = "Field Type:";
			this.mFieldTypeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// FieldCtl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mPropertiesButton);
			this.Controls.Add(this.mFieldTypeLabel);
			this.Controls.Add(this.mFieldTypeName);
			this.Name = "FieldCtl";
			this.Size = new System.Drawing.Size(434, 231);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
