/*
 * Dialog that grants Read privilege on a collection to one target at one of three levels: the
 * whole collection, chosen collection types, or chosen states of a single type. Initialize must be
 * called after construction to fill the type list and set the starting radio choices. Each
 * selection or radio change runs through LoadStates, CheckStateEnabled and CheckOKEnabled. These
 * enable the state controls and the Grant button from the current choices and from the grants the
 * collection already holds. The Grant button adds grants and re-runs these checks without closing,
 * so more grants can follow.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LanveTec.Controls;
using System.ComponentModel;


namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Form for EN users to add access present in a Collection to other users.
	/// </summary>
	internal class AccessPickerForm : Form
	{
		/// <summary>
		/// Collection whose existing grant lists are searched and to which new grants are added.
		/// </summary>
		private ENCCollection collection;
		/// <summary>
		/// Grantee; compared with == against each grant's Target to detect grants it already has.
		/// </summary>
		private ENCCollection target;

		private System.ComponentModel.IContainer components = null;
		private Button mOKButton;
		private Button mCancelButton;
		private GroupBox collectionTypeGroupBox;
		private RadioButton pickedTypesRadioButton;
		private RadioButton allTypesRadioButton;
		private ListBox collectionTypeListBox;
		private GroupBox stateGroupBox;
		private RadioButton pickedStatesRadioButton;
		private RadioButton allStatesRadioButton;
		private ListBox stateListBox;

		/// <summary>
		/// <see cref="AccessPickerForm"/> Constructor.
		/// </summary>
		public AccessPickerForm()
		{
			InitializeComponent();
		}

		internal void Initialize(ENCCollection collection, ENCCollection target)
		{
			this.collection = collection;
			this.target = target;

			this.Text = string.Format("Grant Access to {0} for {1}", collection.Name, target.Name);

			// Only viewable types are offered; the list box stores the type objects themselves,
			// which later handlers cast back to ICollectionType.
			foreach (ICollectionType ict in collection.Connection.CollectionTypes)
			{
				if (ict.IsViewable)
					this.collectionTypeListBox.Items.Add(ict);
			}
			// Checking this fires allTypesRadioButton_CheckedChanged, which clears selections and
			// disables the state controls. CheckTypeRadioButtonsEnabled may then switch to
			// specific types if a collection-wide grant already exists.
			this.allTypesRadioButton.Checked = true;
			CheckTypeRadioButtonsEnabled();

			LoadStates();
			CheckStateEnabled();
			CheckOKEnabled();
		}

		private void CheckTypeRadioButtonsEnabled()
		{
			// The target already has a collection-wide grant, so the all-types option is disabled
			// and specific types are forced, leaving only narrower grants to add.
			if (AllTypesAccessExists())
			{
				allTypesRadioButton.Enabled = false;
				allTypesRadioButton.Checked = false;
				if (!pickedTypesRadioButton.Checked)
					pickedTypesRadioButton.Checked = true;
			}
			else
			{
				allTypesRadioButton.Enabled = true;
			}
		}

		private bool AllTypesAccessExists()
		{
			// Any collection grant whose Target is the target counts, whatever its privilege.
			foreach (ENCPrivilegeInstance atg in collection.CollectionGrants.Items)
			{
				if(atg.Target == target)
					return true;
			}
			return false;
		}

		private void LoadStates()
		{
			this.stateListBox.Items.Clear();
			// States are listed only when exactly one type is selected; with two or more selected
			// the list stays empty, which makes CheckStateEnabled disable the specific-states
			// controls.
			if (collectionTypeListBox.SelectedItem != null
				&& collectionTypeListBox.SelectedItems.Count == 1)
			{
				IStates states = ((ICollectionType)collectionTypeListBox.SelectedItem).States;
				// Copied by index into an array so the list box receives them in one AddRange
				// call.
				object[] items = new object[states.Count];
				for (int i = 0; i < states.Count; i++)
					items[i] = states[i];
				this.stateListBox.Items.AddRange(items);
			}
			CheckStateEnabled();
			CheckOKEnabled();
		}

		private void CheckOKEnabled()
		{
			// All types enables Grant outright; specific types needs at least one selected type.
			// With several types, or with all states, Grant is enabled only if no selected type
			// already has a type grant for the target. With specific states, at least one state
			// must be selected and none may already be granted. If neither type option is checked,
			// the button keeps its previous state.
			if (allTypesRadioButton.Checked)
			{
				mOKButton.Enabled = true;
			}
			else if (pickedTypesRadioButton.Checked)
			{
				if (collectionTypeListBox.SelectedItems.Count == 0)
				{
					mOKButton.Enabled = false;
				}
				else if (collectionTypeListBox.SelectedItems.Count > 1)
				{
					mOKButton.Enabled = !SelectedCollectionTypeExists();
				}
				else if (allStatesRadioButton.Checked)
				{
					mOKButton.Enabled = !SelectedCollectionTypeExists();
				}
				else
				{
					mOKButton.Enabled = stateListBox.SelectedItems.Count > 0 && !SelectedStateExists();
				}
			}
		}

		private bool SelectedCollectionTypeExists()
		{
			// Returns true as soon as any selected type has a grant to the target; selecting types
			// A and B where only B is granted still returns true and disables Grant.
			foreach (ICollectionType ict in collectionTypeListBox.SelectedItems)
			{
				foreach (ENCAccessTypeGrant atg in collection.AccessTypeGrants.Items)
				{
					if (atg.CollectionType == ict && atg.Target == target)
						return true;
				}
			}
			return false;
		}

		private bool SelectedStateExists()
		{
			foreach (IState ist in stateListBox.SelectedItems)
			{
				foreach (ENCAccessStateGrant asg in collection.AccessStateGrants.Items)
				{
					if (asg.State == ist && asg.Target == target)
						return true;
				}
			}
			return false;
		}

		private void mOKButton_Click(object sender, EventArgs e)
		{
			collection.Connection.Log.Write(this.GetType(), "mOKButton_Click", "Deny Button in CollectionStateDeny Form Clicked");
			try
			{
				Application.UseWaitCursor = true;
				// The single-type test matches LoadStates, which fills the state list only for one
				// selected type. Specific types with all states become per-type grants, and all
				// types becomes one collection-level grant; every grant is Read.
				if (pickedStatesRadioButton.Checked && collectionTypeListBox.SelectedItems.Count == 1)
				{
					foreach (IState ist in stateListBox.SelectedItems)
					{
						try
						{
							((ENCAccessStateGrants)this.collection.AccessStateGrants).Add(ist, new Key((int)CoreObjectsPrivilege.Read), target);
						}
						catch (Exception ex)
						{
							// A failed grant is reported and the loop moves on to the next
							// selected item, so grants already added stay in place.
							Application.UseWaitCursor = false;
							ErrorReport.Show(ex, "Error Adding Collection State Grant", collection.Connection);
						}
					}
				}
				else if (pickedTypesRadioButton.Checked)
				{
					foreach (ICollectionType ict in collectionTypeListBox.SelectedItems)
					{
						try
						{
							((ENCAccessTypeGrants)this.collection.AccessTypeGrants).Add(ict, new Key((int)CoreObjectsPrivilege.Read), target);
						}
						catch (Exception ex)
						{
							Application.UseWaitCursor = false;
							ErrorReport.Show(ex, "Error Adding Collection Type Grant", collection.Connection);
						}
					}
				}
				else
				{
					try
					{
						((ENCCollectionGrants)this.collection.CollectionGrants).Add(new Key((int)CoreObjectsPrivilege.Read), target);
					}
					catch (Exception ex)
					{
						Application.UseWaitCursor = false;
						ErrorReport.Show(ex, "Error Adding Collection Grant", collection.Connection);
					}
				}
			}
			finally
			{
				// Restores the cursor on every exit from the try block.
				Application.UseWaitCursor = false;
			}
			// Re-evaluated because the grants just added may now block the all-types option or the
			// current selection.
			CheckTypeRadioButtonsEnabled();
			CheckOKEnabled();
		}

		/// <summary>
		/// Choosing all types clears every other choice and both list selections; the state radios
		/// sit in another group box, so they are unchecked explicitly.
		/// </summary>
		private void allTypesRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (allTypesRadioButton.Checked)
			{
				if (pickedTypesRadioButton.Checked)
					pickedTypesRadioButton.Checked = false;
				if (allStatesRadioButton.Checked)
					allStatesRadioButton.Checked = false;
				if (pickedStatesRadioButton.Checked)
					pickedStatesRadioButton.Checked = false;
				collectionTypeListBox.ClearSelected();
				stateListBox.ClearSelected();
				CheckStateEnabled();
				CheckOKEnabled();
			}
		}

		private void pickedTypesRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (pickedTypesRadioButton.Checked)
			{
				if (allTypesRadioButton.Checked)
					allTypesRadioButton.Checked = false;
				// Defaults the state choice to all states so CheckOKEnabled always has a state
				// branch to evaluate.
				if (!allStatesRadioButton.Checked && !pickedStatesRadioButton.Checked)
					allStatesRadioButton.Checked = true;
				CheckStateEnabled();
				CheckOKEnabled();
			}
		}

		/// <summary>
		/// State controls are usable only in specific-types mode with at least one type selected.
		/// Specific states also need a non-empty state list, which holds only when exactly one type
		/// with states is selected.
		/// </summary>
		private void CheckStateEnabled()
		{
			if (allTypesRadioButton.Checked)
			{
				allStatesRadioButton.Enabled = false;
				pickedStatesRadioButton.Enabled = false;
				stateListBox.Enabled = false;
			}
			else if (pickedTypesRadioButton.Checked)
			{
				if (collectionTypeListBox.SelectedItems.Count == 0)
				{
					allStatesRadioButton.Enabled = false;
					pickedStatesRadioButton.Enabled = false;
					stateListBox.Enabled = false;
				}
				else
				{
					allStatesRadioButton.Enabled = true;
					if (stateListBox.Items.Count == 0)
					{
						pickedStatesRadioButton.Enabled = false;
						stateListBox.Enabled = false;
					}
					else
					{
						pickedStatesRadioButton.Enabled = true;
						stateListBox.Enabled = true;
					}
				}
			}
			else
			{
				allStatesRadioButton.Enabled = false;
				pickedStatesRadioButton.Enabled = false;
				stateListBox.Enabled = false;
			}
		}

		private void allStatesRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (allStatesRadioButton.Checked)
			{
				if (pickedStatesRadioButton.Checked)
					pickedStatesRadioButton.Checked = false;
				CheckOKEnabled();
			}
		}

		private void pickedStatesRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (pickedStatesRadioButton.Checked)
			{
				if (allStatesRadioButton.Checked)
					allStatesRadioButton.Checked = false;
				CheckOKEnabled();
			}
		}

		private void collectionTypeListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Selecting a type switches to specific-types mode, firing
			// pickedTypesRadioButton_CheckedChanged before the states are reloaded.
			if (collectionTypeListBox.SelectedItems.Count > 0
				&& !pickedTypesRadioButton.Checked)
			{
				pickedTypesRadioButton.Checked = true;
			}
			LoadStates();
			CheckStateEnabled();
			CheckOKEnabled();
		}

		private void stateListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Selecting a state switches to specific-states mode before Grant is re-evaluated.
			if (stateListBox.SelectedItems.Count > 0 && !pickedStatesRadioButton.Checked)
				pickedStatesRadioButton.Checked = true;
			CheckOKEnabled();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components holds designer-created non-control components; child controls are
			// disposed through base.Dispose.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccessPickerForm));
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.collectionTypeGroupBox = new System.Windows.Forms.GroupBox();
			this.pickedTypesRadioButton = new System.Windows.Forms.RadioButton();
			this.allTypesRadioButton = new System.Windows.Forms.RadioButton();
			this.collectionTypeListBox = new System.Windows.Forms.ListBox();
			this.stateGroupBox = new System.Windows.Forms.GroupBox();
			this.pickedStatesRadioButton = new System.Windows.Forms.RadioButton();
			this.allStatesRadioButton = new System.Windows.Forms.RadioButton();
			this.stateListBox = new System.Windows.Forms.ListBox();
			this.collectionTypeGroupBox.SuspendLayout();
			this.stateGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// mOKButton
			// 
			this.mOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mOKButton.Location = new System.Drawing.Point(239, 440);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Size = new System.Drawing.Size(80, 25);
			this.mOKButton.TabIndex = 0;
			this.mOKButton.Text = "Grant";
			this.mOKButton.UseVisualStyleBackColor = true;
			this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
			// 
			// mCancelButton
			// 
			this.mCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.Location = new System.Drawing.Point(325, 440);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Size = new System.Drawing.Size(80, 25);
			this.mCancelButton.TabIndex = 1;
			this.mCancelButton.Text = "Close";
			this.mCancelButton.UseVisualStyleBackColor = true;
			// 
			// collectionTypeGroupBox
			// 
			this.collectionTypeGroupBox.Controls.Add(this.pickedTypesRadioButton);
			this.collectionTypeGroupBox.Controls.Add(this.allTypesRadioButton);
			this.collectionTypeGroupBox.Controls.Add(this.collectionTypeListBox);
			this.collectionTypeGroupBox.Location = new System.Drawing.Point(12, 10);
			this.collectionTypeGroupBox.Name = "collectionTypeGroupBox";
			this.collectionTypeGroupBox.Size = new System.Drawing.Size(393, 276);
			this.collectionTypeGroupBox.TabIndex = 11;
			this.collectionTypeGroupBox.TabStop = false;
			this.collectionTypeGroupBox.Text = "Collection Type Grants";
			// 
			// pickedTypesRadioButton
			// 
			this.pickedTypesRadioButton.AutoSize = true;
			this.pickedTypesRadioButton.Location = new System.Drawing.Point(8, 52);
			this.pickedTypesRadioButton.Name = "pickedTypesRadioButton";
			this.pickedTypesRadioButton.Size = new System.Drawing.Size(101, 17);
			this.pickedTypesRadioButton.TabIndex = 11;
			this.pickedTypesRadioButton.Text = "Specific Type(s)";
			this.pickedTypesRadioButton.UseVisualStyleBackColor = true;
			this.pickedTypesRadioButton.CheckedChanged += new System.EventHandler(this.pickedTypesRadioButton_CheckedChanged);
			// 
			// allTypesRadioButton
			// 
			this.allTypesRadioButton.AutoSize = true;
			this.allTypesRadioButton.Location = new System.Drawing.Point(8, 23);
			this.allTypesRadioButton.Name = "allTypesRadioButton";
			this.allTypesRadioButton.Size = new System.Drawing.Size(134, 17);
			this.allTypesRadioButton.TabIndex = 10;
			this.allTypesRadioButton.Text = "All Types of Collections";
			this.allTypesRadioButton.UseVisualStyleBackColor = true;
			this.allTypesRadioButton.CheckedChanged += new System.EventHandler(this.allTypesRadioButton_CheckedChanged);
			// 
			// collectionTypeListBox
			// 
			this.collectionTypeListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.collectionTypeListBox.FormattingEnabled = true;
			this.collectionTypeListBox.Location = new System.Drawing.Point(115, 49);
			this.collectionTypeListBox.Name = "collectionTypeListBox";
			this.collectionTypeListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.collectionTypeListBox.Size = new System.Drawing.Size(272, 212);
			this.collectionTypeListBox.TabIndex = 9;
			this.collectionTypeListBox.SelectedIndexChanged += new System.EventHandler(this.collectionTypeListBox_SelectedIndexChanged);
			// 
			// stateGroupBox
			// 
			this.stateGroupBox.Controls.Add(this.pickedStatesRadioButton);
			this.stateGroupBox.Controls.Add(this.allStatesRadioButton);
			this.stateGroupBox.Controls.Add(this.stateListBox);
			this.stateGroupBox.Location = new System.Drawing.Point(12, 292);
			this.stateGroupBox.Name = "stateGroupBox";
			this.stateGroupBox.Size = new System.Drawing.Size(393, 142);
			this.stateGroupBox.TabIndex = 12;
			this.stateGroupBox.TabStop = false;
			this.stateGroupBox.Text = "State Grants";
			// 
			// pickedStatesRadioButton
			// 
			this.pickedStatesRadioButton.AutoSize = true;
			this.pickedStatesRadioButton.Location = new System.Drawing.Point(8, 48);
			this.pickedStatesRadioButton.Name = "pickedStatesRadioButton";
			this.pickedStatesRadioButton.Size = new System.Drawing.Size(102, 17);
			this.pickedStatesRadioButton.TabIndex = 16;
			this.pickedStatesRadioButton.Text = "Specific State(s)";
			this.pickedStatesRadioButton.UseVisualStyleBackColor = true;
			this.pickedStatesRadioButton.CheckedChanged += new System.EventHandler(this.pickedStatesRadioButton_CheckedChanged);
			// 
			// allStatesRadioButton
			// 
			this.allStatesRadioButton.AutoSize = true;
			this.allStatesRadioButton.Location = new System.Drawing.Point(8, 19);
			this.allStatesRadioButton.Name = "allStatesRadioButton";
			this.allStatesRadioButton.Size = new System.Drawing.Size(69, 17);
			this.allStatesRadioButton.TabIndex = 15;
			this.allStatesRadioButton.Text = "All States";
			this.allStatesRadioButton.UseVisualStyleBackColor = true;
			this.allStatesRadioButton.CheckedChanged += new System.EventHandler(this.allStatesRadioButton_CheckedChanged);
			// 
			// stateListBox
			// 
			this.stateListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.stateListBox.FormattingEnabled = true;
			this.stateListBox.Location = new System.Drawing.Point(115, 48);
			this.stateListBox.Name = "stateListBox";
			this.stateListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.stateListBox.Size = new System.Drawing.Size(272, 82);
			this.stateListBox.TabIndex = 14;
			this.stateListBox.SelectedIndexChanged += new System.EventHandler(this.stateListBox_SelectedIndexChanged);
			// 
			// AccessPickerForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new System.Drawing.Size(417, 477);
			this.Controls.Add(this.stateGroupBox);
			this.Controls.Add(this.collectionTypeGroupBox);
			this.Controls.Add(this.mCancelButton);
			this.Controls.Add(this.mOKButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AccessPickerForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Form1";
			this.collectionTypeGroupBox.ResumeLayout(false);
			this.collectionTypeGroupBox.PerformLayout();
			this.stateGroupBox.ResumeLayout(false);
			this.stateGroupBox.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
