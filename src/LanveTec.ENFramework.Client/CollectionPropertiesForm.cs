/*
 * Shows and edits the properties of one collection in a three-tab dialog: general facts, direct
 * and inherited access grants, and transition type grants. The constructor builds the controls,
 * and Initialize must be called next to fill them from the collection and connection and to
 * subscribe to the connection's privilege events. Grant edits are made on the collection's grant
 * lists, and rows appear or change in the list views when PrivilegeAdded, PrivilegeChanged or
 * PrivilegeDeleted fire; removing transition type grants also deletes their rows directly.
 * CheckEnableState recomputes the access label, the privilege combo box and the remove buttons
 * after every selection or grant change, and FormClosed unsubscribes the three handlers.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;

#endregion

namespace LanveTec.ENFramework.Client
{
	internal class CollectionPropertiesForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Only builds the controls; Initialize must be called afterwards, because it writes into
        /// the controls created here and no data is shown until it runs.
        /// </summary>
        public CollectionPropertiesForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Fills every tab from the collection and wires the form to the connection's privilege
        /// events. The connection is cast to ENCConnection, and the collection is later cast to
        /// ENCCollection, so other implementations of the interfaces fail here with an invalid
        /// cast. canEditCollection combines with IsAdministrable to decide whether the grant
        /// controls stay visible.
        /// </summary>
        internal void Initialize(ICollection collection, IConnection connection, bool canEditCollection)
        {
            mCollection = collection;
            // Kept as ENCConnection because later code needs members such as People,
            // AccessPrivileges, UserCollectionTypeKey and Log.
            mConnection = (ENCConnection)connection;

            // Starting point for the object picker in both grant dialogs; it is passed by ref
            // there, so a pick can change where the next one starts.
            mDefaultAddCollection = mConnection.LoggedInUserHomeCollection;
            mDefaultAddTransitionTypeCollection = mDefaultAddCollection;

            this.canEditCollection = canEditCollection;

            // mCollectionGrants is only loaded while connected; LoadTargetPrivileges reads it, and
            // that method is reached only through the connected branch below.
            if (mConnection.IsConnected)
            {
                this.mCollectionGrants = collection.CollectionGrants;
            }

            mNameTextBox.Text = collection.Name;
            this.Text = collection.Name + " Properties";
            mOwnerTextBox.Text = mConnection.People[mCollection.OwnerKey].Name;
            // Singular only for exactly one child, so 0 shows "0 items" and 5 shows "5 items".
            if (mCollection.Children.Count == 1)
                mContentsTextBox.Text = "1 item";
            else
                mContentsTextBox.Text = mCollection.Children.Count.ToString() + " items";

            //This added condition is necessary to circumvent a reported fault and will probably never be necessary to make E/N2 smarter
            //than this - it will never be what we want it to be.
            if (((ENCCollection)mCollection).IsNewOfflineCollection)
            {
                // New offline collections are checked first, so they show this text even when they
                // are also not auditable.
                mCreatedTextBox.Text = "Not Yet Established";
                mLastModifiedTextBox.Text = "Not Yet Established";
                mStatusTextBox.Text = "Not Yet Established";
            }
            else if(!mCollection.IsAuditable)
            {
                mCreatedTextBox.Text = "Not Auditable";
                mLastModifiedTextBox.Text = "Not Auditable";
                mStatusTextBox.Text = "Not Auditable";
            }
            else
            {
                // Long date ("D"), long time ("T") and the bias string, all joined with single
                // spaces.
                mCreatedTextBox.Text = mCollection.CreationDate.LocalDate.ToString("D") + " " + mCollection.CreationDate.LocalDate.ToString("T") + " " + mCollection.CreationDate.BiasString();
                mLastModifiedTextBox.Text = mCollection.ModifiedDate.LocalDate.ToString("D") + " " + mCollection.ModifiedDate.LocalDate.ToString("T") + " " + mCollection.ModifiedDate.BiasString();
                // A null state is shown as "Created" instead of throwing on State.Name.
                mStatusTextBox.Text = mCollection.State == null ? "Created" : mCollection.State.Name;
            }

            // Checks run in this order and the first match wins; a template falls through to the
            // collection type name with " Template" added.
            if (mCollection is ISectionType)
            {
                mTypeTextBox.Text = "Section Type";
            }
            else if (mCollection is ICollectionType)
            {
                mTypeTextBox.Text = "Collection Type";
            }
            else if (mCollection.IsTemplate)
            {
                mTypeTextBox.Text = mCollection.CollectionType.Name + " Template";
            }
            else
            {
                mTypeTextBox.Text = mCollection.CollectionType.Name;
            }

            // Zero means no autosave; any other value is shown as whole minutes, for example 10
            // gives "10 minutes". mEditAutosaveButton_Click repeats this formatting.
            if (mCollection.AutosaveInterval == 0)
                mAutosaveTextBox.Text = "None";
            else
                mAutosaveTextBox.Text = mCollection.AutosaveInterval.ToString() + " minutes";

            // Offline there is no grant data to show, so both security tabs are removed and
            // autosave cannot be edited.
            if (!mConnection.IsConnected)
            {
                tabControl1.TabPages.Remove(mCollectionPropertiesTabPage);
                tabControl1.TabPages.Remove(mTransitionPropertiesTabPage);
                mEditAutosaveButton.Visible = false;
            }
            else
            {
                // Without both administrative rights on the collection and the caller's
                // permission, the grant lists stay readable but every control that could change a
                // grant is hidden or disabled.
                if (!(mCollection.IsAdministrable && canEditCollection))
                {
                    //User can't change so hide all permission control
                    mRemoveButton.Visible = false;
                    mAddNameButton.Visible = false;
                    mTypeOfAccessLabel.Visible = false;
                    mPermissionListBox.Visible = false;
                    mTargetListView.HideSelection = true;
                    mAddTransitionTypeButton.Visible = false;
                    mRemoveTransitionTypeButton.Visible = false;
                    mTransitionTypeListView.Enabled = false;
                    mTransitionTypeListView.HideSelection = true;
                    mEditAutosaveButton.Visible = false;
                }
                else
                {
                    // Autosave editing also needs the collection to be editable, on top of the
                    // checks above.
                    if (!mCollection.IsEditable)
                    {
                        mEditAutosaveButton.Visible = false;
                    }
                    else
                    {
                        mEditAutosaveButton.Visible = true;
                    }
                }
                LoadPrivileges();
                // Configuration collections keep the access tab but lose the transition tab.
                if (mCollection is IConfigurationCollection)
                {
                    tabControl1.TabPages.Remove(mTransitionPropertiesTabPage);
                }
            }

            // Added after the grants are loaded; these are the choices CheckEnableState selects
            // from, with a "-" entry added at the top when no single privilege applies.
            foreach (IPrivilege privilege in mConnection.AccessPrivileges)
            {
                mPermissionListBox.Items.Add(privilege);
            }

            // Both remove buttons start disabled; CheckEnableState then sets mRemoveButton from
            // the current selection.
            mRemoveButton.Enabled = false;
            mRemoveTransitionTypeButton.Enabled = false;
            CheckEnableState();

            // Delegates are kept in fields so FormClosed can unsubscribe the same instances;
            // subscribing last means no event reaches the form before its lists are filled.
            this.privilegeAddedEventHandler = new System.EventHandler<PrivilegeEventArgs>(this.CollectionPropertiesForm_PrivilegeAdded);
            this.privilegeChangedEventHandler = new System.EventHandler<PrivilegeEventArgs>(this.CollectionPropertiesForm_PrivilegeChanged);
            this.privilegeDeletedEventHandler = new System.EventHandler<PrivilegeEventArgs>(this.CollectionPropertiesForm_PrivilegeDeleted);
            ((ENCConnection)(collection.Connection)).PrivilegeAdded += privilegeAddedEventHandler;
            ((ENCConnection)(collection.Connection)).PrivilegeChanged += privilegeChangedEventHandler;
            ((ENCConnection)(collection.Connection)).PrivilegeDeleted += privilegeDeletedEventHandler;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CollectionPropertiesForm_FormClosed);
        }

        /// <summary>
        /// Unsubscribes from the connection so it stops calling into a closed form. The null check
        /// makes a second call do nothing.
        /// </summary>
        private void CollectionPropertiesForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            if (this.privilegeAddedEventHandler != null)
            {
                ((ENCConnection)(mCollection.Connection)).PrivilegeAdded -= privilegeAddedEventHandler;
                ((ENCConnection)(mCollection.Connection)).PrivilegeChanged -= privilegeChangedEventHandler;
                ((ENCConnection)(mCollection.Connection)).PrivilegeDeleted -= privilegeDeletedEventHandler;
                this.privilegeAddedEventHandler = null;
                this.privilegeChangedEventHandler = null;
                this.privilegeDeletedEventHandler = null;
            }
        }

        /// <summary>
        /// Only grants whose container is this collection get a row; transition type grants go to
        /// the transition list, all others to the access list. The row Tag holds the grant and the
        /// sub-item Tag its privilege, which is how the change and delete handlers and
        /// CheckEnableState find them later.
        /// </summary>
        private void CollectionPropertiesForm_PrivilegeAdded(object sender, PrivilegeEventArgs e)
        {
            if (e.PrivilegeInstance.Container == mCollection)
            {
                ListViewItem newrow;
                
                if (e.PrivilegeInstance is ENCTransitionTypeGrant)
                {
                    newrow = mTransitionTypeListView.Items.Add(e.PrivilegeInstance.Target.Name);
                }
                else
                {
                    newrow = mTargetListView.Items.Add(e.PrivilegeInstance.Target.Name);                    
                }
                newrow.Tag = e.PrivilegeInstance;
                
                ListViewItem.ListViewSubItem subitem = newrow.SubItems.Add(e.PrivilegeInstance.Description(DescriptionUsages.List));
                subitem.Tag = e.PrivilegeInstance.Privilege;
                
                // The new row can make a column too narrow, so widths are recomputed on the list
                // that received it.
                CheckColumnWidths(newrow.ListView);
                newrow.EnsureVisible();
            }
            this.CheckEnableState();
        }

        /// <summary>
        /// Finds the row by reference equality of its Tag with the deleted grant, and stops at the
        /// first match. No container check is made, since a row can only match a grant that was
        /// shown here.
        /// </summary>
        private void CollectionPropertiesForm_PrivilegeDeleted(object sender, PrivilegeEventArgs e)
        {
            ListView.ListViewItemCollection items;
            if (e.PrivilegeInstance is ENCTransitionTypeGrant)
            {
                items = mTransitionTypeListView.Items;
            }
            else
            {
                items = mTargetListView.Items;
            }

            foreach (ListViewItem row in items)
            {
                if (row.Tag == e.PrivilegeInstance)
                {
                    items.Remove(row);
                    break;
                }
            }

            this.CheckEnableState();
        }

        /// <summary>
        /// Updates only the privilege column of the matching row, then refreshes widths and control
        /// states; if no row matches, nothing changes, not even the enable state.
        /// </summary>
        private void CollectionPropertiesForm_PrivilegeChanged(object sender, PrivilegeEventArgs e)
        {
            ListView targetView;
            if (e.PrivilegeInstance is ENCTransitionTypeGrant)
            {
                targetView = mTransitionTypeListView;
            }
            else
            {
                targetView = mTargetListView;
            }
            foreach (ListViewItem row in targetView.Items)
            {
                if (row.Tag == e.PrivilegeInstance)
                {
                    row.SubItems[1].Text = ((IENObject)e.PrivilegeInstance).Description(DescriptionUsages.List);
                    row.SubItems[1].Tag = e.PrivilegeInstance.Privilege;
                    CheckColumnWidths(targetView);
                    CheckEnableState();
                    break;
                }
            }
        }

        /// <summary>
        /// Fills the inherited access list from three sources, then the assigned access list, then
        /// the inherited and assigned transition type lists. Inherited collection grants show the
        /// privilege name, while access type and access state grants show their list description
        /// and leave the sub-item Tag null.
        /// </summary>
        private void LoadPrivileges()
        {
            ListViewItem newrow;
            ListViewItem.ListViewSubItem subitem;

            // Add Inherited Collection Grants
            foreach (IPrivilegeInstance grant in ((ENCCollection)mCollection).InheritedCollectionGrants)
            {
                newrow = mInheritedListView.Items.Add(grant.Target.Name);
                newrow.Tag = grant;
                subitem = newrow.SubItems.Add(grant.Privilege.Name);
                subitem.Tag = grant.Privilege;
            }

            // Add Inherited Access Type grants
            foreach (ENCAccessTypeGrant grant in ((ENCCollection)mCollection).InheritedAccessTypeGrants)
            {
                newrow = mInheritedListView.Items.Add(grant.Target.Name);
                newrow.Tag = grant;
                subitem = newrow.SubItems.Add(grant.Description(DescriptionUsages.List));
                subitem.Tag = null;
            }

            // Add Inherited Access State grants
            foreach (ENCAccessStateGrant grant in ((ENCCollection)mCollection).InheritedAccessStateGrants)
            {
                newrow = mInheritedListView.Items.Add(grant.Target.Name);
                newrow.Tag = grant;
                subitem = newrow.SubItems.Add(grant.Description(DescriptionUsages.List));
                subitem.Tag = null;
            }

            // Widths are only adjusted when there is at least one inherited row; an empty list
            // keeps its designer widths.
            if (mInheritedListView.Items.Count > 0)
            {
                CheckColumnWidths(mInheritedListView);
            }

            this.LoadTargetPrivileges();

            // Add Inherited Transition Type grants
            foreach (IPrivilegeInstance grant in ((ENCCollection)mCollection).InheritedTransitionTypeGrants)
            {
                newrow = mInheritedTransitionTypeListView.Items.Add(grant.Target.Name);
                newrow.Tag = grant;
                subitem = newrow.SubItems.Add(grant.Description(DescriptionUsages.List));
                subitem.Tag = grant.Privilege;
            }

            if (mInheritedTransitionTypeListView.Items.Count > 0)
            {
                CheckColumnWidths(mInheritedTransitionTypeListView);
            }

            this.LoadTransitionTypePrivileges();
        }


        /// <summary>
        /// Collection grants, access type grants and access state grants all go into the one
        /// assigned access list; the list sorts rows by grantee name, so their order here is not
        /// kept.
        /// </summary>
        private void LoadTargetPrivileges()
        {
            foreach (IPrivilegeInstance grant in mCollectionGrants.Items)
            {
                InsertAccessGrant(grant);
            }

            foreach (ENCAccessTypeGrant grant in ((ENCCollection)mCollection).AccessTypeGrants.Items)
            {
                InsertAccessGrant(grant);
            }

            foreach (ENCAccessStateGrant grant in ((ENCCollection)mCollection).AccessStateGrants.Items)
            {
                InsertAccessGrant(grant);
            }

            CheckColumnWidths(mTargetListView);
        }

        /// <summary>
        /// Sizes each column to the wider of its header and its content, then stretches the last
        /// column over any leftover space. For example, header widths 60 and 60 with content widths
        /// 120 and 80 give 120 + 80 = 200; with a display width of 375 the last column grows to 80
        /// + 175 = 255. With no rows, columns fit their headers only.
        /// </summary>
        private static void CheckColumnWidths(ListView listView)
        {
            int colwidth = 0;
            int desiredwidth;

            foreach (ColumnHeader column in listView.Columns)
            {
                column.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                if (listView.Items.Count > 0)
                {
                    // Remember the header width so content sizing can only widen the column, never
                    // cut the header text.
                    desiredwidth = column.Width;
                    column.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                    if (column.Width < desiredwidth)
                    {
                        column.Width = desiredwidth;
                    }
                }
                colwidth += column.Width;
            }

            int requiredwidth = listView.DisplayRectangle.Width;
            if (colwidth < requiredwidth)
            {
                listView.Columns[listView.Columns.Count - 1].Width += requiredwidth - colwidth;
            }
        }

        /// <summary>
        /// Same row layout as the event handlers: Tag is the grant and the sub-item Tag is its
        /// privilege.
        /// </summary>
        private void InsertAccessGrant(IPrivilegeInstance grant)
        {
            ListViewItem newrow = mTargetListView.Items.Add(grant.Target.Name);
            newrow.Tag = grant;
            ListViewItem.ListViewSubItem subitem = newrow.SubItems.Add(grant.Description(DescriptionUsages.List));
            subitem.Tag = grant.Privilege;
        }

        /// <summary>
        /// Reads only the collection's own transition type grants; the inherited ones are added by
        /// LoadPrivileges.
        /// </summary>
        private void LoadTransitionTypePrivileges()
        {
            IPrivilegeInstances targetObjects = ((ENCCollection)mCollection).TransitionTypeGrants;

            foreach (IPrivilegeInstance instance in targetObjects.Items)
            {
                ListViewItem newrow = mTransitionTypeListView.Items.Add(instance.Target.Name);
                newrow.Tag = instance;
                ListViewItem.ListViewSubItem subitem = newrow.SubItems.Add(instance.Description(DescriptionUsages.List));
                subitem.Tag = instance.Privilege;
            }

            CheckColumnWidths(mTransitionTypeListView);
        }

        /// <summary>
        /// Derives the access label, the privilege combo box and the button states from the current
        /// selections. The combo box shows the one privilege shared by every selected access row,
        /// or "-" when nothing is selected or the rows differ. This method runs after every
        /// selection change, grant event and grant dialog, so any new control that depends on the
        /// selection belongs here.
        /// </summary>
        private void CheckEnableState()
        {
            // Determine state of privilege controls
            IPrivilege sharedpriv = null;
            bool nosharedpriv = false;
            string labeltext;
            bool grantedToUsers = false;
            bool grantedToGroups = false;

            int rowsRemaining = this.mTargetListView.SelectedItems.Count;
          
            // With one row the label names its grantee; with several it says whether they are
            // users, groups or both, based on whether each grantee's collection type key equals
            // the connection's user collection type key.
            switch (this.mTargetListView.SelectedItems.Count)
            {
                case 0:
                    labeltext = "Type of Access:";
                    break;
                case 1:
                    labeltext = "Type of Access for " + this.mTargetListView.SelectedItems[0].Text + ": ";
                    sharedpriv = ((IPrivilegeInstance)this.mTargetListView.SelectedItems[0].Tag).Privilege;
                    break;
                default:
                    labeltext = "Type of Access for selected ";
                   foreach (ListViewItem row in mTargetListView.SelectedItems)
                    {
                        if (((IPrivilegeInstance)row.Tag).Target.CollectionType.Key == mConnection.UserCollectionTypeKey)
                        {
                            grantedToUsers = true;
                        }
                        else
                        {
                            grantedToGroups = true;
                        }
                        // Once two privileges differ, nosharedpriv stays true; a later row can set
                        // sharedpriv again, but the outcome is still "-". For example Read, Read,
                        // Write ends with "-".
                        if (sharedpriv == null)
                        {
                            sharedpriv = ((IPrivilegeInstance)row.Tag).Privilege;
                        }
                        else if (sharedpriv != ((IPrivilegeInstance)row.Tag).Privilege)
                        {
                            nosharedpriv = true;
                            sharedpriv = null;
                        }
                    }
                    if (grantedToUsers && grantedToGroups)
                    {
                        labeltext = "Type of Access for Selected Groups & Users:";
                    }
                    else if (grantedToUsers)
                    {
                        labeltext = "Type of Access for Selected Users:";
                    }
                    else if (grantedToGroups)
                    {
                        labeltext = "Type of Access for Selected Groups:";
                    }
                    break;
            }

            this.mTypeOfAccessLabel.Text = labeltext;
            // Keeps the label right-aligned 3 pixels left of the combo box as its text width
            // changes: combo box Left 276 and label width 84 give Left 189.
            this.mTypeOfAccessLabel.Left = mPermissionListBox.Left - 3 - mTypeOfAccessLabel.Width;

            //Set the state controls based on selection
            if (rowsRemaining == 0)
            {
                this.mRemoveButton.Enabled = false;
            }
            else
            {
                this.mRemoveButton.Enabled = true;
            }

            // The combo box only applies to selected access rows, so with none selected it is
            // disabled.
            this.mPermissionListBox.Enabled = rowsRemaining > 0;
            this.mTypeOfAccessLabel.Enabled = rowsRemaining > 0;
            
            //this line prevents the subsequent code from trying to set the permission list box, since at
            // the time we are already setting it based on the selection of the list.
            this.mSuppressSetPermissionListBox = true;
           
            // Setting SelectedItem raises SelectedIndexChanged; the suppress flag set just above
            // makes that handler return instead of writing the displayed privilege back onto the
            // grants.
            if (sharedpriv != null && !nosharedpriv)
            {
                if (mPermissionListBox.SelectedItem != sharedpriv)
                {
                    mPermissionListBox.SelectedItem = sharedpriv;
                }
                if (mPermissionListBox.Items.Contains("-"))
                {
                    mPermissionListBox.Items.Remove("-");
                }
            }
            else
            {
                if (!mPermissionListBox.Items.Contains("-"))
                {
                    // "-" is a string, not an IPrivilege, so picking it is ignored by
                    // mPermissionListBox_SelectedIndexChanged.
                    mPermissionListBox.Items.Insert(0, "-");
                }
                mPermissionListBox.SelectedItem = "-";
            }

            //this line allows the code to set the permission list box if the user pics something in the list.
            this.mSuppressSetPermissionListBox = false;
            // Transition type removal only needs at least one selected transition row.
            this.mRemoveTransitionTypeButton.Enabled = this.mTransitionTypeListView.SelectedItems.Count > 0;
       }


        /// <summary>
        /// Lets the user pick a grantee, then creates the grant. Configuration collections get a
        /// Read grant directly; other collections open AccessPickerForm to choose the access. New
        /// rows appear through the PrivilegeAdded handler.
        /// </summary>
        private void mAddNameButton_Click(object sender, System.EventArgs e)
        {
            mConnection.Log.Write(GetType(), "mAddNameButton_Click", "Add Button in Collection Security Tab Clicked");

            try
            {
                // The filter gets the collection's current grants, so the picker can take existing
                // grantees into account. A null result means the picker was cancelled.
                ENCCollection selected = (ENCCollection)ObjectPicker.PickCollection(mConnection, ref mDefaultAddCollection, new PermissionFilter(mCollection.CollectionGrants, mConnection), "PM", "Grant Access To User Or Group", "Continue");

                if (selected != null)
                {
                    if (mCollection is IConfigurationCollection)
                    {
                        try
                        {
                            ((ENCCollectionGrants)((ENCCollection)mCollection).CollectionGrants).Add(new Key((int)CoreObjectsPrivilege.Read), selected);
                        }
                        catch (Exception ex)
                        {
                            // Resets the wait cursor before reporting the failed add so the error
                            // dialog is shown with the normal cursor.
                            Application.UseWaitCursor = false;
                            ErrorReport.Show(ex, "Error Adding Collection Grant", mConnection);
                        }
                    }
                    else
                    {
                        using (AccessPickerForm dialog = new AccessPickerForm())
                        {
                            dialog.Initialize((ENCCollection)mCollection, selected);
                            dialog.ShowDialog(this);
                        }
                    }
                }

                CheckEnableState();
            }
            catch (Exception ex)
            {
                ErrorReport.Show(ex, "Error Adding Privilege", mConnection);
            }
        }

        /// <summary>
        /// Both the access list and the transition type list use this handler; only the log text
        /// differs, and CheckEnableState covers both lists.
        /// </summary>
        private void mTargetListView_ItemSelectionChanged(object sender, System.Windows.Forms.ListViewItemSelectionChangedEventArgs e)
        {
            if (sender == this.mTransitionTypeListView)
            {
                mConnection.Log.Write(GetType(), "mTargetListView_ItemSelectionChanged", "Item Selected or deselected In Transition Security Tab");
            }
            else
            {
                mConnection.Log.Write(GetType(), "mTargetListView_ItemSelectionChanged", "Item Selected or deselected In Collection Security Tab");
            }
            this.CheckEnableState();         
        }

        /// <summary>
        /// Applies the chosen privilege to every selected access row. Returns early while
        /// CheckEnableState is setting the box itself, and when "-" is chosen, since that entry is
        /// not an IPrivilege.
        /// </summary>
        private void mPermissionListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if(this.mSuppressSetPermissionListBox)
            {
                return;
            }

            mConnection.Log.Write(GetType(), "mPermissionListBox_SelectedIndexChanged", "Permission List Box in Collection Security Tab Clicked");

            if (!(mPermissionListBox.SelectedItem is IPrivilege))
            {
                return;
            }

            try
            {
                IPrivilege newprivilege = (IPrivilege)mPermissionListBox.SelectedItem;

                foreach (ListViewItem item in mTargetListView.SelectedItems)
                {
                    // Rows that already hold the privilege are skipped, so only real changes are
                    // sent; their rows are then updated by the PrivilegeChanged handler.
                    if (((IPrivilegeInstance)item.Tag).Privilege != newprivilege)
                    {
                        ((ENCPrivilegeInstance)item.Tag).SetPrivilege(newprivilege);
                    }
                }
                // Once a real privilege is chosen every selected row shares it, so the "-"
                // placeholder is no longer needed.
                if (mPermissionListBox.Items.Contains("-"))
                {
                    mPermissionListBox.Items.Remove("-");
                }
            }
            catch (Exception ex)
            {
                ErrorReport.Show(ex, "Error Changing Type Of Access", mConnection);
            }
        }

        /// <summary>
        /// Removes each selected grant from the matching list on its container: access state,
        /// access type, or otherwise collection grants. Rows are not deleted here;
        /// CollectionPropertiesForm_PrivilegeDeleted is the code in this form that drops rows whose
        /// Tag matches a deleted grant.
        /// </summary>
        private void mRemoveButton_Click(object sender, System.EventArgs e)
        {
            mConnection.Log.Write(GetType(), "mRemoveButton_Click", "Remove Button in Collection Security Tab Clicked");

            Application.UseWaitCursor = true;

            try
            {
                 foreach (ListViewItem item in mTargetListView.SelectedItems)
                {
                    ENCPrivilegeInstance grant = (ENCPrivilegeInstance)item.Tag;

                    if (grant is ENCAccessStateGrant)
                    {
                        ((ENCCollection)grant.Container).AccessStateGrants.Remove(grant);
                    }
                    else if (grant is ENCAccessTypeGrant)
                    {
                        ((ENCCollection)grant.Container).AccessTypeGrants.Remove(grant);
                    }
                    else
                    {
                        ((ENCCollection)grant.Container).CollectionGrants.Remove(grant);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReport.Show(ex, "Error Removing Permission", mConnection);
            }
            finally
            {
                Application.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Searches only the selected access rows, by reference equality of the Tag, and returns
        /// null when none match.
        /// </summary>
        private ListViewItem GetCollectionGrantItem(ENCPrivilegeInstance pi)
        {
           ListViewItem foundItem = null;
             foreach (ListViewItem item in this.mTargetListView.SelectedItems)
             {
                 if (item.Tag == pi)
                 {
                     foundItem = item;
                     break;
                 }
             }
            return foundItem;
        }

        /// <summary>
        /// Deletes the selected transition type grants, then their rows.
        /// </summary>
        private void mRemoveTransitionTypeButton_Click(object sender, EventArgs e)
        {
            mConnection.Log.Write(GetType(), "mRemoveTransitionTypeButton_Click", "Remove Button in Collection Security Tab Clicked");

            Application.UseWaitCursor = true;

            try
            {
                foreach (ListViewItem item in this.mTransitionTypeListView.SelectedItems)
                {
                    ENCPrivilegeInstance grant = (ENCPrivilegeInstance)item.Tag;
                    ((ENCCollection)(grant.Container)).TransitionTypeGrants.Remove(grant);
                }

                // Removing an item also takes it out of SelectedItems, so the loop walks from the
                // last index down and each index stays valid as the collection shrinks.
                for (int count = this.mTransitionTypeListView.SelectedItems.Count - 1; count >= 0; count--)
                {
                    this.mTransitionTypeListView.Items.Remove(this.mTransitionTypeListView.SelectedItems[count]);
                }

                this.CheckEnableState();
            }
            catch (Exception ex)
            {
                ErrorReport.Show(ex, "Error Removing Permission", this.mConnection);
            }
            finally
            {
                Application.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Lets the user pick a grantee, then offers every transition type from the states of
        /// viewable collection types, except those this collection already grants to that grantee.
        /// Each chosen type is granted with the fixed key passed below, and new rows appear through
        /// PrivilegeAdded.
        /// </summary>
        private void mAddTransitionTypeButton_Click(object sender, EventArgs e)
        {
            mConnection.Log.Write(GetType(), "mAddTransitionTypeButton_Click", "Add Button in Transition Security Tab Clicked");

            try
            {
                ENCCollection selected = (ENCCollection)ObjectPicker.PickCollection(mConnection, ref mDefaultAddCollection, new TransitionTypePermissionFilter(), "PM", "Grant Transition Type To User Or Group", "Continue");

                if (selected != null)
                {
                    using (PickerForm dialog = new PickerForm())
                    {
                        ((Control)dialog.AcceptButton).Text = "Grant";
                        foreach (ICollectionType collectionType in mConnection.CollectionTypes)
                        {
                            if (collectionType.IsViewable)
                            {
                                foreach (IState state in collectionType.States)
                                {
                                    foreach (ITransitionType transitionType in state.TransitionTypes)
                                    {
                                        // The skip test needs both the same transition type and
                                        // the same target; the same type granted to someone else
                                        // is still offered.
                                        bool alreadyGranted = false;
                                        foreach (IPrivilegeInstance pi in mCollection.TransitionTypeGrants.Items)
                                        {
                                            if (pi.TransitionType == transitionType && pi.Target == selected)
                                            {
                                                alreadyGranted = true;
                                                break;
                                            }
                                        }
                                        if (!alreadyGranted)
                                        {
                                            dialog.Add(new TransitionTypeDescriptionContainer(transitionType));
                                        }
                                    }
                                }
                            }
                        }

                        dialog.Text = string.Format("Grant Transition Type(s) to {0} for {1}", mCollection.Name, selected.Name);
                        // MultiExtended allows several transition types to be granted in one pass.
                        dialog.SelectionMode = SelectionMode.MultiExtended;
                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            foreach (object o in dialog.SelectedItems)
                            {
                                TransitionTypeDescriptionContainer item = (TransitionTypeDescriptionContainer)o;
                                mCollection.TransitionTypeGrants.Add(item.TransitionType, new Key(2), selected);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReport.Show(ex, "Error Adding Transition Type Privilege", this.mConnection);
            }
        }

        /// <summary>
        /// Opens the autosave editor for this collection and, on OK, stores the new value and shows
        /// AutosaveInterval again with the same "None" or minutes format as Initialize.
        /// </summary>
        private void mEditAutosaveButton_Click(object sender, System.EventArgs e)
        {
            using (frmEditAutosave dialog = new frmEditAutosave())
            {
                try
                {
                    dialog.Collection = mCollection;

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        ((ENCCollection)mCollection).MaxAutosaveInterval = dialog.AutosaveInterval;
                        if (mCollection.AutosaveInterval == 0)
                            mAutosaveTextBox.Text = "None";
                        else
                            mAutosaveTextBox.Text = mCollection.AutosaveInterval.ToString() + " minutes";
                    }
                }
                catch (Exception ex)
                {
                    ErrorReport.Show(ex, "Error Editing Autosave", mConnection);
                }
            }
        }

		/// <summary>
		/// Disposes the designer's component container along with the form; event handlers are
		/// detached in FormClosed, not here.
		/// </summary>
		protected override void  Dispose(bool disposing)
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds the General, Collection Security and Transition Security tabs. Both assigned
		/// grant lists share one ItemSelectionChanged handler and keep their selection visible when
		/// unfocused; every list sorts ascending by grantee. The OK button has DialogResult.OK and
		/// is the AcceptButton, so it closes the dialog. The form title is replaced in Initialize.
		/// </summary>
		private void  InitializeComponent()
		{
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.mGeneralTabPage = new System.Windows.Forms.TabPage();
            this.mEditAutosaveButton = new System.Windows.Forms.Button();
            this.mAutosaveTextBox = new System.Windows.Forms.Label();
            this.mAutosaveLabel = new System.Windows.Forms.Label();
            this.mStatusTextBox = new System.Windows.Forms.Label();
            this.mLastModifiedTextBox = new System.Windows.Forms.Label();
            this.mCreatedTextBox = new System.Windows.Forms.Label();
            this.mContentsTextBox = new System.Windows.Forms.Label();
            this.mTypeTextBox = new System.Windows.Forms.Label();
            this.mOwnerTextBox = new System.Windows.Forms.Label();
            this.mNameTextBox = new System.Windows.Forms.Label();
            this.mStatusLabel = new System.Windows.Forms.Label();
            this.mLastModifiedLabel = new System.Windows.Forms.Label();
            this.mCreatedLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.separator1 = new System.Windows.Forms.GroupBox();
            this.mContentsLabel = new System.Windows.Forms.Label();
            this.mTypeLabel = new System.Windows.Forms.Label();
            this.mOwnerLabel = new System.Windows.Forms.Label();
            this.mNameLabel = new System.Windows.Forms.Label();
            this.mCollectionPropertiesTabPage = new System.Windows.Forms.TabPage();
            this.mTypeOfAccessLabel = new System.Windows.Forms.Label();
            this.mPermissionListBox = new System.Windows.Forms.ComboBox();
            this.mRemoveButton = new System.Windows.Forms.Button();
            this.mAddNameButton = new System.Windows.Forms.Button();
            this.mTargetListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.mAssignedPermissionsLabel = new System.Windows.Forms.Label();
            this.mInheritedListView = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.mInheritedPermissionsLabel = new System.Windows.Forms.Label();
            this.mTransitionPropertiesTabPage = new System.Windows.Forms.TabPage();
            this.mRemoveTransitionTypeButton = new System.Windows.Forms.Button();
            this.mAddTransitionTypeButton = new System.Windows.Forms.Button();
            this.mTransitionTypeListView = new System.Windows.Forms.ListView();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.mInheritedTransitionTypeListView = new System.Windows.Forms.ListView();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.label2 = new System.Windows.Forms.Label();
            this.mOKButton = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.mGeneralTabPage.SuspendLayout();
            this.mCollectionPropertiesTabPage.SuspendLayout();
            this.mTransitionPropertiesTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.mGeneralTabPage);
            this.tabControl1.Controls.Add(this.mCollectionPropertiesTabPage);
            this.tabControl1.Controls.Add(this.mTransitionPropertiesTabPage);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(400, 420);
            this.tabControl1.TabIndex = 0;
            // 
            // mGeneralTabPage
            // 
            this.mGeneralTabPage.Controls.Add(this.mEditAutosaveButton);
            this.mGeneralTabPage.Controls.Add(this.mAutosaveTextBox);
            this.mGeneralTabPage.Controls.Add(this.mAutosaveLabel);
            this.mGeneralTabPage.Controls.Add(this.mStatusTextBox);
            this.mGeneralTabPage.Controls.Add(this.mLastModifiedTextBox);
            this.mGeneralTabPage.Controls.Add(this.mCreatedTextBox);
            this.mGeneralTabPage.Controls.Add(this.mContentsTextBox);
            this.mGeneralTabPage.Controls.Add(this.mTypeTextBox);
            this.mGeneralTabPage.Controls.Add(this.mOwnerTextBox);
            this.mGeneralTabPage.Controls.Add(this.mNameTextBox);
            this.mGeneralTabPage.Controls.Add(this.mStatusLabel);
            this.mGeneralTabPage.Controls.Add(this.mLastModifiedLabel);
            this.mGeneralTabPage.Controls.Add(this.mCreatedLabel);
            this.mGeneralTabPage.Controls.Add(this.groupBox1);
            this.mGeneralTabPage.Controls.Add(this.separator1);
            this.mGeneralTabPage.Controls.Add(this.mContentsLabel);
            this.mGeneralTabPage.Controls.Add(this.mTypeLabel);
            this.mGeneralTabPage.Controls.Add(this.mOwnerLabel);
            this.mGeneralTabPage.Controls.Add(this.mNameLabel);
            this.mGeneralTabPage.Location = new System.Drawing.Point(4, 22);
            this.mGeneralTabPage.Name = "mGeneralTabPage";
            this.mGeneralTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.mGeneralTabPage.Size = new System.Drawing.Size(392, 394);
            this.mGeneralTabPage.TabIndex = 0;
            this.mGeneralTabPage.Text = "General";
            this.mGeneralTabPage.UseVisualStyleBackColor = true;
            // 
            // mEditAutosaveButton
            // 
            this.mEditAutosaveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mEditAutosaveButton.Location = new System.Drawing.Point(253, 157);
            this.mEditAutosaveButton.Name = "mEditAutosaveButton";
            this.mEditAutosaveButton.Size = new System.Drawing.Size(133, 25);
            this.mEditAutosaveButton.TabIndex = 27;
            this.mEditAutosaveButton.Text = "Edit Autosave Interval...";
            this.mEditAutosaveButton.UseVisualStyleBackColor = true;
            this.mEditAutosaveButton.Click += new System.EventHandler(this.mEditAutosaveButton_Click);
            // 
            // mAutosaveTextBox
            // 
            this.mAutosaveTextBox.AutoSize = true;
            this.mAutosaveTextBox.Location = new System.Drawing.Point(105, 163);
            this.mAutosaveTextBox.Name = "mAutosaveTextBox";
            this.mAutosaveTextBox.Size = new System.Drawing.Size(54, 13);
            this.mAutosaveTextBox.TabIndex = 26;
            this.mAutosaveTextBox.Text = "AutoSave";
            this.mAutosaveTextBox.UseMnemonic = false;
            // 
            // mAutosaveLabel
            // 
            this.mAutosaveLabel.AutoSize = true;
            this.mAutosaveLabel.Location = new System.Drawing.Point(6, 163);
            this.mAutosaveLabel.Name = "mAutosaveLabel";
            this.mAutosaveLabel.Size = new System.Drawing.Size(93, 13);
            this.mAutosaveLabel.TabIndex = 25;
            this.mAutosaveLabel.Text = "Autosave Interval:";
            // 
            // mStatusTextBox
            // 
            this.mStatusTextBox.AutoSize = true;
            this.mStatusTextBox.Location = new System.Drawing.Point(105, 129);
            this.mStatusTextBox.Name = "mStatusTextBox";
            this.mStatusTextBox.Size = new System.Drawing.Size(37, 13);
            this.mStatusTextBox.TabIndex = 24;
            this.mStatusTextBox.Text = "Status";
            this.mStatusTextBox.UseMnemonic = false;
            // 
            // mLastModifiedTextBox
            // 
            this.mLastModifiedTextBox.AutoSize = true;
            this.mLastModifiedTextBox.Location = new System.Drawing.Point(105, 112);
            this.mLastModifiedTextBox.Name = "mLastModifiedTextBox";
            this.mLastModifiedTextBox.Size = new System.Drawing.Size(70, 13);
            this.mLastModifiedTextBox.TabIndex = 23;
            this.mLastModifiedTextBox.Text = "Last Modified";
            this.mLastModifiedTextBox.UseMnemonic = false;
            // 
            // mCreatedTextBox
            // 
            this.mCreatedTextBox.AutoSize = true;
            this.mCreatedTextBox.Location = new System.Drawing.Point(105, 95);
            this.mCreatedTextBox.Name = "mCreatedTextBox";
            this.mCreatedTextBox.Size = new System.Drawing.Size(44, 13);
            this.mCreatedTextBox.TabIndex = 22;
            this.mCreatedTextBox.Text = "Created";
            this.mCreatedTextBox.UseMnemonic = false;
            // 
            // mContentsTextBox
            // 
            this.mContentsTextBox.AutoSize = true;
            this.mContentsTextBox.Location = new System.Drawing.Point(105, 63);
            this.mContentsTextBox.Name = "mContentsTextBox";
            this.mContentsTextBox.Size = new System.Drawing.Size(49, 13);
            this.mContentsTextBox.TabIndex = 21;
            this.mContentsTextBox.Text = "Contents";
            this.mContentsTextBox.UseMnemonic = false;
            // 
            // mTypeTextBox
            // 
            this.mTypeTextBox.AutoSize = true;
            this.mTypeTextBox.Location = new System.Drawing.Point(105, 46);
            this.mTypeTextBox.Name = "mTypeTextBox";
            this.mTypeTextBox.Size = new System.Drawing.Size(31, 13);
            this.mTypeTextBox.TabIndex = 20;
            this.mTypeTextBox.Text = "Type";
            this.mTypeTextBox.UseMnemonic = false;
            // 
            // mOwnerTextBox
            // 
            this.mOwnerTextBox.AutoSize = true;
            this.mOwnerTextBox.Location = new System.Drawing.Point(105, 29);
            this.mOwnerTextBox.Name = "mOwnerTextBox";
            this.mOwnerTextBox.Size = new System.Drawing.Size(38, 13);
            this.mOwnerTextBox.TabIndex = 19;
            this.mOwnerTextBox.Text = "Owner";
            this.mOwnerTextBox.UseMnemonic = false;
            // 
            // mNameTextBox
            // 
            this.mNameTextBox.AutoSize = true;
            this.mNameTextBox.Location = new System.Drawing.Point(105, 12);
            this.mNameTextBox.Name = "mNameTextBox";
            this.mNameTextBox.Size = new System.Drawing.Size(35, 13);
            this.mNameTextBox.TabIndex = 18;
            this.mNameTextBox.Text = "Name";
            this.mNameTextBox.UseMnemonic = false;
            // 
            // mStatusLabel
            // 
            this.mStatusLabel.AutoSize = true;
            this.mStatusLabel.Location = new System.Drawing.Point(6, 129);
            this.mStatusLabel.Name = "mStatusLabel";
            this.mStatusLabel.Size = new System.Drawing.Size(40, 13);
            this.mStatusLabel.TabIndex = 17;
            this.mStatusLabel.Text = "Status:";
            // 
            // mLastModifiedLabel
            // 
            this.mLastModifiedLabel.AutoSize = true;
            this.mLastModifiedLabel.Location = new System.Drawing.Point(6, 112);
            this.mLastModifiedLabel.Name = "mLastModifiedLabel";
            this.mLastModifiedLabel.Size = new System.Drawing.Size(73, 13);
            this.mLastModifiedLabel.TabIndex = 16;
            this.mLastModifiedLabel.Text = "Last Modified:";
            // 
            // mCreatedLabel
            // 
            this.mCreatedLabel.AutoSize = true;
            this.mCreatedLabel.Location = new System.Drawing.Point(6, 95);
            this.mCreatedLabel.Name = "mCreatedLabel";
            this.mCreatedLabel.Size = new System.Drawing.Size(47, 13);
            this.mCreatedLabel.TabIndex = 15;
            this.mCreatedLabel.Text = "Created:";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Location = new System.Drawing.Point(6, 147);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(380, 6);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            // 
            // separator1
            // 
            this.separator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.separator1.Location = new System.Drawing.Point(6, 79);
            this.separator1.Name = "separator1";
            this.separator1.Size = new System.Drawing.Size(380, 6);
            this.separator1.TabIndex = 13;
            this.separator1.TabStop = false;
            // 
            // mContentsLabel
            // 
            this.mContentsLabel.AutoSize = true;
            this.mContentsLabel.Location = new System.Drawing.Point(6, 63);
            this.mContentsLabel.Name = "mContentsLabel";
            this.mContentsLabel.Size = new System.Drawing.Size(52, 13);
            this.mContentsLabel.TabIndex = 12;
            this.mContentsLabel.Text = "Contents:";
            // 
            // mTypeLabel
            // 
            this.mTypeLabel.AutoSize = true;
            this.mTypeLabel.Location = new System.Drawing.Point(6, 46);
            this.mTypeLabel.Name = "mTypeLabel";
            this.mTypeLabel.Size = new System.Drawing.Size(34, 13);
            this.mTypeLabel.TabIndex = 11;
            this.mTypeLabel.Text = "Type:";
            // 
            // mOwnerLabel
            // 
            this.mOwnerLabel.AutoSize = true;
            this.mOwnerLabel.Location = new System.Drawing.Point(6, 29);
            this.mOwnerLabel.Name = "mOwnerLabel";
            this.mOwnerLabel.Size = new System.Drawing.Size(41, 13);
            this.mOwnerLabel.TabIndex = 10;
            this.mOwnerLabel.Text = "Owner:";
            // 
            // mNameLabel
            // 
            this.mNameLabel.AutoSize = true;
            this.mNameLabel.Location = new System.Drawing.Point(6, 12);
            this.mNameLabel.Name = "mNameLabel";
            this.mNameLabel.Size = new System.Drawing.Size(38, 13);
            this.mNameLabel.TabIndex = 9;
            this.mNameLabel.Text = "Name:";
            // 
            // mCollectionPropertiesTabPage
            // 
            this.mCollectionPropertiesTabPage.Controls.Add(this.mTypeOfAccessLabel);
            this.mCollectionPropertiesTabPage.Controls.Add(this.mPermissionListBox);
            this.mCollectionPropertiesTabPage.Controls.Add(this.mRemoveButton);
            this.mCollectionPropertiesTabPage.Controls.Add(this.mAddNameButton);
            this.mCollectionPropertiesTabPage.Controls.Add(this.mTargetListView);
            this.mCollectionPropertiesTabPage.Controls.Add(this.mAssignedPermissionsLabel);
            this.mCollectionPropertiesTabPage.Controls.Add(this.mInheritedListView);
            this.mCollectionPropertiesTabPage.Controls.Add(this.mInheritedPermissionsLabel);
            this.mCollectionPropertiesTabPage.Location = new System.Drawing.Point(4, 22);
            this.mCollectionPropertiesTabPage.Name = "mCollectionPropertiesTabPage";
            this.mCollectionPropertiesTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.mCollectionPropertiesTabPage.Size = new System.Drawing.Size(392, 394);
            this.mCollectionPropertiesTabPage.TabIndex = 1;
            this.mCollectionPropertiesTabPage.Text = "Collection Security";
            this.mCollectionPropertiesTabPage.UseVisualStyleBackColor = true;
            // 
            // mTypeOfAccessLabel
            // 
            this.mTypeOfAccessLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mTypeOfAccessLabel.AutoSize = true;
            this.mTypeOfAccessLabel.Location = new System.Drawing.Point(186, 339);
            this.mTypeOfAccessLabel.Name = "mTypeOfAccessLabel";
            this.mTypeOfAccessLabel.Size = new System.Drawing.Size(84, 13);
            this.mTypeOfAccessLabel.TabIndex = 7;
            this.mTypeOfAccessLabel.Text = "Type of Access:";
            this.mTypeOfAccessLabel.UseMnemonic = false;
            // 
            // mPermissionListBox
            // 
            this.mPermissionListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mPermissionListBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mPermissionListBox.FormattingEnabled = true;
            this.mPermissionListBox.Location = new System.Drawing.Point(276, 336);
            this.mPermissionListBox.Name = "mPermissionListBox";
            this.mPermissionListBox.Size = new System.Drawing.Size(109, 21);
            this.mPermissionListBox.TabIndex = 6;
            this.mPermissionListBox.SelectedIndexChanged += new System.EventHandler(this.mPermissionListBox_SelectedIndexChanged);
            // 
            // mRemoveButton
            // 
            this.mRemoveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mRemoveButton.Location = new System.Drawing.Point(214, 365);
            this.mRemoveButton.Name = "mRemoveButton";
            this.mRemoveButton.Size = new System.Drawing.Size(70, 25);
            this.mRemoveButton.TabIndex = 5;
            this.mRemoveButton.Text = "Remove";
            this.mRemoveButton.UseVisualStyleBackColor = true;
            this.mRemoveButton.Click += new System.EventHandler(this.mRemoveButton_Click);
            // 
            // mAddNameButton
            // 
            this.mAddNameButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mAddNameButton.Location = new System.Drawing.Point(138, 365);
            this.mAddNameButton.Name = "mAddNameButton";
            this.mAddNameButton.Size = new System.Drawing.Size(70, 25);
            this.mAddNameButton.TabIndex = 4;
            this.mAddNameButton.Text = "Grant...";
            this.mAddNameButton.UseVisualStyleBackColor = true;
            this.mAddNameButton.Click += new System.EventHandler(this.mAddNameButton_Click);
            // 
            // mTargetListView
            // 
            this.mTargetListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mTargetListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.mTargetListView.FullRowSelect = true;
            this.mTargetListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.mTargetListView.HideSelection = false;
            this.mTargetListView.Location = new System.Drawing.Point(6, 168);
            this.mTargetListView.Name = "mTargetListView";
            this.mTargetListView.Size = new System.Drawing.Size(379, 162);
            this.mTargetListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.mTargetListView.TabIndex = 3;
            this.mTargetListView.UseCompatibleStateImageBehavior = false;
            this.mTargetListView.View = System.Windows.Forms.View.Details;
            this.mTargetListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.mTargetListView_ItemSelectionChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Grantee";
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Privilege";
            // 
            // mAssignedPermissionsLabel
            // 
            this.mAssignedPermissionsLabel.AutoSize = true;
            this.mAssignedPermissionsLabel.Location = new System.Drawing.Point(4, 152);
            this.mAssignedPermissionsLabel.Name = "mAssignedPermissionsLabel";
            this.mAssignedPermissionsLabel.Size = new System.Drawing.Size(139, 13);
            this.mAssignedPermissionsLabel.TabIndex = 2;
            this.mAssignedPermissionsLabel.Text = "Assigned Access Privileges:";
            // 
            // mInheritedListView
            // 
            this.mInheritedListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mInheritedListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.mInheritedListView.FullRowSelect = true;
            this.mInheritedListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.mInheritedListView.Location = new System.Drawing.Point(6, 19);
            this.mInheritedListView.Name = "mInheritedListView";
            this.mInheritedListView.Size = new System.Drawing.Size(379, 125);
            this.mInheritedListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.mInheritedListView.TabIndex = 1;
            this.mInheritedListView.UseCompatibleStateImageBehavior = false;
            this.mInheritedListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Grantee";
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Privilege";
            // 
            // mInheritedPermissionsLabel
            // 
            this.mInheritedPermissionsLabel.AutoSize = true;
            this.mInheritedPermissionsLabel.Location = new System.Drawing.Point(6, 3);
            this.mInheritedPermissionsLabel.Name = "mInheritedPermissionsLabel";
            this.mInheritedPermissionsLabel.Size = new System.Drawing.Size(137, 13);
            this.mInheritedPermissionsLabel.TabIndex = 0;
            this.mInheritedPermissionsLabel.Text = "Inherited Access Privileges:";
            // 
            // mTransitionPropertiesTabPage
            // 
            this.mTransitionPropertiesTabPage.Controls.Add(this.mRemoveTransitionTypeButton);
            this.mTransitionPropertiesTabPage.Controls.Add(this.mAddTransitionTypeButton);
            this.mTransitionPropertiesTabPage.Controls.Add(this.mTransitionTypeListView);
            this.mTransitionPropertiesTabPage.Controls.Add(this.label1);
            this.mTransitionPropertiesTabPage.Controls.Add(this.mInheritedTransitionTypeListView);
            this.mTransitionPropertiesTabPage.Controls.Add(this.label2);
            this.mTransitionPropertiesTabPage.Location = new System.Drawing.Point(4, 22);
            this.mTransitionPropertiesTabPage.Name = "mTransitionPropertiesTabPage";
            this.mTransitionPropertiesTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.mTransitionPropertiesTabPage.Size = new System.Drawing.Size(392, 394);
            this.mTransitionPropertiesTabPage.TabIndex = 2;
            this.mTransitionPropertiesTabPage.Text = "Transition Security";
            this.mTransitionPropertiesTabPage.UseVisualStyleBackColor = true;
            // 
            // mRemoveTransitionTypeButton
            // 
            this.mRemoveTransitionTypeButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mRemoveTransitionTypeButton.Location = new System.Drawing.Point(199, 365);
            this.mRemoveTransitionTypeButton.Name = "mRemoveTransitionTypeButton";
            this.mRemoveTransitionTypeButton.Size = new System.Drawing.Size(70, 25);
            this.mRemoveTransitionTypeButton.TabIndex = 11;
            this.mRemoveTransitionTypeButton.Text = "Remove";
            this.mRemoveTransitionTypeButton.UseVisualStyleBackColor = true;
            this.mRemoveTransitionTypeButton.Click += new System.EventHandler(this.mRemoveTransitionTypeButton_Click);
            // 
            // mAddTransitionTypeButton
            // 
            this.mAddTransitionTypeButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mAddTransitionTypeButton.Location = new System.Drawing.Point(123, 365);
            this.mAddTransitionTypeButton.Name = "mAddTransitionTypeButton";
            this.mAddTransitionTypeButton.Size = new System.Drawing.Size(70, 25);
            this.mAddTransitionTypeButton.TabIndex = 10;
            this.mAddTransitionTypeButton.Text = "Grant...";
            this.mAddTransitionTypeButton.UseVisualStyleBackColor = true;
            this.mAddTransitionTypeButton.Click += new System.EventHandler(this.mAddTransitionTypeButton_Click);
            // 
            // mTransitionTypeListView
            // 
            this.mTransitionTypeListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mTransitionTypeListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader7,
            this.columnHeader8});
            this.mTransitionTypeListView.FullRowSelect = true;
            this.mTransitionTypeListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.mTransitionTypeListView.HideSelection = false;
            this.mTransitionTypeListView.Location = new System.Drawing.Point(6, 168);
            this.mTransitionTypeListView.Name = "mTransitionTypeListView";
            this.mTransitionTypeListView.Size = new System.Drawing.Size(380, 191);
            this.mTransitionTypeListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.mTransitionTypeListView.TabIndex = 9;
            this.mTransitionTypeListView.UseCompatibleStateImageBehavior = false;
            this.mTransitionTypeListView.View = System.Windows.Forms.View.Details;
            this.mTransitionTypeListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.mTargetListView_ItemSelectionChanged);
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "Grantee";
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "Privilege";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 152);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(177, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Assigned Transition Type Privileges:";
            // 
            // mInheritedTransitionTypeListView
            // 
            this.mInheritedTransitionTypeListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mInheritedTransitionTypeListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6});
            this.mInheritedTransitionTypeListView.FullRowSelect = true;
            this.mInheritedTransitionTypeListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.mInheritedTransitionTypeListView.Location = new System.Drawing.Point(6, 19);
            this.mInheritedTransitionTypeListView.Name = "mInheritedTransitionTypeListView";
            this.mInheritedTransitionTypeListView.Size = new System.Drawing.Size(380, 125);
            this.mInheritedTransitionTypeListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.mInheritedTransitionTypeListView.TabIndex = 7;
            this.mInheritedTransitionTypeListView.UseCompatibleStateImageBehavior = false;
            this.mInheritedTransitionTypeListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Grantee";
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Privilege";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(175, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Inherited Transition Type Privileges:";
            // 
            // mOKButton
            // 
            this.mOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOKButton.Location = new System.Drawing.Point(332, 438);
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.Size = new System.Drawing.Size(80, 25);
            this.mOKButton.TabIndex = 1;
            this.mOKButton.Text = "OK";
            this.mOKButton.UseVisualStyleBackColor = true;
            // 
            // CollectionPropertiesForm
            // 
            this.AcceptButton = this.mOKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 475);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CollectionPropertiesForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmCollectionProperties";
            this.tabControl1.ResumeLayout(false);
            this.mGeneralTabPage.ResumeLayout(false);
            this.mGeneralTabPage.PerformLayout();
            this.mCollectionPropertiesTabPage.ResumeLayout(false);
            this.mCollectionPropertiesTabPage.PerformLayout();
            this.mTransitionPropertiesTabPage.ResumeLayout(false);
            this.mTransitionPropertiesTabPage.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion

        private System.ComponentModel.IContainer components;
        private TabControl tabControl1;
        private TabPage mGeneralTabPage;
        private TabPage mCollectionPropertiesTabPage;
        private TabPage mTransitionPropertiesTabPage;
        private Button mOKButton;
        /// <summary>
        /// The collection whose properties are shown; set once in Initialize and used by every
        /// handler.
        /// </summary>
        private ICollection mCollection;
        /// <summary>
        /// Collection grants read in Initialize only while connected; null when the form was opened
        /// offline.
        /// </summary>
        private IPrivilegeInstances mCollectionGrants;
        private Label mOwnerTextBox;
        private Label mNameTextBox;
        private Label mStatusLabel;
        private Label mLastModifiedLabel;
        private Label mCreatedLabel;
        private GroupBox groupBox1;
        private GroupBox separator1;
        private Label mContentsLabel;
        private Label mTypeLabel;
        private Label mOwnerLabel;
        private Label mNameLabel;
        private Label mAutosaveTextBox;
        private Label mAutosaveLabel;
        private Label mStatusTextBox;
        private Label mLastModifiedTextBox;
        private Label mCreatedTextBox;
        private Label mContentsTextBox;
        private Label mTypeTextBox;
        private Button mEditAutosaveButton;
        private ListView mInheritedListView;
        private Label mInheritedPermissionsLabel;
        private Button mRemoveButton;
        private Button mAddNameButton;
        private ListView mTargetListView;
        private Label mAssignedPermissionsLabel;
        private Label mTypeOfAccessLabel;
        private ComboBox mPermissionListBox;
        private Button mRemoveTransitionTypeButton;
        private Button mAddTransitionTypeButton;
        private ListView mTransitionTypeListView;
        private Label label1;
        private ListView mInheritedTransitionTypeListView;
        private Label label2;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader8;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        /// <summary>
        /// Passed by ref to ObjectPicker.PickCollection, so it can change between grant dialogs.
        /// </summary>
        private ICollection mDefaultAddCollection;
        private ICollection mDefaultAddTransitionTypeCollection;
		private ENCConnection mConnection;

        /// <summary>
        /// Set in Initialize and cleared in FormClosed; null means the form is not subscribed to
        /// the connection.
        /// </summary>
        private EventHandler<PrivilegeEventArgs> privilegeAddedEventHandler;
        private EventHandler<PrivilegeEventArgs> privilegeChangedEventHandler;
        private EventHandler<PrivilegeEventArgs> privilegeDeletedEventHandler;

        private bool canEditCollection;

        /// <summary>
        /// True only while CheckEnableState sets the combo box itself, so
        /// mPermissionListBox_SelectedIndexChanged ignores those changes.
        /// </summary>
        private bool mSuppressSetPermissionListBox;
	}
}
