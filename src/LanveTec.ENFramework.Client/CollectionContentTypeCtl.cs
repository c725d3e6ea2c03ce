/*
 * Shows five check boxes for the permissions of one collection content type and writes them back.
 * Initialize copies the object's IsCreatable, IsDuplicatable, IsDeletable, IsMovable and
 * IsRemovable flags into the boxes, builds their captions from the content and container names,
 * and restacks them. The host then calls ValidateData through IManagedControl, which copies the
 * boxes back onto the same object and saves it. Initialize must run before ValidateData, because
 * ValidateData writes into the object Initialize stored.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LanveTec.ENFramework.Client;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	internal class CollectionContentTypeCtl : System.Windows.Forms.UserControl, IManagedControl
	{
		private System.ComponentModel.Container components = null;
		private CheckBox mIsCreatableCheckBox;
		private CheckBox mIsDuplicatableCheckBox;
		private CheckBox mIsDeletableCheckBox;
		private CheckBox mIsMovableCheckBox;
		private CheckBox mIsRemovableCheckBox;
		/// <summary>
		/// Set by Initialize, and ValidateData writes into this same object, so the control edits
		/// the caller's instance directly.
		/// </summary>
		private ENCCollectionContentType mCollectionContentType;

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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mIsCreatableCheckBox = new System.Windows.Forms.CheckBox();
			this.mIsDuplicatableCheckBox = new System.Windows.Forms.CheckBox();
			this.mIsDeletableCheckBox = new System.Windows.Forms.CheckBox();
			this.mIsMovableCheckBox = new System.Windows.Forms.CheckBox();
			this.mIsRemovableCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// mIsCreatableCheckBox
			// 
			this.mIsCreatableCheckBox.AutoSize = true;
			this.mIsCreatableCheckBox.Location = new System.Drawing.Point(0, 0);
			this.mIsCreatableCheckBox.Name = "mIsCreatableCheckBox";
			this.mIsCreatableCheckBox.Size = new System.Drawing.Size(149, 17);
			this.mIsCreatableCheckBox.TabIndex = 0;
			this.mIsCreatableCheckBox.Text = "IsCreatable can be Added";
			this.mIsCreatableCheckBox.UseMnemonic = false;
			this.mIsCreatableCheckBox.UseVisualStyleBackColor = true;
			// 
			// mIsDuplicatableCheckBox
			// 
			this.mIsDuplicatableCheckBox.AutoSize = true;
			this.mIsDuplicatableCheckBox.Location = new System.Drawing.Point(0, 23);
			this.mIsDuplicatableCheckBox.Name = "mIsDuplicatableCheckBox";
			this.mIsDuplicatableCheckBox.Size = new System.Drawing.Size(93, 17);
			this.mIsDuplicatableCheckBox.TabIndex = 1;
			this.mIsDuplicatableCheckBox.Text = "IsDuplicatable";
			this.mIsDuplicatableCheckBox.UseMnemonic = false;
			this.mIsDuplicatableCheckBox.UseVisualStyleBackColor = true;
			// 
			// mIsDeletableCheckBox
			// 
			this.mIsDeletableCheckBox.AutoSize = true;
			this.mIsDeletableCheckBox.Location = new System.Drawing.Point(0, 46);
			this.mIsDeletableCheckBox.Name = "mIsDeletableCheckBox";
			this.mIsDeletableCheckBox.Size = new System.Drawing.Size(79, 17);
			this.mIsDeletableCheckBox.TabIndex = 2;
			this.mIsDeletableCheckBox.Text = "IsDeletable";
			this.mIsDeletableCheckBox.UseMnemonic = false;
			this.mIsDeletableCheckBox.UseVisualStyleBackColor = true;
			// 
			// mIsMovableCheckBox
			// 
			this.mIsMovableCheckBox.AutoSize = true;
			this.mIsMovableCheckBox.Location = new System.Drawing.Point(0, 69);
			this.mIsMovableCheckBox.Name = "mIsMovableCheckBox";
			this.mIsMovableCheckBox.Size = new System.Drawing.Size(75, 17);
			this.mIsMovableCheckBox.TabIndex = 3;
			this.mIsMovableCheckBox.Text = "IsMovable";
			this.mIsMovableCheckBox.UseMnemonic = false;
			this.mIsMovableCheckBox.UseVisualStyleBackColor = true;
			// 
			// mIsRemovableCheckBox
			// 
			this.mIsRemovableCheckBox.AutoSize = true;
			this.mIsRemovableCheckBox.Location = new System.Drawing.Point(0, 92);
			this.mIsRemovableCheckBox.Name = "mIsRemovableCheckBox";
			this.mIsRemovableCheckBox.Size = new System.Drawing.Size(88, 17);
			this.mIsRemovableCheckBox.TabIndex = 4;
			this.mIsRemovableCheckBox.Text = "IsRemovable";
			this.mIsRemovableCheckBox.UseMnemonic = false;
			this.mIsRemovableCheckBox.UseVisualStyleBackColor = true;
			// 
			// CollectionContentTypeCtl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mIsRemovableCheckBox);
			this.Controls.Add(this.mIsMovableCheckBox);
			this.Controls.Add(this.mIsDeletableCheckBox);
			this.Controls.Add(this.mIsDuplicatableCheckBox);
			this.Controls.Add(this.mIsCreatableCheckBox);
			this.Name = "CollectionContentTypeCtl";
			this.Size = new System.Drawing.Size(537, 306);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public CollectionContentTypeCtl()
		{
			InitializeComponent();
		}


		#region Private Methods

		/// <summary>
		/// Falls back to the singular name plus a suffix when PluralName is empty: a Name of
		/// "Order" with no plural gives "Order Collections".
		/// </summary>
		private string CollectionTypePluralName(ICollectionType ct)
		{
			if (ct.PluralName.Length > 0)
				return ct.PluralName;
			return ct.Name + " Collections";
		}

		#endregion

		#region Public Methods

		internal void Initialize(ENCCollectionContentType collectionContentType)
		{
			mCollectionContentType = collectionContentType;

			string contentName = mCollectionContentType.ToString();
			string pluralCollectionName = CollectionTypePluralName(collectionContentType.ContainerType);
			// For reference targets every caption speaks of "References to X" instead of the items
			// themselves.
			if (mCollectionContentType.IsReferenceTarget)
				contentName = "References to " + contentName;

			mIsCreatableCheckBox.Checked = mCollectionContentType.IsCreatable;
			if (!mCollectionContentType.IsReferenceTarget)
				mIsCreatableCheckBox.Text = "New " + contentName + " can be \nAdded to " + pluralCollectionName;
			else
				mIsCreatableCheckBox.Text = contentName + " can be \nAdded to " + pluralCollectionName;

			// Reference targets hide the duplicate option. Its Checked value is still loaded here,
			// and because it cannot be changed while hidden, ValidateData writes it back
			// unchanged.
			mIsDuplicatableCheckBox.Visible = !mCollectionContentType.IsReferenceTarget;
			mIsDuplicatableCheckBox.Checked = mCollectionContentType.IsDuplicatable;
			if (!mCollectionContentType.IsReferenceTarget)
				mIsDuplicatableCheckBox.Text = "Copies of existing " + contentName + " can be \nAdded to " + pluralCollectionName;

			mIsDeletableCheckBox.Checked = mCollectionContentType.IsDeletable;
			mIsDeletableCheckBox.Text = contentName + " can be \nDeleted from " + pluralCollectionName;

			mIsMovableCheckBox.Checked = mCollectionContentType.IsMovable;
			mIsMovableCheckBox.Text = contentName + " can be \nMoved into " + pluralCollectionName;

			mIsRemovableCheckBox.Checked = mCollectionContentType.IsRemovable;
			mIsRemovableCheckBox.Text = contentName + " can be \nMoved from " + pluralCollectionName + " into Different Collections";

			// Captions contain a line break and the boxes AutoSize, so their heights change with
			// the text. Each box is moved 3 pixels below the one above, and the hidden duplicate
			// box is skipped for reference targets.
			if (!mCollectionContentType.IsReferenceTarget)
			{
				mIsDuplicatableCheckBox.Top = mIsCreatableCheckBox.Bottom + 3;
				mIsDeletableCheckBox.Top = mIsDuplicatableCheckBox.Bottom + 3;
			}
			else
				mIsDeletableCheckBox.Top = mIsCreatableCheckBox.Bottom + 3;
			mIsMovableCheckBox.Top = mIsDeletableCheckBox.Bottom + 3;
			mIsRemovableCheckBox.Top = mIsMovableCheckBox.Bottom + 3;
		}

		#endregion

		#region IManagedControl Members

		void IManagedControl.ValidateData()
		{
			mCollectionContentType.IsCreatable = mIsCreatableCheckBox.Checked;
			mCollectionContentType.IsDuplicatable = mIsDuplicatableCheckBox.Checked;
			mCollectionContentType.IsDeletable = mIsDeletableCheckBox.Checked;
			mCollectionContentType.IsMovable = mIsMovableCheckBox.Checked;
			mCollectionContentType.IsRemovable = mIsRemovableCheckBox.Checked;
			// Save runs only after all five flags are set, so the object is persisted once with
			// every change.
			mCollectionContentType.Save();
		}

		void IManagedControl.Properties()
		{
		}

		#endregion
	}
}
