/*
 * Hosts the editor for one section record: it picks the layout form belonging to the section,
 * builds or reuses a BoxArea tree for that form, and sizes, paints and hit-tests through that root
 * box. Initialize must run before a section is assigned, because choosing a form and subscribing
 * to note events both go through the owning SectionSetView and its connection. When design is
 * allowed, mouse clicks select a box, move four thin panels around it as a highlight, and open a
 * single box properties window and a context menu for editing the box layout. Text-editing and
 * selection queries are answered by forwarding them to whichever child control is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
    /// Represents a section view control that displays dynamically-defined fields for editing the data in a section.
	/// </summary>
	public class SectionView : UserControl, IENTextEditFieldControl
	{
		/// <summary>
		/// Only the designer setup runs here; Initialize(SectionSetView) has to follow before
		/// Section is set, since SetForm reads mSectionSetView.
		/// </summary>
		internal SectionView()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		#region View

        /// <summary>
        /// Gets the form returned by the ISection.ViewForm property.
        /// </summary>
        /// <value>The form.</value>
		public ISectionForm Form
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Stays null until a non-null Section is assigned, and goes back to null when
				// Section is set to null.
				return mForm;
			}
		}

		/// <summary>
		/// Holds four icons whose keys are set in InitializeComponent: Maximize, Restore,
		/// CellHistory and Note.
		/// </summary>
		internal System.Windows.Forms.ImageList MaxButtonImageList
		{
			get
			{
				return mMaxButtonImages;
			}
		}

		/// <summary>
		/// Stores the owning set view first, because AddEventHandlers reads its Connection and
		/// SetForm passes it to each new BoxArea.
		/// </summary>
		internal void Initialize(SectionSetView sectionSetView)
		{
			mSectionSetView = sectionSetView;
			AddEventHandlers();
		}

		/// <summary>
		/// The null check on the first handler makes this idempotent, so repeated Initialize calls
		/// subscribe only once; the connection is kept in notesConnection so Dispose unsubscribes
		/// from that same object even if the set view's connection changes later.
		/// </summary>
		void AddEventHandlers()
		{
			ENCConnection connection = (ENCConnection)this.mSectionSetView.Connection;
			if(noteAddedEventHandler == null)
			{
				noteAddedEventHandler = new EventHandler<SectionNoteEventArgs>(connection_NoteAdded);
				noteRemovedEventHandler = new EventHandler<SectionNoteEventArgs>(connection_NoteRemoved);
				noteChangedEventHandler = new EventHandler<SectionNoteEventArgs>(connection_NoteChanged);
				notesClearedEventHandler = new EventHandler<SectionEventArgs>(connection_NotesCleared);
				connection.NoteAdded += noteAddedEventHandler;
				connection.NoteRemoved += noteRemovedEventHandler;
				connection.NoteChanged += noteChangedEventHandler;
				connection.NotesCleared += notesClearedEventHandler;
				notesConnection = connection;
			}
		}

		/// <summary>
		/// Reacts only to notes on this view's section that are attached to a cell, and
		/// re-validates the whole set view rather than this view alone.
		/// </summary>
		void connection_NoteAdded(object sender, SectionNoteEventArgs e)
		{
			if(e.Section == this.Section && e.NotedObject is ENCSectionCell)
			{
				this.mSectionSetView.ValidateControls();
			}
		}

		void connection_NoteRemoved(object sender, SectionNoteEventArgs e)
		{
			if(e.Section == this.Section && e.NotedObject is ENCSectionCell)
			{
				this.mSectionSetView.ValidateControls();
			}
		}

		void connection_NoteChanged(object sender, SectionNoteEventArgs e)
		{
			if(e.Section == this.Section && e.NotedObject is ENCSectionCell)
			{
				this.mSectionSetView.ValidateControls();
			}
		}

		/// <summary>
		/// A clear affects every note of the section, so no check on the noted object is needed
		/// here.
		/// </summary>
		void connection_NotesCleared(object sender, SectionEventArgs e)
		{
			if(e.Section == this.Section)
			{
				this.mSectionSetView.ValidateControls();
			}
		}

		/// <summary>
		/// Throws if the form is null. Does nothing if the form is unchanged; otherwise the current
		/// root box is hidden and detached from its section, and a BoxArea cached for the new form
		/// in mRootBoxes is reused or a new one is built.
		/// </summary>
		private void SetForm(ISectionForm form)
		{
			if(form == null)
			{
				throw new ArgumentNullException("the form of a section view is null");
			}

			if(mForm != form)
			{
				if(mCurRootBox != null)
				{
					mCurRootBox.Visible = false;
					mCurRootBox.Section = null;
					mCurRootBox = null;
				}

				mForm = form;
				if(!mRootBoxes.Contains(form))
				{
					// A new root box starts hidden and is only revealed later by ShowRootBox, so
					// it cannot flash on screen while it is still half set up.
					mCurRootBox = new BoxArea(this, mSectionSetView, mSectionSetView.ConnectionView, null, (ENCBox)form.RootBox);
					mCurRootBox.Visible = false;
					mRootBoxes.Add(form, mCurRootBox);    
					mCurRootBox.Box = (ENCBox)form.RootBox;
					mCurRootBox.Location = new Point(0, 0);
				}
				else
				{
					// A reused root box keeps its earlier layout state; the Section setter
					// attaches the new section to it right after this call.
					mCurRootBox = (BoxArea)mRootBoxes[form];
				}
			}
		}

        /// <summary>
        /// Gets or sets the section.
        /// </summary>
        /// <value>The section.</value>
        public ISection Section
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return mSection;
            }
            set
            {
                // A null section detaches and forgets the current root box and form, but the
                // BoxAreas cached in mRootBoxes are kept for later reuse.
                mSection = value;
                if (mSection == null)
                {
                    this.SuspendLayout();
                    if (mCurRootBox != null)
                    {
                        mCurRootBox.Visible = false;
                        mCurRootBox.Section = null;
                        mCurRootBox = null;
                    }
                    mForm = null;
					this.ResumeLayout();
                }
                else
                {
                    // The section must be an ENCSection, because its ViewForm decides which cached
                    // root box gets shown; SetForm always leaves mCurRootBox set, so the next line
                    // can use it.
                    SetForm(((ENCSection)mSection).ViewForm);
                    mCurRootBox.Section = mSection;
                }
            }
        }
                

		/// <summary>
		/// Setting Section does not make anything visible; callers such as ShowSection call this
		/// afterwards to show the root box and its contents.
		/// </summary>
		internal void ShowRootBox()
		{
			if (mCurRootBox != null)
			{
				this.SuspendLayout();
				mCurRootBox.Visible = true;
				mCurRootBox.ShowContents();
				this.ResumeLayout(false);
			}
		}

		internal void HideFields()
		{
			if(mCurRootBox != null)
			{
				mCurRootBox.HideFields();
				Invalidate(true);
			}
		}

		/// <summary>
		/// Works out the root box's size from its display minimum and maximum and this control's
		/// client size, and sets AutoScrollMinSize to the same size so scroll bars appear when the
		/// content is larger than the view.
		/// </summary>
		internal void SetControlBounds()
		{
			if(mCurRootBox == null)
			{
				return;
			}

			int newMinHeight, newMinWidth;
			// When a sub-box is zoomed, the minimum becomes the control's own size; the clamping
			// below then always gives exactly this control's width and height.
			if(mCurRootBox.ZoomedSubBox != null)
			{
				// if the sectionview is zoomed, then the rootbox doesn't need to fill the whole screen...
				newMinHeight = this.Height;
				newMinWidth = this.Width;
			}
			else
			{
				newMinHeight = mCurRootBox.DisplayMinHeight;
				newMinWidth = mCurRootBox.DisplayMinWidth;
			}

			// maximize to the size of this control..
			int newMaxWidth, newMaxHeight;
			int limitMaxWidth = this.Width;
			newMaxWidth = mCurRootBox.DisplayMaxWidth;
			newMaxHeight = mCurRootBox.DisplayMaxHeight;
			// A display maximum of 10 or less counts as no limit, so the root box stretches to the
			// control's width.
			if(limitMaxWidth > newMaxWidth && newMaxWidth>10)
			{
				limitMaxWidth = newMaxWidth;
			}
			int limitMaxHeight = this.Height;
			if(limitMaxHeight > newMaxHeight && newMaxHeight>10)
			{
				limitMaxHeight = newMaxHeight;
			}

			// limit maximum to minimum!
			if(limitMaxWidth < newMinWidth)
			{
				limitMaxWidth = newMinWidth;
			}
			if(limitMaxHeight < newMinHeight)
			{
				limitMaxHeight = newMinHeight;
			}

			// Continuing that example: the height equals the minimum and goes beyond the view, so
			// a vertical scroll bar will appear; if the width is still at least 500 after
			// subtracting the scroll bar (for example 600 - 17 = 583), the width shrinks to leave
			// room for it. The else branch does the same for a horizontal scroll bar.
			if(limitMaxHeight == newMinHeight && limitMaxHeight > this.Height && limitMaxWidth - SystemInformation.VerticalScrollBarWidth >= newMinWidth)
			{
				limitMaxWidth -= SystemInformation.VerticalScrollBarWidth;
			}
			else if(limitMaxWidth == newMinWidth && limitMaxWidth > this.Width && limitMaxHeight - SystemInformation.HorizontalScrollBarHeight >= newMinHeight)
			{
				limitMaxHeight -= SystemInformation.HorizontalScrollBarHeight;
			}
			
            this.AutoScrollMinSize = new System.Drawing.Size(limitMaxWidth, limitMaxHeight);			
			mCurRootBox.SetBounds(0, 0, limitMaxWidth, limitMaxHeight);
			// The outer bounds are set first, so the root box lays out its children inside the
			// size just worked out.
			mCurRootBox.SetControlBounds();	
			
			// bring the highlight panels to the front so that they overlay the control that is highlighted...
			if(this.SelectedBoxArea != null)
			{
				this.SetHighlightPanelBounds();
				// Changing z-order makes this control raise Layout again; the flag stops
				// SectionView_Layout from calling back into this method while the panels are
				// reordered.
				this.SkipSectionLayout = true;
				mTopHighlightPanel.BringToFront();
				mBottomHighlightPanel.BringToFront();
				mRightHighlightPanel.BringToFront();
				mLeftHighlightPanel.BringToFront();
				this.SkipSectionLayout = false;
			}
		}

		internal IENFieldControl GetFieldCtl(IField f)
		{
			if(mCurRootBox == null)
			{
				return null;
			}
			return (IENFieldControl)mCurRootBox.GetFieldCtl(f);
		}

		internal BoxArea GetBoxArea(IField f)
		{
			if(mCurRootBox == null)
			{
				return null;
			}
			return mCurRootBox.GetBoxArea(f);
		}

		/// <summary>
		/// The root box reports whether anything changed, and bounds are worked out again only in
		/// that case; ResumeLayout(false) avoids an extra layout pass after that.
		/// </summary>
		internal void ValidateControls()
		{
			if(mCurRootBox != null)
			{
				this.SuspendLayout();
				if(mCurRootBox.ValidateControls())
				{
					SetControlBounds();
				}
				this.ResumeLayout(false);
			}
		}

		#endregion
		#region Selected Object

        /// <summary>
        /// Gets the selected collection.
        /// </summary>
        /// <value>The selected collection.</value>
		internal ENCCollection SelectedCollection
		{
			// Returns a collection only when the focused child is a collection picker; otherwise
			// it returns null, and also when there is no section.
			get
			{
				if(this.Section == null)
				{
					return null;
				}
				Control ctl = this.ActiveControl;
				if (ctl != null && ctl is IENCollectionPickerControl)
				{
					return (ENCCollection)((IENCollectionPickerControl)ctl).SelectedCollection;
				}
				return null;
			}
		}

        /// <summary>
        /// Gets the selected object.
        /// </summary>
        /// <value>The selected object.</value>
        internal IENObject SelectedObject
        {
            // Tries, in this order: the object chosen in a selection control, then the focused
            // field control's cell, and if focus is not on a field control at all, the section
            // itself.
            get
            {
                if (this.Section == null)
                {
                    return null;
                }
                Control ctl = this.ActiveControl;
                if (ctl != null && ctl is IENFieldControl)
                {
                    IENObject obj = null;
                    if (ctl is IENSelectionFieldControl)
                    {
                        obj = ((IENSelectionFieldControl)ctl).SelectedObject;
                    }
                    if (obj == null)
                    {
                        obj = ((IENFieldControl)ctl).SectionCell;
                    }
                    return obj;
                }
                return this.Section;
            }
        }

		/// <summary>
		/// Layout is skipped while disposing, while skipSectionLayout is set, or when no root box
		/// exists; any error is shown to the user instead of being passed on.
		/// </summary>
		private void SectionView_Layout(object sender, LayoutEventArgs e)
		{
			try
			{
				if(!this.skipSectionLayout && mCurRootBox != null && !this.Disposing)
				{
					SetControlBounds();
				}
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Laying Out Section View", this.mSectionSetView.Connection);
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether [skip section layout].
        /// </summary>
        /// <value><c>true</c> if [skip section layout]; otherwise, <c>false</c>.</value>
        internal bool SkipSectionLayout
		{
			get
			{
				return this.skipSectionLayout;
			}

			set
			{
				this.skipSectionLayout = value;
			}
		}

        /// <summary>
        /// Validates the data.
        /// </summary>
        internal void ValidateData()
        {
            if (mCurRootBox != null)
            {
                mCurRootBox.ValidateData();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has visible field.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has visible field; otherwise, <c>false</c>.
        /// </value>
        internal bool HasVisibleField
		{
			get
			{
				if(mCurRootBox == null)
				{
					return false;
				}
				return mCurRootBox.HasVisibleField;
			}
		}

		internal void OnSaved()
		{
			if(mCurRootBox != null)
			{
				mCurRootBox.OnSaved();
			}
		}

        /// <summary>
        /// Shows the path.
        /// </summary>
        /// <param name="path">The path.</param>
        internal void ShowPath(XmlElement path)
        {
            if (path == null)
            {
                return;
            }

            if (path.Name == "object")
            {
                IField fld;
                if (path.HasAttribute("key"))
                {
                    fld = this.mSection.SectionConfiguration.Fields[new Key(path.GetAttribute("key"))];
                }
                else if (path.HasAttribute("name"))
                {
                    fld = this.mSection.SectionConfiguration.Fields[path.GetAttribute("name")];
                }
                else
                {
                    // An "object" node that has neither attribute is rejected with the same
                    // message as an unknown node name.
                    throw new FrameworkException("Unrecognized path node \"" + path.Name + "\" in a section view control");
                }
                ISectionCell cell = this.mSection.SectionCells[fld];
                Control c = this.mCurRootBox.GetFieldCtl(fld);
                if (c != null)
                {
                    ((IENFieldControl)c).ShowPath(XmlCommand.GetPathChild(path));
                }
            }
            else
            {
                throw new FrameworkException("Unrecognized path node \"" + path.Name + "\" in a section view control");
            }
        }

        /// <summary>
        /// Determines whether [contains deep field] [the specified box].
        /// </summary>
        /// <param name="box">The box.</param>
        /// <returns>
        /// 	<c>true</c> if [contains deep field] [the specified box]; otherwise, <c>false</c>.
        /// </returns>
		private bool ContainsDeepField(IBox box)
		{
			if (box.Field != null)
			{
				return true;
			}
			foreach (IBox subBox in box.Children)
			{
				if (ContainsDeepField(subBox))
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Validates the field menus.
        /// </summary>
        /// <param name="boxArea">The box area.</param>
		private void ValidateFieldMenus(BoxArea boxArea)
		{
			this.mSetFieldMenu.DropDownItems.Clear();
			ISectionConfiguration config = this.mForm.SectionConfiguration;
			foreach (IField field in ((ENCFields)config.Fields).SortedFields)
			{
				if(field.Tag != null && field.Tag.EditType != null)
				{
					ToolStripMenuItem subMenu = new ToolStripMenuItem(field.Name, null, new System.EventHandler(fieldMenuItem_Click));
					this.mSetFieldMenu.DropDownItems.Add(subMenu);
					subMenu.Tag = field;
					if(boxArea.Box.Field == field)
					{
						subMenu.Checked = true;
					}
				}
			}

			// The separator depends on the total field count, which also includes fields that were
			// not listed above.
			if(config.Fields.Count > 0)
			{
				this.mSetFieldMenu.DropDownItems.Add(new ToolStripSeparator());
			}
			ToolStripMenuItem newFieldMenu = new ToolStripMenuItem("New Field...", null, new System.EventHandler(newFieldMenuItem_Click));
			this.mSetFieldMenu.DropDownItems.Add(newFieldMenu);
		}

        /// <summary>
        /// Validates the menus.
        /// </summary>
        /// <param name="boxArea">The box area.</param>
		internal void ValidateMenus(BoxArea boxArea)
		{                        
			if (boxArea.Box.Container == null)
			{
				this.mHideBoxMenu.Visible = false;
				this.mInsertBoxBeforeMenu.Visible = false;
				this.mInsertBoxAfterMenu.Visible = false;
				this.mMoveBoxUpMenu.Visible = false;
				this.mMoveBoxDownMenu.Visible = false;
				this.mDeleteBoxMenu.Visible = false;
				this.mBoxesBar1.Visible = false;
			}
			else
			{
				this.mHideBoxMenu.Visible = true;
				this.mInsertBoxBeforeMenu.Visible = true;
				this.mInsertBoxAfterMenu.Visible = true;
				this.mMoveBoxUpMenu.Visible = true;
				this.mMoveBoxDownMenu.Visible = true;
				this.mDeleteBoxMenu.Visible = true;
				this.mBoxesBar1.Visible = true;
				this.mInsertBoxBeforeMenu.Enabled = true;
				this.mInsertBoxAfterMenu.Enabled = true;
				// Move buttons follow the box's position among its siblings: index 0 cannot move
				// up or left, and the last child cannot move down or right.
				this.mMoveBoxUpMenu.Enabled = boxArea.Box.Index > 0;
				this.mMoveBoxDownMenu.Enabled = boxArea.Box.Index < boxArea.Box.Container.Children.Count - 1;
				// The same menu items are renamed to left/right or above/below to match the
				// container's orientation.
				if(boxArea.Box.Container.Orientation == LanveTec.ENFramework.BoxOrientation.Horizontal)
				{
					this.mMoveBoxUpMenu.Text = "Move Box Left";
					this.mMoveBoxDownMenu.Text = "Move Box Right";
					this.mInsertBoxBeforeMenu.Text = "Insert Box To The Left";
					this.mInsertBoxAfterMenu.Text = "Insert Box To The Right";
  				}
				else
				{
					this.mMoveBoxUpMenu.Text = "Move Box Up";
					this.mMoveBoxDownMenu.Text = "Move Box Down";
					this.mInsertBoxBeforeMenu.Text = "Insert Box Above";
					this.mInsertBoxAfterMenu.Text = "Insert Box Below";
   				}
				// A box with its own field can always be deleted, because deleting clears that
				// field first. A box without a field can be deleted only if no box below it holds
				// a field; for example, an empty group whose child shows a field cannot be
				// deleted.
				this.mDeleteBoxMenu.Enabled = (boxArea.Box.Field != null || !ContainsDeepField(boxArea.Box)); 
			}
			this.mNewBoxMenu.Enabled = true;
			this.mShowContentsMenu.Enabled = boxArea.HasHiddenContents;

			if (boxArea.Box.Field != null)
			{
				this.mClearFieldMenu.Enabled = true;
				this.mFieldConfigurationMenu.Enabled = true;
			}
			else
			{
				this.mClearFieldMenu.Enabled = false;
				this.mFieldConfigurationMenu.Enabled = false;
			}
			
			// Fields can only be assigned to leaf boxes, so a box with sub-boxes gets an empty,
			// disabled submenu.
			this.mSetFieldMenu.Enabled = boxArea.SubBoxes.Count == 0;
			if (this.mSetFieldMenu.Enabled)
			{
				ValidateFieldMenus(boxArea);
			}
			else
			{
				this.mSetFieldMenu.DropDownItems.Clear();
			}
		}

		private void mHideBoxMenu_Click(object sender, System.EventArgs e)
		{
			BoxArea boxArea = this.SelectedBoxArea;
			try
			{
				this.mSectionSetView.Connection.WriteLogStream("==>> Framework: SectionView.mHideBoxMenu_Click: Hide Box Chosen");
				// A zoomed box is un-zoomed first, so the container goes back to its normal layout
				// before the box is hidden.
				if(boxArea.ContainerBoxView != null && boxArea.ContainerBoxView.ZoomedSubBox == boxArea)
				{
					this.SuspendLayout();
					boxArea.ContainerBoxView.ZoomedSubBox = null;
					this.ResumeLayout(true);
				}
				// Gives the properties window a chance to save edits for this box and deselects it
				// before the box is hidden.
				HideBoxProperties(boxArea);
				boxArea.Visible = false;
				this.Invalidate(true);
				InvalidateMenus();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Hiding Box", this.mSectionSetView.Connection);
			}
		}

		private void mShowContentsMenu_Click(object sender, System.EventArgs e)
		{
			BoxArea boxArea = this.SelectedBoxArea;
			this.mSectionSetView.Connection.WriteLogStream("==>> Framework: SectionView.mShowContentsMenu_Click: Show Contents Chosen");
			try
			{
				boxArea.ShowContents();
				this.Invalidate(true);
				InvalidateMenus();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Showing Contents", this.mSectionSetView.Connection);
			}
		}

		
		private void mInsertBoxWithinMenu_Click(object sender, System.EventArgs e)
		{
			BoxArea boxArea = this.SelectedBoxArea;
			this.mSectionSetView.Connection.WriteLogStream("==>> Framework: SectionView.mInsertBoxWithinMenu_Click: Insert Box Within Chosen");
			try
			{
				boxArea.InsertBoxWithin();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Creating New Box", this.mSectionSetView.Connection);
			}
		}

		private void mInsertBoxBeforeMenu_Click(object sender, System.EventArgs e)
		{
			BoxArea boxArea = this.SelectedBoxArea;
			this.mSectionSetView.Connection.WriteLogStream("==>> Framework: SectionView.mInsertBoxBeforeMenu_Click: Insert Box Before Chosen");
			try
			{
				// Inserting at the box's own index places the new box in front of it; the After
				// handler uses index + 1.
				boxArea.ContainerBoxView.InsertBox(boxArea.Box.Index);
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Creating New Box", this.mSectionSetView.Connection);
			}
		}

		private void mInsertBoxAfterMenu_Click(object sender, System.EventArgs e)
		{
			BoxArea boxArea = this.SelectedBoxArea;
			this.mSectionSetView.Connection.WriteLogStream("==>> Framework: SectionView.mInsertBoxAfterMenu_Click: Insert Box After Chosen");
			try
			{
				boxArea.ContainerBoxView.InsertBox(boxArea.Box.Index + 1);
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Creating New Box", this.mSectionSetView.Connection);
			}
		}
		
		private void mDeleteBoxMenu_Click(object sender, System.EventArgs e)
		{
			BoxArea boxArea = this.SelectedBoxArea;
			this.mSectionSetView.Connection.WriteLogStream("==>> Framework: SectionView.mDeleteBoxMenu_Click: Delete Box Chosen");
			try
			{
				// The field is cleared before the box is removed, so its control is detached
				// before the box disappears.
				boxArea.ClearField();
				BoxArea containerBox = boxArea.ContainerBoxView;
				containerBox.RemoveBox(boxArea.Box);
				// Selection is reset to null before the container is selected, and the container's
				// properties are then shown in the box properties window.
				SelectedBoxArea = null;
				SelectedBoxArea = containerBox;
				ShowBoxProperties(containerBox);
				InvalidateMenus();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Deleting Box", this.mSectionSetView.Connection);
			}
		}

		private void mMoveBoxUpMenu_Click(object sender, EventArgs e)
		{
			BoxArea boxArea = this.SelectedBoxArea;
			this.mSectionSetView.Connection.WriteLogStream("==>> Framework: SectionView.mMoveBoxUpMenu_Click: Move Box Up Chosen");
			try
			{
				// The offset is relative: -1 moves one place toward the start of the container,
				// and the Down handler passes +1.
				boxArea.ContainerBoxView.MoveBox(boxArea.Box, -1);
				InvalidateMenus();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Moving Box", this.mSectionSetView.Connection);
			}
		}

		private void mMoveBoxDownMenu_Click(object sender, EventArgs e)
		{
			BoxArea boxArea = this.SelectedBoxArea;
			this.mSectionSetView.Connection.WriteLogStream("==>> Framework: SectionView.mMoveBoxDownMenu_Click: Move Box Down Chosen");
			try
			{
				boxArea.ContainerBoxView.MoveBox(boxArea.Box, 1);
				InvalidateMenus();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Moving Box", this.mSectionSetView.Connection);
			}
		}

		private void mClearFieldMenu_Click(object sender, System.EventArgs e)
		{
			BoxArea boxArea = this.SelectedBoxArea;
			this.mSectionSetView.Connection.WriteLogStream("==>> Framework: SectionView.mClearFieldMenu_Click: Clear Field Chosen");
			try
			{
				boxArea.ClearField();
				Invalidate(true);
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Clearing Field", this.mSectionSetView.Connection);
			}
		}

		private void mFieldConfigurationMenu_Click(object sender, System.EventArgs e)
		{
			BoxArea boxArea = this.SelectedBoxArea;
			mSectionSetView.Connection.WriteLogStream("==>> Framework: BoxView.mFieldConfigurationMenu_Click: Field Configuration Chosen");
			try
			{
				boxArea.ShowFieldConfig();
			}
			catch(Exception error)
			{
				ErrorReport.Show(error, mFieldConfigurationMenu.Name, this.mSectionSetView.Connection);
			}
		}

		#endregion
		#region Context Menu

		internal ContextMenuStrip BoxesMenu
		{
			get
			{
				return this.mBoxesMenu;
			}
		}

		/// <summary>
		/// Removes the field's control from wherever the layout currently shows it, clears the
		/// chosen box's old field, and then places this field in that box, so a field is shown in
		/// only one box at a time.
		/// </summary>
		private void fieldMenuItem_Click(object sender, System.EventArgs e)
		{
			IField field = (IField)((ToolStripMenuItem)sender).Tag;
			this.mSectionSetView.Connection.WriteLogStream("==>> Framework: SectionView.setFieldMenu_Click: Set Field to \"" + field.Name + "\" Chosen");
			try
			{
				this.mCurRootBox.RemoveFieldControl(field);
				SelectedBoxArea.ClearField();
				SelectedBoxArea.MoveFieldToEmptyBox(field);
				Invalidate(true);
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Setting Field", this.mSectionSetView.Connection);
			}
		}

		private void newFieldMenuItem_Click(object sender, System.EventArgs e)
		{
			this.mSectionSetView.Connection.WriteLogStream("==>> Framework: BoxView.newFieldMenuItem_Click: New Field Chosen");
			try
			{
				Application.UseWaitCursor = true;
				// NewFieldTask can return null, and then the layout is left unchanged; the wait
				// cursor is reset on both the normal path and the error path.
				ENCField field = ((ENCFields)this.mForm.SectionConfiguration.Fields).NewFieldTask();
				if(field != null)
				{
					SelectedBoxArea.ClearField();
					SelectedBoxArea.MoveFieldToEmptyBox(field);
					Invalidate(true);
				}
				Application.UseWaitCursor = false;
			}
			catch (Exception error)
			{
				Application.UseWaitCursor = false;
				ErrorReport.Show(error, "New Field", this.mSectionSetView.Connection);
			}
		}

        /// <summary>
        /// Gets or sets the selected box area.
        /// </summary>
        /// <value>The selected box area.</value>
        internal BoxArea SelectedBoxArea
		{
			get
			{
				if(this.mCurRootBox == null)
				{
					return null;
				}
				return mCurRootBox.SelectedBoxArea;
			}
			set
			{
				if(this.mCurRootBox != null)
				{
					mCurRootBox.SelectedBoxArea = value;
				}
			}
		}
		#endregion
		#region Highlighting

		/// <summary>
		/// Places the four highlight panels just inside the highlighted box, moved by the scroll
		/// offsets. For example, bounds (100,50,200,80) with a horizontal scroll of 30 become
		/// (70,50); width 199 and height 79 are used, the bottom panel's top is 130 - 3 - 1 = 126,
		/// and the right panel's left is 270 - 3 - 1 = 266 for panels 3 pixels thick.
		/// </summary>
		private void SetHighlightPanelBounds()
		{
			// Needs selectedBoxArea to be set before it is called.
			Rectangle selAr = this.selectedBoxArea.ClientBounds;
			// compensate for scrolling
			selAr.X -= this.HorizontalScroll.Value;
			selAr.Y -= this.VerticalScroll.Value;

			// height and width are one less than what we are really after, because we use these
			// values to adjust the panels' locations which are 1 pixle inside the boundary passed
			// in.
			int newHeight = selAr.Height - 1;
			// Keeps sizes from going negative for boxes that are zero pixels wide or tall.
			if(newHeight < 0)
			{
				newHeight = 0;
			}
			int newWidth = selAr.Width - 1;
			if(newWidth < 0)
			{
				newWidth = 0;
			}
			this.skipSectionLayout = true;
			mTopHighlightPanel.SetBounds(selAr.Left, selAr.Top, newWidth, mTopHighlightPanel.Height);
			mLeftHighlightPanel.SetBounds(selAr.Left, selAr.Top, mLeftHighlightPanel.Width, newHeight);
			mBottomHighlightPanel.SetBounds(selAr.Left, selAr.Bottom - mBottomHighlightPanel.Height - 1, newWidth, mBottomHighlightPanel.Height);
			mRightHighlightPanel.SetBounds(selAr.Right - mRightHighlightPanel.Width - 1, selAr.Top, mRightHighlightPanel.Width, newHeight);
			this.skipSectionLayout = false;
		}

		/// <summary>
		/// Does nothing if the box is already highlighted. Otherwise it moves the panels, gives
		/// them the active colour, shows them and brings them above the box's own controls.
		/// </summary>
		internal void ShowSelectedBoxArea(BoxArea boxArea)
		{
			if (this.selectedBoxArea != boxArea)
			{
				this.selectedBoxArea = boxArea;
				// keeps the highlight up to date when the section frame moves.
				SetHighlightPanelBounds();
				this.skipSectionLayout = true;
				ActivateSelectedBoxArea();
				mTopHighlightPanel.Visible = true;
				mBottomHighlightPanel.Visible = true;
				mRightHighlightPanel.Visible = true;
				mLeftHighlightPanel.Visible = true;
				mTopHighlightPanel.BringToFront();
				mBottomHighlightPanel.BringToFront();
				mRightHighlightPanel.BringToFront();
				mLeftHighlightPanel.BringToFront();
				this.skipSectionLayout = false;
			}
		}

		/// <summary>
		/// Clears the highlight only when the given box is the one highlighted now, so a late
		/// deselect of some other box leaves the current highlight alone.
		/// </summary>
		internal void ShowDeselectedBoxArea(BoxArea boxArea)
		{
			if (this.selectedBoxArea == boxArea)
			{
				this.selectedBoxArea = null;
				this.skipSectionLayout = true;
				mTopHighlightPanel.Visible = false;
				mBottomHighlightPanel.Visible = false;
				mRightHighlightPanel.Visible = false;
				mLeftHighlightPanel.Visible = false;
				this.skipSectionLayout = false;
			}
		}

		/// <summary>
		/// The active and inactive highlights differ only in colour: SystemColors.Highlight here
		/// and ActiveBorder in DeactivateSelectedBoxArea.
		/// </summary>
		internal void ActivateSelectedBoxArea()
		{
			mTopHighlightPanel.BackColor = SystemColors.Highlight;
			mBottomHighlightPanel.BackColor = SystemColors.Highlight;
			mRightHighlightPanel.BackColor = SystemColors.Highlight;
			mLeftHighlightPanel.BackColor = SystemColors.Highlight;
		}

		internal void DeactivateSelectedBoxArea()
		{
			mTopHighlightPanel.BackColor = SystemColors.ActiveBorder;
			mBottomHighlightPanel.BackColor = SystemColors.ActiveBorder;
			mRightHighlightPanel.BackColor = SystemColors.ActiveBorder;
			mLeftHighlightPanel.BackColor = SystemColors.ActiveBorder;
		}

		#endregion
		#region Text Editing

		/// <summary>
		/// can the active sectioncell edit text?
		/// </summary>
		public bool CanEditText()
		{
			// Editing is possible only when the focused child supports text editing and that child
			// agrees; with no such child this is false.
			Control ctl = this.ActiveControl;
			return ctl != null && ctl is IENTextEditFieldControl && ((IENTextEditFieldControl)ctl).CanEditText();
		}

        /// <summary>
        /// Gets or sets the selected text.
        /// </summary>
        /// <value>The selected text.</value>
		public string SelectedText
		{
			get
			{
				// Without a text-editing child the getter returns an empty string and the setter
				// does nothing.
				Control ctl = this.ActiveControl;
				if(ctl != null && ctl is IENTextEditFieldControl)
				{
					return ((IENTextEditFieldControl)ctl).SelectedText;
				}
				return "";
			}
			set
			{
				Control ctl = this.ActiveControl;
				if(ctl != null&& ctl is IENTextEditFieldControl)
				{
					((IENTextEditFieldControl)ctl).SelectedText = value;
				}
			}
		}

        /// <summary>
        /// Gets the name of the selected font.
        /// </summary>
        /// <value>The name of the selected font.</value>
		public string SelectedFontName
		{
			get
			{
				Control ctl = this.ActiveControl;
				if(ctl != null&& ctl is IENTextEditFieldControl)
				{
					return ((IENTextEditFieldControl)ctl).SelectedFontName;
				}
				return "";
			}
		}

        /// <summary>
        /// Gets the selected section cell.
        /// </summary>
        /// <value>The selected section cell.</value>
		public ISectionCell SelectedSectionCell
		{
			get
			{
				Control ctl = this.ActiveControl;
				if(ctl != null && ctl is IENFieldControl)
				{
					return ((IENFieldControl)ctl).SectionCell;
				}
				return null;
			}
		}

		#endregion
		#region Print

		/// <summary>
		/// Sizes the view and assigns the section while layout is suspended. ResumeLayout(true)
		/// then runs a layout pass, which fits the root box through SectionView_Layout before
		/// ShowRootBox reveals it.
		/// </summary>
		internal void ShowSection(ISection section, Size size, bool performLayout)
		{
			this.SuspendLayout();
			this.Bounds = new Rectangle(new Point(0, 0), size);
			this.Section = section;
		    this.Visible = true;
			this.ResumeLayout(true);
		    this.ShowRootBox();
		}

		#endregion
		#region Painting

		internal void AddControl(Control c)
		{
			this.Controls.Add(c);
		}

		/// <summary>
		/// Layout design is allowed only when all four conditions hold: a section is loaded, its
		/// connection is connected, the set view allows updates, and the loaded section is its
		/// configuration's DefaultData.
		/// </summary>
		internal bool CanDesignForm()
		{
			return this.mSection != null
				&& ((ENCConnection)((IENContentObject)mSection).SectionSet.Connection).IsConnected
				&& this.mSectionSetView.CanUpdateSectionSet
				&& this.mSection.SectionConfiguration.DefaultData == this.mSection;
		}

		private void SectionView_Paint(object sender, PaintEventArgs e)
		{
			if(mCurRootBox == null)
			{
				return;
			}
			mCurRootBox.PaintBoxArea(sender, e);
		}

		/// <summary>
		/// Returns null while the root box is missing or hidden, so clicks do nothing until
		/// ShowRootBox has run.
		/// </summary>
		internal BoxArea GetBoxAreaByLocation(System.Drawing.Point location)
		{
			if(mCurRootBox == null || !mCurRootBox.Visible)
			{
				return null;
			}

			return mCurRootBox.GetBoxAreaByLocation(location);
		}

		#endregion
		#region Box Properties Form

		/// <summary>
		/// Asks about saving only when the properties window is visible and is showing this box,
		/// offering Yes/No without Cancel; the box is deselected in every case.
		/// </summary>
		internal void HideBoxProperties(BoxArea boxArea)
		{
			if(boxPropertiesForm != null && boxPropertiesForm.BoxArea == boxArea && boxPropertiesForm.Visible)
			{
				boxPropertiesForm.AskToSave(MessageBoxButtons.YesNo);
				boxPropertiesForm.Visible = false;
			}
			boxArea.Selected = false;
		}

		/// <summary>
		/// Does nothing unless design is allowed. The properties window is shared through a static
		/// field, so it is created once and then reused or created again after it has been
		/// disposed.
		/// </summary>
		internal void ShowBoxProperties(BoxArea boxArea)
		{
			if(CanDesignForm())
			{
				if(boxPropertiesForm == null || boxPropertiesForm.IsDisposed)
				{
					boxPropertiesForm = new frmBoxProperties();
					//place the form near the box.
					System.Drawing.Rectangle boxAreaBounds = this.RectangleToScreen(boxArea.ClientBounds);
					Rectangle workingArea = Screen.GetWorkingArea(this);
					boxPropertiesForm.StartPosition = FormStartPosition.Manual;
					// Placement tries to the right of the box with a 2-pixel gap, then to the
					// left, and otherwise lines up with the box's left edge. For example, with a
					// working area ending at 1920, a box ending at 1500 and a form 300 wide, 420 >
					// 302 gives Left = 1502. Top is chosen the same way: below, above, or level
					// with the box.
					if (workingArea.Right - boxAreaBounds.Right > boxPropertiesForm.Width + 2)
					{
						boxPropertiesForm.Left = boxAreaBounds.Right + 2;
					}
					else if(workingArea.Left <= boxAreaBounds.Left - boxPropertiesForm.Width -2)
					{
						boxPropertiesForm.Left = boxAreaBounds.Left - boxPropertiesForm.Width - 2;
					}
					else
					{
						boxPropertiesForm.Left = boxAreaBounds.Left;
					}
					if (workingArea.Bottom - boxAreaBounds.Bottom > boxPropertiesForm.Height + 2)
					{
						boxPropertiesForm.Top = boxAreaBounds.Bottom + 2;
					}
					else if(workingArea.Top <= boxAreaBounds.Top - boxPropertiesForm.Height - 2)
					{
						boxPropertiesForm.Top = boxAreaBounds.Top - boxPropertiesForm.Height - 2;
					}
					else
					{
						boxPropertiesForm.Top = boxAreaBounds.Top;
					}
					// A saved location that is not (0,0) overrides the placement worked out above.
					if (UserSettings.Default.BoxPropertiesFormLocation.X != 0 || UserSettings.Default.BoxPropertiesFormLocation.Y != 0)
					{
						boxPropertiesForm.Location = UserSettings.Default.BoxPropertiesFormLocation;
					}
				}

				//update the form with the current box area's info
				if(BoxPropertiesForm.BoxArea != boxArea)
				{
					// Switching boxes offers Yes/No/Cancel for the previous box's unsaved edits
					// and deselects it before the window loads the new box.
					if(BoxPropertiesForm.BoxArea != null)
					{
						boxPropertiesForm.AskToSave(MessageBoxButtons.YesNoCancel);
						BoxPropertiesForm.BoxArea.Selected = false;
					}
					BoxPropertiesForm.Initialize(boxArea.Box, boxArea);
					boxArea.Selected = true;
				}
					
				//set the title bar text to match the box.
				BoxPropertiesForm.Text = string.Format("{0} Box", boxArea.Box.Name);

				// The window is shown only when this view has no host form or its host form has
				// focus, so a background window does not open it.
				if(this.FindForm() == null || this.FindForm().ContainsFocus)
				{
					if(!boxPropertiesForm.Visible)
					{
						boxPropertiesForm.Show();
					}
				}
			}
		}

		private void BoxFormView_Deactivate(object sender, System.EventArgs e)
		{
			// Runs only when no form of the application is active any more, that is, when the
			// whole application loses focus.
			if(SelectedBoxArea != null && System.Windows.Forms.Form.ActiveForm == null)
			{
				SelectedBoxArea.Deactivate();
			}
		}

		private void BoxFormView_Activated(object sender, System.EventArgs e)
		{
			if(SelectedBoxArea != null && !SuspendBoxPropertiesActivation)
			{
				if(this.FindForm() == null || this.FindForm().ContainsFocus)
				{
					SelectedBoxArea.Activate();
					// The flag blocks a nested run of this handler while ShowBoxProperties is in
					// progress.
					SuspendBoxPropertiesActivation = true;
					ShowBoxProperties(SelectedBoxArea);
					SuspendBoxPropertiesActivation = false;
				}
			}
		}

        /// <summary>
        /// Gets the box properties form.
        /// </summary>
        /// <value>The box properties form.</value>
        internal frmBoxProperties BoxPropertiesForm
        {
        	[System.Diagnostics.DebuggerStepThrough]
        	get
        	{
        		return boxPropertiesForm;
        	}
        }

        /// <summary>
        /// Gets or sets a value indicating whether [suspend box properties activation].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [suspend box properties activation]; otherwise, <c>false</c>.
        /// </value>
        internal bool SuspendBoxPropertiesActivation
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return suspendBoxPropertiesActivation;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				suspendBoxPropertiesActivation = value;
			}
		}

		#endregion

		/// <summary>
		/// Raises MenusInvalidated so listeners can refresh their menus after the box layout
		/// changes.
		/// </summary>
		internal void InvalidateMenus()
		{
			if (menusInvalidated != null)
			{
				menusInvalidated(this, new System.EventArgs());
			}
		}

		/// <summary>
		/// In design mode, a mouse-up over a box focuses this view, selects the box and shows its
		/// properties; a right click also closes the set view's context menu and opens the box menu
		/// at the pointer. If showing the properties fails, the previous selection is put back.
		/// </summary>
		private void SectionView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(CanDesignForm())
			{
				BoxArea boxArea = GetBoxAreaByLocation(e.Location);
				if(boxArea != null)
				{
					BoxArea oldBoxArea = SelectedBoxArea;
					try
					{
						if (!this.ContainsFocus)
						{
							this.Focus();
						}
						SelectedBoxArea = boxArea;
						ShowBoxProperties(boxArea);
						if(e.Button == MouseButtons.Right)
						{
							try
							{
								ValidateMenus(boxArea);
								mSectionSetView.ContextMenuStrip.Close();
								this.BoxesMenu.Show(((Control)sender), e.Location);
							}
							catch(Exception error)
							{
								ErrorReport.Show(error, "Error Validating Box Menu", ((IENContentObject)this.Section).SectionSet.Connection);
							}
						}
					}
					catch(Exception error)
					{
						ErrorReport.Show(error, "Error Showing Box Properties", ((IENContentObject)this.Section).SectionSet.Connection);
						SelectedBoxArea = oldBoxArea;
					}
				}
			}
		}

		private void SectionView_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(CanDesignForm())
				{
					//The mouse up event will show the selected box properties
				}
			}
			catch(Exception error)
			{
				ErrorReport.Show(error, "Error Selecting Box", this.mSectionSetView.Connection);
			}
		}

		/// <summary>
		/// Closes the properties for the selected box whenever focus leaves this view.
		/// </summary>
		private void SectionView_Leave(object sender, System.EventArgs e)
		{
			try
			{
				if (this.SelectedBoxArea != null)
				{
					HideBoxProperties(this.SelectedBoxArea);
				}
			}
			catch(Exception error)
			{
				ErrorReport.Show(error, "Error Leaving Box", this.mSectionSetView.Connection);
			}
		}

		private void SectionView_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			Console.WriteLine("Scroll: " + e.ScrollOrientation.ToString() + ": " + e.NewValue.ToString());
		}

		private void SectionView_Enter(object sender, System.EventArgs e)
		{
			// When focus arrives on a field control, the user is editing data rather than layout,
			// so the box properties are put away.
			if(this.ActiveControl != null && this.ActiveControl is IENFieldControl && this.SelectedBoxArea != null)
			{
				HideBoxProperties(SelectedBoxArea);
			}
		}

		private void SectionView_ParentChanged(object sender, EventArgs e)
		{
			// Subscribes once to the host form's Activated and Deactivate and remembers that form
			// in sectionForm, so the handlers can be removed from the same form when this view is
			// taken off it and FindForm returns null.
			if(this.FindForm() != null)
			{
				if(sectionViewEnterEventHandler == null)
				{
					sectionViewEnterEventHandler = new EventHandler(SectionView_EnterForm);
					this.FindForm().Activated += sectionViewEnterEventHandler;
					this.sectionForm = this.FindForm();
				}
				if(boxFormDeactivateEventHandler == null)
				{
					boxFormDeactivateEventHandler = new EventHandler(BoxFormView_Deactivate);
					boxFormActivatedEventHandler = new EventHandler(BoxFormView_Activated);
					this.FindForm().Activated += boxFormActivatedEventHandler;
					this.FindForm().Deactivate += boxFormDeactivateEventHandler;
				}
			}
			else if(sectionForm != null)
			{
				if(sectionViewEnterEventHandler != null)
				{
					sectionForm.Activated -= sectionViewEnterEventHandler;
					sectionViewEnterEventHandler = null;
				}
				if(boxFormDeactivateEventHandler != null)
				{
					sectionForm.Activated -= boxFormActivatedEventHandler;
					sectionForm.Deactivate -= boxFormDeactivateEventHandler;
					boxFormDeactivateEventHandler = null;
					boxFormActivatedEventHandler = null;
				}
				sectionForm = null;
			}
		}
		private void SectionView_EnterForm(object sender, EventArgs e)
		{
			Console.WriteLine("SectionView_EnterForm");
		}

		/// <summary>
		/// Field controls are hidden and detached from their cells whatever the value of disposing;
		/// managed cleanup also disposes the shared properties window and removes the note handlers
		/// from the connection they were added to.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.skipSectionLayout = true;  // just to be safe..
			foreach(Control control in this.Controls)
			{
				if(control is IENFieldControl)
				{
					control.Visible = false;
					((IENFieldControl)control).SectionCell = null;
				}
			}
			if(disposing && boxPropertiesForm != null)
			{
				boxPropertiesForm.Dispose();
				boxPropertiesForm = null;
			}
			if( disposing )
			{
				if(noteAddedEventHandler != null)
				{
					notesConnection.NoteAdded -= noteAddedEventHandler;
					notesConnection.NoteRemoved -= noteRemovedEventHandler;
					notesConnection.NoteChanged -= noteChangedEventHandler;
					notesConnection.NotesCleared -= notesClearedEventHandler;
					noteAddedEventHandler = null;
					noteRemovedEventHandler = null;
					noteChangedEventHandler = null;
					notesClearedEventHandler = null;
				}
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SectionView));
			this.mMaxButtonImages = new System.Windows.Forms.ImageList(this.components);
			this.mBoxesMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mHideBoxMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.mShowContentsMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.mBoxesBar0 = new System.Windows.Forms.ToolStripSeparator();
			this.mNewBoxMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.mInsertBoxBeforeMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.mInsertBoxAfterMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.mDeleteBoxMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.mBoxesBar1 = new System.Windows.Forms.ToolStripSeparator();
			this.mMoveBoxUpMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.mMoveBoxDownMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.mBoxesBar2 = new System.Windows.Forms.ToolStripSeparator();
			this.mSetFieldMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.mClearFieldMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.mFieldConfigurationMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.mTopHighlightPanel = new System.Windows.Forms.Panel();
			this.mBottomHighlightPanel = new System.Windows.Forms.Panel();
			this.mRightHighlightPanel = new System.Windows.Forms.Panel();
			this.mLeftHighlightPanel = new System.Windows.Forms.Panel();
			this.mBoxesMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// mMaxButtonImages
			// 
			this.mMaxButtonImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mMaxButtonImages.ImageStream")));
			this.mMaxButtonImages.TransparentColor = System.Drawing.Color.Transparent;
			this.mMaxButtonImages.Images.SetKeyName(0, "Maximize.ico");
			this.mMaxButtonImages.Images.SetKeyName(1, "Restore.ico");
			this.mMaxButtonImages.Images.SetKeyName(2, "CellHistory.ico");
			this.mMaxButtonImages.Images.SetKeyName(3, "Note.ico");
			// 
			// mBoxesMenu
			// 
			this.mBoxesMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mHideBoxMenu,
            this.mShowContentsMenu,
            this.mBoxesBar0,
            this.mNewBoxMenu,
            this.mInsertBoxBeforeMenu,
            this.mInsertBoxAfterMenu,
            this.mDeleteBoxMenu,
            this.mBoxesBar1,
            this.mMoveBoxUpMenu,
            this.mMoveBoxDownMenu,
            this.mBoxesBar2,
            this.mSetFieldMenu,
            this.mClearFieldMenu,
            this.mFieldConfigurationMenu});
			this.mBoxesMenu.Name = "mBoxesMenu";
			this.mBoxesMenu.Size = new System.Drawing.Size(165, 264);
			// 
			// mHideBoxMenu
			// 
			this.mHideBoxMenu.Name = "mHideBoxMenu";
			this.mHideBoxMenu.Size = new System.Drawing.Size(164, 22);
			this.mHideBoxMenu.Text = "Hide Box";
			this.mHideBoxMenu.Click += new System.EventHandler(this.mHideBoxMenu_Click);
			// 
			// mShowContentsMenu
			// 
			this.mShowContentsMenu.Name = "mShowContentsMenu";
			this.mShowContentsMenu.Size = new System.Drawing.Size(164, 22);
			this.mShowContentsMenu.Text = "Show Contents";
			this.mShowContentsMenu.Click += new System.EventHandler(this.mShowContentsMenu_Click);
			// 
			// mBoxesBar0
			// 
			this.mBoxesBar0.Name = "mBoxesBar0";
			this.mBoxesBar0.Size = new System.Drawing.Size(161, 6);
			// 
			// mNewBoxMenu
			// 
			this.mNewBoxMenu.Name = "mNewBoxMenu";
			this.mNewBoxMenu.Size = new System.Drawing.Size(164, 22);
			this.mNewBoxMenu.Text = "Insert Box Within";
			this.mNewBoxMenu.Click += new System.EventHandler(this.mInsertBoxWithinMenu_Click);
			// 
			// mInsertBoxBeforeMenu
			// 
			this.mInsertBoxBeforeMenu.Name = "mInsertBoxBeforeMenu";
			this.mInsertBoxBeforeMenu.Size = new System.Drawing.Size(164, 22);
			this.mInsertBoxBeforeMenu.Text = "Insert Box Before";
			this.mInsertBoxBeforeMenu.Click += new System.EventHandler(this.mInsertBoxBeforeMenu_Click);
			// 
			// mInsertBoxAfterMenu
			// 
			this.mInsertBoxAfterMenu.Name = "mInsertBoxAfterMenu";
			this.mInsertBoxAfterMenu.Size = new System.Drawing.Size(164, 22);
			this.mInsertBoxAfterMenu.Text = "Insert Box After";
			this.mInsertBoxAfterMenu.Click += new System.EventHandler(this.mInsertBoxAfterMenu_Click);
			// 
			// mDeleteBoxMenu
			// 
			this.mDeleteBoxMenu.Name = "mDeleteBoxMenu";
			this.mDeleteBoxMenu.Size = new System.Drawing.Size(164, 22);
			this.mDeleteBoxMenu.Text = "Delete Box";
			this.mDeleteBoxMenu.Click += new System.EventHandler(this.mDeleteBoxMenu_Click);
			// 
			// mBoxesBar1
			// 
			this.mBoxesBar1.Name = "mBoxesBar1";
			this.mBoxesBar1.Size = new System.Drawing.Size(161, 6);
			// 
			// mMoveBoxUpMenu
			// 
			this.mMoveBoxUpMenu.Name = "mMoveBoxUpMenu";
			this.mMoveBoxUpMenu.Size = new System.Drawing.Size(164, 22);
			this.mMoveBoxUpMenu.Text = "Move Box Up";
			this.mMoveBoxUpMenu.Click += new System.EventHandler(this.mMoveBoxUpMenu_Click);
			// 
			// mMoveBoxDownMenu
			// 
			this.mMoveBoxDownMenu.Name = "mMoveBoxDownMenu";
			this.mMoveBoxDownMenu.Size = new System.Drawing.Size(164, 22);
			this.mMoveBoxDownMenu.Text = "Move Box Down";
			this.mMoveBoxDownMenu.Click += new System.EventHandler(this.mMoveBoxDownMenu_Click);
			// 
			// mBoxesBar2
			// 
			this.mBoxesBar2.Name = "mBoxesBar2";
			this.mBoxesBar2.Size = new System.Drawing.Size(161, 6);
			// 
			// mSetFieldMenu
			// 
			this.mSetFieldMenu.Name = "mSetFieldMenu";
			this.mSetFieldMenu.Size = new System.Drawing.Size(164, 22);
			this.mSetFieldMenu.Text = "Set Field";
			// 
			// mClearFieldMenu
			// 
			this.mClearFieldMenu.Name = "mClearFieldMenu";
			this.mClearFieldMenu.Size = new System.Drawing.Size(164, 22);
			this.mClearFieldMenu.Text = "Clear Field";
			this.mClearFieldMenu.Click += new System.EventHandler(this.mClearFieldMenu_Click);
			// 
			// mFieldConfigurationMenu
			// 
			this.mFieldConfigurationMenu.Name = "mFieldConfigurationMenu";
			this.mFieldConfigurationMenu.Size = new System.Drawing.Size(164, 22);
			this.mFieldConfigurationMenu.Text = "Field Configuration";
			this.mFieldConfigurationMenu.Click += new System.EventHandler(this.mFieldConfigurationMenu_Click);
			// 
			// mTopHighlightPanel
			// 
			this.mTopHighlightPanel.BackColor = System.Drawing.SystemColors.Highlight;
			this.mTopHighlightPanel.Location = new System.Drawing.Point(225, 206);
			this.mTopHighlightPanel.Name = "mTopHighlightPanel";
			this.mTopHighlightPanel.Size = new System.Drawing.Size(144, 3);
			this.mTopHighlightPanel.TabIndex = 23;
			this.mTopHighlightPanel.Visible = false;
			// 
			// mBottomHighlightPanel
			// 
			this.mBottomHighlightPanel.BackColor = System.Drawing.SystemColors.Highlight;
			this.mBottomHighlightPanel.Location = new System.Drawing.Point(225, 353);
			this.mBottomHighlightPanel.Name = "mBottomHighlightPanel";
			this.mBottomHighlightPanel.Size = new System.Drawing.Size(144, 3);
			this.mBottomHighlightPanel.TabIndex = 22;
			this.mBottomHighlightPanel.Visible = false;
			// 
			// mRightHighlightPanel
			// 
			this.mRightHighlightPanel.BackColor = System.Drawing.SystemColors.Highlight;
			this.mRightHighlightPanel.Location = new System.Drawing.Point(369, 206);
			this.mRightHighlightPanel.Name = "mRightHighlightPanel";
			this.mRightHighlightPanel.Size = new System.Drawing.Size(3, 150);
			this.mRightHighlightPanel.TabIndex = 21;
			this.mRightHighlightPanel.Visible = false;
			// 
			// mLeftHighlightPanel
			// 
			this.mLeftHighlightPanel.BackColor = System.Drawing.SystemColors.Highlight;
			this.mLeftHighlightPanel.Location = new System.Drawing.Point(222, 206);
			this.mLeftHighlightPanel.Name = "mLeftHighlightPanel";
			this.mLeftHighlightPanel.Size = new System.Drawing.Size(3, 150);
			this.mLeftHighlightPanel.TabIndex = 20;
			this.mLeftHighlightPanel.Visible = false;
			// 
			// SectionView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.mTopHighlightPanel);
			this.Controls.Add(this.mBottomHighlightPanel);
			this.Controls.Add(this.mRightHighlightPanel);
			this.Controls.Add(this.mLeftHighlightPanel);
			this.Name = "SectionView";
			this.Size = new System.Drawing.Size(594, 563);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.SectionView_Paint);
			this.Layout += new System.Windows.Forms.LayoutEventHandler(this.SectionView_Layout);
			this.Click += new System.EventHandler(this.SectionView_Click);
			this.Leave += new System.EventHandler(this.SectionView_Leave);
			this.Scroll += new System.Windows.Forms.ScrollEventHandler(this.SectionView_Scroll);
			this.ParentChanged += new System.EventHandler(this.SectionView_ParentChanged);
			this.Enter += new System.EventHandler(this.SectionView_Enter);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SectionView_MouseUp);
			this.mBoxesMenu.ResumeLayout(false);
			this.ResumeLayout(false);

        }

		#endregion

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Maps each ISectionForm to its BoxArea, so switching between sections that use the same
		/// form reuses one layout tree.
		/// </summary>
		private System.Collections.Hashtable mRootBoxes = new System.Collections.Hashtable();
		private ISection mSection;
		private ISectionForm mForm;
		/// <summary>
		/// The root box currently in use; every layout, paint and hit-test call goes through it and
		/// checks it for null first.
		/// </summary>
		private BoxArea mCurRootBox;
		private SectionSetView mSectionSetView;
		private System.Windows.Forms.ImageList mMaxButtonImages;
		/// <summary>
		/// The box the highlight panels surround, which is separate from the root box's
		/// SelectedBoxArea.
		/// </summary>
		private BoxArea selectedBoxArea = null;
		private System.Windows.Forms.ContextMenuStrip mBoxesMenu;
		private System.Windows.Forms.ToolStripMenuItem mHideBoxMenu;
		private System.Windows.Forms.ToolStripMenuItem mShowContentsMenu;
		private System.Windows.Forms.ToolStripSeparator mBoxesBar0;
		private System.Windows.Forms.ToolStripMenuItem mNewBoxMenu;
		private System.Windows.Forms.ToolStripMenuItem mInsertBoxBeforeMenu;
		private System.Windows.Forms.ToolStripMenuItem mInsertBoxAfterMenu;
		private System.Windows.Forms.ToolStripMenuItem mDeleteBoxMenu;
		private System.Windows.Forms.ToolStripSeparator mBoxesBar1;
		private System.Windows.Forms.ToolStripMenuItem mMoveBoxUpMenu;
		private System.Windows.Forms.ToolStripMenuItem mMoveBoxDownMenu;
		private System.Windows.Forms.ToolStripSeparator mBoxesBar2;
		private System.Windows.Forms.ToolStripMenuItem mSetFieldMenu;
		private System.Windows.Forms.ToolStripMenuItem mClearFieldMenu;
		private System.Windows.Forms.ToolStripMenuItem mFieldConfigurationMenu;
		private System.Windows.Forms.Panel mTopHighlightPanel;
		private System.Windows.Forms.Panel mBottomHighlightPanel;
		private System.Windows.Forms.Panel mRightHighlightPanel;
		private System.Windows.Forms.Panel mLeftHighlightPanel;
		/// <summary>
		/// While true, SectionView_Layout skips SetControlBounds.
		/// </summary>
		private bool skipSectionLayout = false;

		private System.EventHandler menusInvalidated;
		/// <summary>
		/// The accessors are synchronized, so adding and removing handlers lock on this instance.
		/// </summary>
		public event System.EventHandler MenusInvalidated
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				menusInvalidated += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				menusInvalidated -= value;
			}
		}

		private EventHandler sectionViewEnterEventHandler = null;
		private Form sectionForm = null;
		/// <summary>
		/// Static, so every SectionView shares one properties window and any instance can replace
		/// or dispose it.
		/// </summary>
		private static frmBoxProperties boxPropertiesForm = null;

		private System.EventHandler boxFormActivatedEventHandler = null;
		private EventHandler boxFormDeactivateEventHandler = null;

		private EventHandler<SectionNoteEventArgs> noteAddedEventHandler = null;
		private EventHandler<SectionNoteEventArgs> noteRemovedEventHandler = null;
		private EventHandler<SectionNoteEventArgs> noteChangedEventHandler = null;
		private EventHandler<SectionEventArgs> notesClearedEventHandler = null;
		/// <summary>
		/// The connection the note handlers were added to, kept so Dispose removes them from that
		/// same object.
		/// </summary>
		private ENCConnection notesConnection = null;

		/// <summary>
		/// True while BoxFormView_Activated is running ShowBoxProperties.
		/// </summary>
		private bool suspendBoxPropertiesActivation = false;
	}

}
