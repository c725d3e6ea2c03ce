using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The area of a box of a section form within a <see cref="SectionView"/>. A box either holds
	/// the control of one field or lays out its sub-boxes side by side (horizontal orientation) or
	/// one under another (vertical orientation). Box areas are not child controls: the section view
	/// holds the field controls and paints the frames and titles of the boxes through
	/// <see cref="PaintBoxArea"/>; the bounds of a box area are in the unscrolled coordinates of
	/// the section view.
	/// </summary>
	internal class BoxArea : Control
	{
		#region Constants

		/// <summary>The space between the frame of a box and its contents.</summary>
		private const int kPadding = 2;
		/// <summary>The size of an empty box or of a field control that gives no size.</summary>
		private const int kDefaultWidth = 40;
		private const int kDefaultHeight = 20;
		/// <summary>The size of the button that zooms a box.</summary>
		private const int kMaxButtonSize = 16;

		#endregion

		#region Fields

		private SectionView mSectionView;
		private SectionSetView mSectionSetView;
		private ConnectionView mConnectionView;
		private BoxArea mContainerBoxView;
		private ENCBox mBox;
		private ISection mSection;
		private List<BoxArea> mSubBoxes = new List<BoxArea>();
		private BoxArea mZoomedSubBox;
		private BoxArea mSelectedBoxArea;
		private bool mSelected;

		private Control mFieldControl;
		private IField mControlField;
		private string mFieldError;
		private bool mFieldHidden;
		private Button mMaxButton;

		#endregion

		#region Constructor

		/// <summary>
		/// Creates the area of a box.
		/// </summary>
		/// <param name="sectionView">the section view that shows the box</param>
		/// <param name="sectionSetView">the section set view that contains the section view</param>
		/// <param name="connectionView">the connection view, or null</param>
		/// <param name="containerBoxView">the area of the containing box, or null for the root box</param>
		/// <param name="box">the box</param>
		internal BoxArea(SectionView sectionView, SectionSetView sectionSetView, ConnectionView connectionView, BoxArea containerBoxView, ENCBox box)
		{
			mSectionView = sectionView;
			mSectionSetView = sectionSetView;
			mConnectionView = connectionView;
			mContainerBoxView = containerBoxView;
			// The container must be set first, since setting Box clears and builds controls, which
			// walks up to the root box.
			this.Box = box;
		}

		#endregion

		#region Structure

		/// <summary>
		/// Gets or sets the box shown by this area; setting it builds the areas of the sub-boxes and the field control.
		/// </summary>
		internal ENCBox Box
		{
			get { return mBox; }
			set
			{
				if (mBox != value)
				{
					ClearControls();
					mBox = value;
				}
				// The controls are validated even when the box is unchanged, so setting the same
				// box refreshes the areas.
				if (mBox != null)
				{
					ValidateControls();
				}
			}
		}

		/// <summary>
		/// Gets the area of the box that contains this box, or null for the root box.
		/// </summary>
		internal BoxArea ContainerBoxView
		{
			get { return mContainerBoxView; }
		}

		/// <summary>
		/// Gets the areas of the sub-boxes, in the order of the boxes.
		/// </summary>
		internal IList<BoxArea> SubBoxes
		{
			get { return mSubBoxes.AsReadOnly(); }
		}

		/// <summary>
		/// Gets or sets the section whose cells the field controls show.
		/// </summary>
		internal ISection Section
		{
			get { return mSection; }
			set
			{
				mSection = value;
				// Visibility is checked last, since field controls show only once there is a
				// section.
				SetSectionCell();
				foreach (BoxArea subBox in mSubBoxes)
				{
					subBox.Section = value;
				}
				ValidateVisibility();
			}
		}

		private BoxArea RootBoxArea
		{
			get
			{
				BoxArea root = this;
				while (root.mContainerBoxView != null)
				{
					root = root.mContainerBoxView;
				}
				return root;
			}
		}

		private IConnection Connection
		{
			get { return mBox == null ? mSectionSetView.Connection : mBox.Connection; }
		}

		private static List<ENCBox> SortedChildren(ENCBox box)
		{
			List<ENCBox> children = new List<ENCBox>();
			foreach (IBox child in box.Children)
			{
				children.Add((ENCBox)child);
			}
			// Areas follow Index order; List.Sort leaves boxes with equal Index in no set order.
			children.Sort(delegate(ENCBox a, ENCBox b) { return a.Index.CompareTo(b.Index); });
			return children;
		}

		/// <summary>
		/// Brings the sub-box areas, the field control and the zoom button in line with the box.
		/// </summary>
		/// <returns>true when something changed, so that the boxes must be laid out again</returns>
		internal bool ValidateControls()
		{
			if (mBox == null)
			{
				return false;
			}
			bool changed = false;

			// sub-boxes: keep the areas of the boxes that remain, in the order of the boxes
			List<ENCBox> children = SortedChildren(mBox);
			List<BoxArea> newSubBoxes = new List<BoxArea>();
			foreach (ENCBox child in children)
			{
				// Areas of remaining boxes are reused, so their field controls and selection
				// survive a rebuild.
				BoxArea subBox = mSubBoxes.Find(delegate(BoxArea a) { return a.mBox == child; });
				if (subBox == null)
				{
					subBox = new BoxArea(mSectionView, mSectionSetView, mConnectionView, this, child);
					// Section is set after construction so the new field controls get their cells.
					subBox.Section = mSection;
					changed = true;
				}
				else if (subBox.ValidateControls())
				{
					changed = true;
				}
				newSubBoxes.Add(subBox);
			}
			foreach (BoxArea oldSubBox in mSubBoxes)
			{
				if (!newSubBoxes.Contains(oldSubBox))
				{
					// Areas of removed boxes are deselected and emptied. A zoom on them is dropped
					// so it does not keep hiding their siblings.
					if (oldSubBox.mSelected)
					{
						oldSubBox.Selected = false;
					}
					oldSubBox.ClearControls();
					if (mZoomedSubBox == oldSubBox)
					{
						mZoomedSubBox = null;
					}
					changed = true;
				}
			}
			// A new order of the same areas also counts as a change.
			if (newSubBoxes.Count != mSubBoxes.Count)
			{
				changed = true;
			}
			else
			{
				for (int i = 0; i < newSubBoxes.Count; i++)
				{
					if (newSubBoxes[i] != mSubBoxes[i])
					{
						changed = true;
					}
				}
			}
			mSubBoxes = newSubBoxes;

			// the field control
			IField field = mSubBoxes.Count == 0 ? mBox.Field : null;
			// Fields are compared by reference, so the same field keeps its control.
			if (field != mControlField)
			{
				RemoveOwnFieldControl();
				if (field != null)
				{
					CreateFieldControl(field);
				}
				changed = true;
			}

			// the zoom button
			bool showMaxButton = mBox.IsMaxButtonVisible && mContainerBoxView != null;
			if (showMaxButton && mMaxButton == null)
			{
				mMaxButton = new Button();
				mMaxButton.FlatStyle = FlatStyle.Flat;
				mMaxButton.FlatAppearance.BorderSize = 0;
				mMaxButton.Size = new Size(kMaxButtonSize, kMaxButtonSize);
				mMaxButton.ImageList = mSectionView.MaxButtonImageList;
				mMaxButton.ImageIndex = 0;
				mMaxButton.TabStop = false;
				// The button stays hidden until ValidateVisibility decides, which needs a section.
				mMaxButton.Visible = false;
				mMaxButton.Click += new EventHandler(mMaxButton_Click);
				mSectionView.AddControl(mMaxButton);
				changed = true;
			}
			else if (!showMaxButton && mMaxButton != null)
			{
				RemoveMaxButton();
				changed = true;
			}

			ValidateVisibility();
			return changed;
		}

		/// <summary>
		/// Removes the field controls, the zoom buttons and the areas of the sub-boxes, so that
		/// ValidateControls builds them again from the boxes.
		/// </summary>
		internal void ClearControls()
		{
			foreach (BoxArea subBox in mSubBoxes)
			{
				subBox.ClearControls();
			}
			mSubBoxes.Clear();
			mZoomedSubBox = null;
			RemoveOwnFieldControl();
			RemoveMaxButton();
			// a selected box that was within the cleared boxes is no longer shown
			BoxArea root = this.RootBoxArea;
			BoxArea selected = root.mSelectedBoxArea;
			if (selected != null && !selected.IsWithin(root))
			{
				selected.Selected = false;
			}
		}

		/// <summary>
		/// Tells whether this area is still attached, through its containers, to an area.
		/// </summary>
		private bool IsWithin(BoxArea ancestor)
		{
			for (BoxArea a = this; a != null; a = a.mContainerBoxView)
			{
				if (a == ancestor)
				{
					return true;
				}
				// Removed areas keep their container link, so being listed by the container is
				// what counts as attached.
				if (a.mContainerBoxView != null && !a.mContainerBoxView.mSubBoxes.Contains(a))
				{
					return false;
				}
			}
			return false;
		}

		private void CreateFieldControl(IField field)
		{
			// The field is recorded before the attempt, so ValidateControls does not retry a
			// failed control and its error can be painted.
			mControlField = field;
			mFieldError = null;
			try
			{
				Control ctl = ENCConnection.LoadFieldControl(field);
				((IENFieldControl)ctl).Initialize(mSectionSetView, mConnectionView, field);
				ctl.Visible = false;
				mSectionView.AddControl(ctl);
				mFieldControl = ctl;
				SetSectionCell();
			}
			catch (Exception error)
			{
				mFieldControl = null;
				mFieldError = error.Message;
				// The failure is reported, not thrown, so the other boxes are still built.
				ErrorReport.Write(error, string.Format("Error Creating the Control of Field \"{0}\"", field.Name), this.Connection);
			}
		}

		private void RemoveOwnFieldControl()
		{
			if (mFieldControl != null)
			{
				Control ctl = mFieldControl;
				// The reference is cleared first, and the control is unhooked from its section
				// cell before it is removed and disposed.
				mFieldControl = null;
				ctl.Visible = false;
				((IENFieldControl)ctl).SectionCell = null;
				mSectionView.Controls.Remove(ctl);
				ctl.Dispose();
			}
			mControlField = null;
			mFieldError = null;
		}

		private void RemoveMaxButton()
		{
			if (mMaxButton != null)
			{
				mSectionView.Controls.Remove(mMaxButton);
				mMaxButton.Dispose();
				mMaxButton = null;
			}
		}

		private void SetSectionCell()
		{
			if (mFieldControl != null)
			{
				((IENFieldControl)mFieldControl).SectionCell = mSection == null ? null : mSection.SectionCells[mControlField];
			}
		}

		/// <summary>
		/// Lays out the boxes again from the root and repaints the section view.
		/// </summary>
		internal void SetRootControlBounds()
		{
			// Layout always restarts from the section view, because the size of a box depends on
			// its siblings and containers.
			mSectionView.SetControlBounds();
			mSectionView.Invalidate(true);
		}

		#endregion

		#region Fields

		/// <summary>
		/// Gets the control of a field shown within this box, or null.
		/// </summary>
		internal Control GetFieldCtl(IField field)
		{
			BoxArea boxArea = GetBoxArea(field);
			return boxArea == null ? null : boxArea.mFieldControl;
		}

		/// <summary>
		/// Gets the area of the box, within this box, that shows a field, or null.
		/// </summary>
		internal BoxArea GetBoxArea(IField field)
		{
			if (field == null)
			{
				return null;
			}
			// The search is depth first: the first box found showing the field wins.
			if (mControlField == field)
			{
				return this;
			}
			foreach (BoxArea subBox in mSubBoxes)
			{
				BoxArea found = subBox.GetBoxArea(field);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Removes the control of a field shown within this box; the box keeps the field.
		/// </summary>
		internal void RemoveFieldControl(IField field)
		{
			BoxArea boxArea = GetBoxArea(field);
			if (boxArea != null)
			{
				boxArea.RemoveOwnFieldControl();
			}
		}

		/// <summary>
		/// Removes the field from this box and saves the box.
		/// </summary>
		internal void ClearField()
		{
			if (mBox.Field != null)
			{
				mBox.SetField(null);
				mBox.Save();
			}
			RemoveOwnFieldControl();
			SetRootControlBounds();
		}

		/// <summary>
		/// Puts a field into this box, which must have no sub-box; any other box of the form that held the field loses it.
		/// </summary>
		internal void MoveFieldToEmptyBox(IField field)
		{
			if (mSubBoxes.Count > 0)
			{
				throw new InvalidOperationException(string.Format("the box \"{0}\" contains other boxes and can not hold a field", mBox.Name));
			}
			BoxArea root = this.RootBoxArea;
			ENCBox oldBox = (ENCBox)root.mBox.GetBox(field);
			// The old box is cleared and saved before this box takes the field, so the form holds
			// the field in one box only.
			if (oldBox != null && oldBox != mBox)
			{
				oldBox.SetField(null);
				oldBox.Save();
			}
			BoxArea oldBoxArea = root.GetBoxArea(field);
			if (oldBoxArea != null && oldBoxArea != this)
			{
				oldBoxArea.RemoveOwnFieldControl();
			}
			mBox.SetField(field);
			mBox.Save();
			ValidateControls();
			// A field put into a box is shown even if the fields of the box were hidden.
			mFieldHidden = false;
			ValidateVisibility();
			SetRootControlBounds();
		}

		/// <summary>
		/// Shows the configuration of the field of this box.
		/// </summary>
		internal void ShowFieldConfig()
		{
			ENCField field = mBox.Field;
			if (field == null)
			{
				throw new InvalidOperationException(string.Format("the box \"{0}\" holds no field", mBox.Name));
			}
			using (frmCollectionConfiguration f = new frmCollectionConfiguration())
			{
				((ENCConnection)this.Connection).InitializeFormControlIcon(f);
				f.RootContainer = (IManagedContainer)field;
				f.Text = string.Format("Field \"{0}\" Configuration", field.Name);
				// This keeps the activation of the section view's form, when the dialog closes,
				// from bringing up the box properties form.
				this.SuspendBoxPropertiesActivation = true;
				try
				{
					f.ShowDialog();
				}
				finally
				{
					this.SuspendBoxPropertiesActivation = false;
					// The configuration may have changed the field, so all controls of this box
					// are rebuilt.
					ClearControls();
					ValidateControls();
					SetRootControlBounds();
				}
			}
		}

		/// <summary>
		/// Gets whether a field control within this box is shown.
		/// </summary>
		internal bool HasVisibleField
		{
			get
			{
				if (mFieldControl != null && mFieldControl.Visible)
				{
					return true;
				}
				foreach (BoxArea subBox in mSubBoxes)
				{
					if (subBox.HasVisibleField)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gets whether a sub-box or a field within this box is hidden.
		/// </summary>
		internal bool HasHiddenContents
		{
			get
			{
				if (mControlField != null && mFieldHidden)
				{
					return true;
				}
				foreach (BoxArea subBox in mSubBoxes)
				{
					if (!subBox.Visible || subBox.HasHiddenContents)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Hides the field controls within this box, so that the layout of the boxes can be seen.
		/// </summary>
		internal void HideFields()
		{
			mFieldHidden = true;
			foreach (BoxArea subBox in mSubBoxes)
			{
				subBox.HideFields();
			}
			ValidateVisibility();
		}

		/// <summary>
		/// Shows again the hidden sub-boxes and fields within this box.
		/// </summary>
		internal void ShowContents()
		{
			mFieldHidden = false;
			foreach (BoxArea subBox in mSubBoxes)
			{
				subBox.Visible = true;
				subBox.ShowContents();
			}
			ValidateVisibility();
		}

		/// <summary>
		/// Copies the contents of the field controls within this box into their section cells.
		/// </summary>
		internal void ValidateData()
		{
			if (mFieldControl != null && ((IENFieldControl)mFieldControl).SectionCell != null)
			{
				((IENFieldControl)mFieldControl).ValidateData();
			}
			foreach (BoxArea subBox in mSubBoxes)
			{
				subBox.ValidateData();
			}
		}

		/// <summary>
		/// Tells the field controls within this box that their section cells were saved.
		/// </summary>
		internal void OnSaved()
		{
			if (mFieldControl != null && ((IENFieldControl)mFieldControl).SectionCell != null)
			{
				((IENFieldControl)mFieldControl).OnSaved();
			}
			foreach (BoxArea subBox in mSubBoxes)
			{
				subBox.OnSaved();
			}
		}

		#endregion

		#region Boxes

		/// <summary>
		/// Creates a sub-box at a position among the sub-boxes of this box.
		/// </summary>
		/// <param name="index">the zero-based position of the new box</param>
		internal void InsertBox(int index)
		{
			CreateSubBox(index);
			ValidateControls();
			SetRootControlBounds();
			mSectionView.InvalidateMenus();
		}

		/// <summary>
		/// Creates a sub-box at the end of the sub-boxes of this box; the field of this box, if any, moves into the new box.
		/// </summary>
		internal void InsertBoxWithin()
		{
			ENCField field = mBox.Field;
			// The new box is appended after the existing children.
			ENCBox newBox = CreateSubBox(mBox.Children.Count);
			// The field moves into the new box, because a box with sub-boxes shows no field.
			if (field != null)
			{
				mBox.SetField(null);
				mBox.Save();
				RemoveOwnFieldControl();
				newBox.SetField(field);
				newBox.Save();
			}
			ValidateControls();
			SetRootControlBounds();
			mSectionView.InvalidateMenus();
		}

		private ENCBox CreateSubBox(int index)
		{
			ENCSectionForm form = (ENCSectionForm)mBox.SectionForm;
			ENCCollection collection = (ENCCollection)mBox.Collection;
			ENCConnection connection = (ENCConnection)this.Connection;
			string name = NewBoxName();

			XmlDocument doc = new XmlDocument();
			collection.AppendCreateVersionCommand(doc, string.Format("Add box \"{0}\" to box \"{1}\"", name, mBox.Name), false);
			XmlElement command = XmlCommand.CreateCreateCommand(doc, "box", "end", mBox);
			XmlElement data = (XmlElement)command.AppendChild(doc.CreateElement("data"));
			data.SetAttribute("name", name);
			// The sent position is 1-based: index 0 is sent as "1".
			data.SetAttribute("position", (index + 1).ToString());
			data.SetAttribute("weight", "1");
			// A new box is laid out across its parent: a horizontal parent gets a vertical child.
			data.SetAttribute("orientation", mBox.Orientation == BoxOrientation.Horizontal ? "vertical" : "horizontal");
			data.SetAttribute("isNameVisible", XmlConvert.ToString(false));
			data.SetAttribute("isMaxButtonVisible", XmlConvert.ToString(false));

			XmlElement result = connection.DoCommands(doc);
			XmlNodeList responses = result.SelectNodes("*");
			collection.AppendConfigurationVersion(responses);
			XmlElement newData = (XmlElement)responses[1].SelectSingleNode("box");
			if (newData == null)
			{
				throw new FrameworkException("the new box did not supply a valid xml response");
			}
			ENCBox newBox = new ENCBox(connection, mBox, form, newData);
			((ENCBoxes)mBox.Children).Add(newBox, newBox.Index);
			return newBox;
		}

		private string NewBoxName()
		{
			List<string> names = new List<string>();
			foreach (IBox child in mBox.Children)
			{
				names.Add(((ENCBox)child).Name);
			}
			// The search starts at the count plus one and skips taken names: with "Box 1" and "Box
			// 3", it tries "Box 3" and returns "Box 4".
			int i = names.Count + 1;
			while (names.Contains("Box " + i.ToString()))
			{
				i++;
			}
			return "Box " + i.ToString();
		}

		/// <summary>
		/// Deletes a sub-box of this box.
		/// </summary>
		internal void RemoveBox(IBox box)
		{
			ENCBox oldBox = (ENCBox)box;
			BoxArea oldArea = mSubBoxes.Find(delegate(BoxArea a) { return a.mBox == oldBox; });
			if (oldArea != null)
			{
				// The area is removed before the box is deleted, so ValidateControls does not find
				// it again.
				if (oldArea.mSelected)
				{
					oldArea.Selected = false;
				}
				oldArea.ClearControls();
				mSubBoxes.Remove(oldArea);
				if (mZoomedSubBox == oldArea)
				{
					mZoomedSubBox = null;
				}
			}
			oldBox.Delete();
			ValidateControls();
			SetRootControlBounds();
		}

		/// <summary>
		/// Moves a sub-box of this box among its siblings.
		/// </summary>
		/// <param name="box">the sub-box to move</param>
		/// <param name="delta">the signed number of positions to move it by</param>
		internal void MoveBox(IBox box, int delta)
		{
			ENCBox movedBox = (ENCBox)box;
			ENCBoxes children = (ENCBoxes)mBox.Children;
			int oldIndex = movedBox.Index;
			int newIndex = oldIndex + delta;
			// A zero or out-of-range move is ignored: with 3 children, moving the last by +1 gives
			// index 3 and does nothing.
			if (delta == 0 || newIndex < 0 || newIndex >= children.Count)
			{
				return;
			}
			// The box is removed by key and added again at its new index, so the collection order
			// matches Index.
			children.Remove(movedBox.Key);
			movedBox.Index = newIndex;
			children.Add(movedBox, newIndex);
			movedBox.Saved = false;
			movedBox.Save();
			ValidateControls();
			SetRootControlBounds();
		}

		#endregion

		#region Zooming

		/// <summary>
		/// Gets or sets the sub-box that fills this box, the other sub-boxes being hidden; null shows all sub-boxes.
		/// </summary>
		internal BoxArea ZoomedSubBox
		{
			get { return mZoomedSubBox; }
			set
			{
				if (mZoomedSubBox != value)
				{
					mZoomedSubBox = value;
					foreach (BoxArea subBox in mSubBoxes)
					{
						// Only the visibility of the sub-boxes changes; this box itself stays as
						// it was.
						subBox.ValidateVisibility();
					}
					SetRootControlBounds();
				}
			}
		}

		private bool IsZoomed
		{
			get { return mContainerBoxView != null && mContainerBoxView.mZoomedSubBox == this; }
		}

		private void mMaxButton_Click(object sender, EventArgs e)
		{
			try
			{
				this.Connection.WriteLogStream("==>> Framework: BoxArea.mMaxButton_Click: " + (IsZoomed ? "Restore" : "Maximize") + " Box \"" + mBox.Name + "\"");
				// Layout is suspended while zoom states change and resumed without layout;
				// SetRootControlBounds then lays out once.
				mSectionView.SuspendLayout();
				try
				{
					if (IsZoomed)
					{
						// restore: the box and its containers share their space again
						for (BoxArea a = this; a.mContainerBoxView != null; a = a.mContainerBoxView)
						{
							// Restoring clears the zoom at every level up to the root, so all
							// boxes share their space again.
							a.mContainerBoxView.mZoomedSubBox = null;
						}
					}
					else
					{
						// maximize: the box fills the section view
						for (BoxArea a = this; a.mContainerBoxView != null; a = a.mContainerBoxView)
						{
							// Maximizing zooms each container onto the box on the path, so the box
							// fills the root.
							a.mContainerBoxView.mZoomedSubBox = a;
						}
					}
					this.RootBoxArea.ValidateVisibility();
				}
				finally
				{
					mSectionView.ResumeLayout(false);
				}
				SetRootControlBounds();
			}
			catch (Exception error)
			{
				// Errors are shown here because this is a click handler and nothing above it
				// catches them.
				ErrorReport.Show(error, "Error Zooming Box", this.Connection);
			}
		}

		#endregion

		#region Visibility

		/// <summary>
		/// Gets whether the box is shown: it and its containers are visible and no zoomed sibling hides it.
		/// </summary>
		private bool IsShown
		{
			get
			{
				for (BoxArea a = this; a != null; a = a.mContainerBoxView)
				{
					if (!a.Visible)
					{
						return false;
					}
					// A zoomed sibling hides every other sub-box of the same container.
					if (a.mContainerBoxView != null && a.mContainerBoxView.mZoomedSubBox != null && a.mContainerBoxView.mZoomedSubBox != a)
					{
						return false;
					}
				}
				return true;
			}
		}

		private void ValidateVisibility()
		{
			bool shown = this.IsShown;
			if (mFieldControl != null)
			{
				// A field control is shown only while the box is shown, its field is not hidden
				// and a section supplies a cell.
				bool fieldShown = shown && !mFieldHidden && mSection != null;
				if (mFieldControl.Visible != fieldShown)
				{
					mFieldControl.Visible = fieldShown;
				}
			}
			if (mMaxButton != null)
			{
				mMaxButton.Visible = shown && mSection != null;
				mMaxButton.ImageIndex = IsZoomed ? 1 : 0;
			}
			foreach (BoxArea subBox in mSubBoxes)
			{
				subBox.ValidateVisibility();
			}
		}

		/// <summary>
		/// Shows or hides the field controls with the box.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// Box areas are not child controls, so their field controls and buttons do not follow
			// Visible by themselves.
			ValidateVisibility();
		}

		#endregion

		#region Layout

		private int TitleHeight
		{
			get
			{
				if (mBox != null && (mBox.IsNameVisible || (mBox.IsMaxButtonVisible && mContainerBoxView != null)))
				{
					// The title row is at least as tall as the zoom button: a font 13 pixels high
					// gives max(15, 16) = 16.
					return Math.Max(mSectionView.Font.Height + 2, kMaxButtonSize);
				}
				return 0;
			}
		}

		private bool InZoomedBox
		{
			get
			{
				for (BoxArea a = this; a != null; a = a.mContainerBoxView)
				{
					if (a.IsZoomed)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The sub-boxes that take part in the layout: the zoomed one, or all the visible ones.
		/// </summary>
		private List<BoxArea> LaidOutSubBoxes
		{
			get
			{
				List<BoxArea> result = new List<BoxArea>();
				// The Contains check keeps a zoomed area that is no longer a sub-box from being
				// laid out.
				if (mZoomedSubBox != null && mSubBoxes.Contains(mZoomedSubBox))
				{
					result.Add(mZoomedSubBox);
					return result;
				}
				foreach (BoxArea subBox in mSubBoxes)
				{
					if (subBox.Visible)
					{
						result.Add(subBox);
					}
				}
				return result;
			}
		}

		private bool Horizontal
		{
			get { return mBox.Orientation == BoxOrientation.Horizontal; }
		}

		private int ChromeWidth
		{
			get { return 2 * kPadding; }
		}

		private int ChromeHeight
		{
			get { return 2 * kPadding + this.TitleHeight; }
		}

		private IENSizingFieldControl SizingControl
		{
			get { return mFieldControl as IENSizingFieldControl; }
		}

		/// <summary>
		/// Gets the minimum width of the box in pixels.
		/// </summary>
		internal int DisplayMinWidth
		{
			get
			{
				int result;
				List<BoxArea> subBoxes = this.LaidOutSubBoxes;
				if (subBoxes.Count > 0)
				{
					result = 0;
					foreach (BoxArea subBox in subBoxes)
					{
						// Horizontal boxes add up the widths of their sub-boxes, and vertical ones
						// take the widest. For example, two horizontal sub-boxes of minimum 44
						// give 44 + 44 + 4 = 92.
						result = Horizontal ? result + subBox.DisplayMinWidth : Math.Max(result, subBox.DisplayMinWidth);
					}
					result += ChromeWidth;
				}
				else if (SizingControl != null)
				{
					result = SizingControl.MinWidth(mBox, InZoomedBox) + ChromeWidth;
				}
				else
				{
					result = kDefaultWidth + ChromeWidth;
				}
				// The box's own MinWidth wins when it is larger.
				return Math.Max(result, mBox.MinWidth);
			}
		}

		/// <summary>
		/// Gets the minimum height of the box in pixels.
		/// </summary>
		internal int DisplayMinHeight
		{
			get
			{
				int result;
				List<BoxArea> subBoxes = this.LaidOutSubBoxes;
				if (subBoxes.Count > 0)
				{
					result = 0;
					foreach (BoxArea subBox in subBoxes)
					{
						result = Horizontal ? Math.Max(result, subBox.DisplayMinHeight) : result + subBox.DisplayMinHeight;
					}
					result += ChromeHeight;
				}
				else if (SizingControl != null)
				{
					result = SizingControl.MinHeight(mBox, InZoomedBox) + ChromeHeight;
				}
				else
				{
					result = kDefaultHeight + ChromeHeight;
				}
				return Math.Max(result, mBox.MinHeight);
			}
		}

		private int DisplayPreferredWidth
		{
			get
			{
				int result;
				if (mBox.PreferredWidth > 0)
				{
					result = mBox.PreferredWidth;
				}
				else
				{
					List<BoxArea> subBoxes = this.LaidOutSubBoxes;
					if (subBoxes.Count > 0)
					{
						result = 0;
						foreach (BoxArea subBox in subBoxes)
						{
							result = Horizontal ? result + subBox.DisplayPreferredWidth : Math.Max(result, subBox.DisplayPreferredWidth);
						}
						result += ChromeWidth;
					}
					else if (SizingControl != null)
					{
						result = SizingControl.PreferredWidth(mBox, InZoomedBox) + ChromeWidth;
					}
					else
					{
						// With no preferred size, Clamp below falls back to the minimum.
						result = 0;
					}
				}
				return Clamp(result, DisplayMinWidth, DisplayMaxWidth);
			}
		}

		private int DisplayPreferredHeight
		{
			get
			{
				int result;
				if (mBox.PreferredHeight > 0)
				{
					result = mBox.PreferredHeight;
				}
				else
				{
					List<BoxArea> subBoxes = this.LaidOutSubBoxes;
					if (subBoxes.Count > 0)
					{
						result = 0;
						foreach (BoxArea subBox in subBoxes)
						{
							result = Horizontal ? Math.Max(result, subBox.DisplayPreferredHeight) : result + subBox.DisplayPreferredHeight;
						}
						result += ChromeHeight;
					}
					else if (SizingControl != null)
					{
						result = SizingControl.PreferredHeight(mBox, InZoomedBox) + ChromeHeight;
					}
					else
					{
						result = 0;
					}
				}
				return Clamp(result, DisplayMinHeight, DisplayMaxHeight);
			}
		}

		/// <summary>
		/// Gets the maximum width of the box in pixels; 0 when the box can grow without limit.
		/// </summary>
		internal int DisplayMaxWidth
		{
			get
			{
				int result;
				if (mBox.MaxWidth > 0)
				{
					result = mBox.MaxWidth;
				}
				else
				{
					List<BoxArea> subBoxes = this.LaidOutSubBoxes;
					if (subBoxes.Count > 0)
					{
						result = 0;
						foreach (BoxArea subBox in subBoxes)
						{
							int max = subBox.DisplayMaxWidth;
							if (max == 0)
							{
								// One sub-box without a limit leaves the whole box without a
								// limit.
								return 0;
							}
							result = Horizontal ? result + max : Math.Max(result, max);
						}
						result += ChromeWidth;
					}
					else if (SizingControl != null)
					{
						int max = SizingControl.MaxWidth(mBox, InZoomedBox);
						result = max > 0 ? max + ChromeWidth : 0;
					}
					else
					{
						result = 0;
					}
				}
				// A limit is never below the minimum; 0 still means no limit.
				return result == 0 ? 0 : Math.Max(result, DisplayMinWidth);
			}
		}

		/// <summary>
		/// Gets the maximum height of the box in pixels; 0 when the box can grow without limit.
		/// </summary>
		internal int DisplayMaxHeight
		{
			get
			{
				int result;
				if (mBox.MaxHeight > 0)
				{
					result = mBox.MaxHeight;
				}
				else
				{
					List<BoxArea> subBoxes = this.LaidOutSubBoxes;
					if (subBoxes.Count > 0)
					{
						result = 0;
						foreach (BoxArea subBox in subBoxes)
						{
							int max = subBox.DisplayMaxHeight;
							if (max == 0)
							{
								return 0;
							}
							result = Horizontal ? Math.Max(result, max) : result + max;
						}
						result += ChromeHeight;
					}
					else if (SizingControl != null)
					{
						int max = SizingControl.MaxHeight(mBox, InZoomedBox);
						result = max > 0 ? max + ChromeHeight : 0;
					}
					else
					{
						result = 0;
					}
				}
				return result == 0 ? 0 : Math.Max(result, DisplayMinHeight);
			}
		}

		private static int Clamp(int value, int min, int max)
		{
			if (max > 0 && value > max)
			{
				value = max;
			}
			// The minimum wins over the maximum, so Clamp(50, 60, 40) gives 60. A maximum of 0
			// sets no limit.
			return Math.Max(value, min);
		}

		/// <summary>
		/// Gets the bounds of the box in the unscrolled coordinates of the section view.
		/// </summary>
		internal Rectangle ClientBounds
		{
			get { return this.Bounds; }
		}

		/// <summary>
		/// Lays out the sub-boxes and the field control within the bounds of this box.
		/// </summary>
		internal void SetControlBounds()
		{
			int tabIndex = 0;
			SetControlBounds(ref tabIndex);
		}

		private void SetControlBounds(ref int tabIndex)
		{
			// The content lies inside the padding and below the title. Its size never goes
			// negative, even when the box is smaller than its chrome.
			Rectangle content = new Rectangle(
				this.Left + kPadding,
				this.Top + kPadding + this.TitleHeight,
				Math.Max(0, this.Width - ChromeWidth),
				Math.Max(0, this.Height - ChromeHeight));
			// AutoScrollPosition is negative when scrolled. Adding it turns the unscrolled bounds
			// of the areas into the client coordinates that the child controls use.
			Point scroll = mSectionView.AutoScrollPosition;

			if (mMaxButton != null)
			{
				mMaxButton.SetBounds(this.Right - kPadding - kMaxButtonSize + scroll.X, this.Top + kPadding + scroll.Y, kMaxButtonSize, kMaxButtonSize);
			}
			if (mFieldControl != null)
			{
				mFieldControl.SetBounds(content.X + scroll.X, content.Y + scroll.Y, content.Width, content.Height);
				// Tab indexes follow the layout depth first: a box's own field comes before the
				// fields of its sub-boxes.
				mFieldControl.TabIndex = tabIndex++;
			}

			List<BoxArea> subBoxes = this.LaidOutSubBoxes;
			if (subBoxes.Count == 0)
			{
				return;
			}
			int[] lengths = Distribute(subBoxes, Horizontal ? content.Width : content.Height);
			int position = Horizontal ? content.X : content.Y;
			for (int i = 0; i < subBoxes.Count; i++)
			{
				BoxArea subBox = subBoxes[i];
				if (Horizontal)
				{
					int max = subBox.DisplayMaxHeight;
					// Across the orientation, a sub-box fills the content but stops at its
					// maximum. It never goes under its minimum, even if it then overflows.
					int height = max > 0 ? Math.Min(max, content.Height) : content.Height;
					subBox.SetBounds(position, content.Y, lengths[i], Math.Max(height, subBox.DisplayMinHeight));
				}
				else
				{
					int max = subBox.DisplayMaxWidth;
					int width = max > 0 ? Math.Min(max, content.Width) : content.Width;
					subBox.SetBounds(content.X, position, Math.Max(width, subBox.DisplayMinWidth), lengths[i]);
				}
				position += lengths[i];
				subBox.SetControlBounds(ref tabIndex);
			}
		}

		/// <summary>
		/// Shares a length among sub-boxes along the orientation of this box: each starts at its
		/// preferred length; the space left over goes to the boxes by weight up to their maximum,
		/// and missing space is taken from the boxes by weight down to their minimum.
		/// </summary>
		private int[] Distribute(List<BoxArea> subBoxes, int length)
		{
			int count = subBoxes.Count;
			int[] result = new int[count];
			int[] min = new int[count];
			int[] max = new int[count];
			float[] weight = new float[count];
			bool anyWeight = false;
			int total = 0;
			for (int i = 0; i < count; i++)
			{
				BoxArea subBox = subBoxes[i];
				min[i] = Horizontal ? subBox.DisplayMinWidth : subBox.DisplayMinHeight;
				max[i] = Horizontal ? subBox.DisplayMaxWidth : subBox.DisplayMaxHeight;
				result[i] = Horizontal ? subBox.DisplayPreferredWidth : subBox.DisplayPreferredHeight;
				// Negative weights count as 0.
				weight[i] = Math.Max(0f, subBox.mBox.Weight);
				anyWeight |= weight[i] > 0;
				total += result[i];
			}
			// When no box has a positive weight, all boxes share equally.
			if (!anyWeight)
			{
				for (int i = 0; i < count; i++)
				{
					weight[i] = 1f;
				}
			}

			// The gap between the available length and the preferred total is shared in rounds,
			// each round over the boxes still able to move. For example, 100 pixels for two boxes
			// preferring 30 each, with weights 1 and 3, leaves 40. That is shared as 10 and 30,
			// giving 40 and 60.
			int remaining = length - total;
			// share the difference in rounds, as boxes reach their limits
			while (remaining != 0)
			{
				float totalWeight = 0;
				for (int i = 0; i < count; i++)
				{
					if (remaining > 0 ? (max[i] == 0 || result[i] < max[i]) : result[i] > min[i])
					{
						totalWeight += weight[i];
					}
				}
				// Once no box can grow or shrink any more, the lengths may not add up to the
				// available length, and the boxes overflow or leave space.
				if (totalWeight <= 0)
				{
					break;
				}
				int shared = 0;
				for (int i = 0; i < count; i++)
				{
					if (remaining > 0 ? (max[i] == 0 || result[i] < max[i]) : result[i] > min[i])
					{
						int share = (int)(remaining * weight[i] / totalWeight);
						int newLength = Clamp(result[i] + share, min[i], max[i]);
						shared += newLength - result[i];
						result[i] = newLength;
					}
				}
				// When every share truncates to zero, as with 1 pixel over two equal weights, one
				// pixel goes to each movable box in order until the rest is used.
				if (shared == 0)
				{
					// hand out the rounding remainder one pixel at a time
					for (int i = 0; i < count && remaining != 0; i++)
					{
						if (remaining > 0 ? (max[i] == 0 || result[i] < max[i]) : result[i] > min[i])
						{
							int step = remaining > 0 ? 1 : -1;
							result[i] += step;
							shared += step;
							remaining -= step;
						}
					}
					if (shared == 0)
					{
						break;
					}
				}
				else
				{
					remaining -= shared;
				}
			}
			return result;
		}

		#endregion

		#region Selection

		/// <summary>
		/// Gets or sets, on the root box, the selected box area within the form.
		/// </summary>
		internal BoxArea SelectedBoxArea
		{
			get { return this.RootBoxArea.mSelectedBoxArea; }
			set
			{
				BoxArea root = this.RootBoxArea;
				BoxArea old = root.mSelectedBoxArea;
				if (old == value)
				{
					return;
				}
				if (old != null)
				{
					old.Selected = false;
				}
				if (value != null)
				{
					value.Selected = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether this box is the selected box of the form; the section view highlights it.
		/// </summary>
		internal bool Selected
		{
			get { return mSelected; }
			set
			{
				if (mSelected == value)
				{
					return;
				}
				mSelected = value;
				BoxArea root = this.RootBoxArea;
				if (value)
				{
					// Only one box of a form is selected at a time. The root keeps it, and
					// selecting another box deselects the previous one first.
					if (root.mSelectedBoxArea != null && root.mSelectedBoxArea != this)
					{
						root.mSelectedBoxArea.Selected = false;
					}
					root.mSelectedBoxArea = this;
					mSectionView.ShowSelectedBoxArea(this);
				}
				else
				{
					if (root.mSelectedBoxArea == this)
					{
						root.mSelectedBoxArea = null;
					}
					mSectionView.ShowDeselectedBoxArea(this);
				}
			}
		}

		/// <summary>
		/// Shows the highlight of the selected box as active.
		/// </summary>
		internal void Activate()
		{
			if (mSelected)
			{
				mSectionView.ActivateSelectedBoxArea();
			}
		}

		/// <summary>
		/// Shows the highlight of the selected box as inactive.
		/// </summary>
		internal void Deactivate()
		{
			if (mSelected)
			{
				mSectionView.DeactivateSelectedBoxArea();
			}
		}

		/// <summary>
		/// Gets or sets whether the activation of the section view's form leaves the box properties form alone.
		/// </summary>
		internal bool SuspendBoxPropertiesActivation
		{
			get { return mSectionView.SuspendBoxPropertiesActivation; }
			set { mSectionView.SuspendBoxPropertiesActivation = value; }
		}

		/// <summary>
		/// Gets the innermost shown box at a location of the section view's client area.
		/// </summary>
		internal BoxArea GetBoxAreaByLocation(Point location)
		{
			Point scroll = mSectionView.AutoScrollPosition;
			// Subtracting the negative scroll position turns a client point into an unscrolled
			// one: scrolled down 100 pixels, a click at y 10 is at y 110.
			return GetBoxAreaByUnscrolledLocation(new Point(location.X - scroll.X, location.Y - scroll.Y));
		}

		private BoxArea GetBoxAreaByUnscrolledLocation(Point location)
		{
			if (!this.Bounds.Contains(location))
			{
				return null;
			}
			// Only laid-out sub-boxes are searched, so boxes hidden by a zoom or hidden themselves
			// are not hit. When no sub-box is hit, this box is the innermost.
			foreach (BoxArea subBox in this.LaidOutSubBoxes)
			{
				BoxArea found = subBox.GetBoxAreaByUnscrolledLocation(location);
				if (found != null)
				{
					return found;
				}
			}
			return this;
		}

		#endregion

		#region Painting

		/// <summary>
		/// Paints the titles of the boxes and, while the form can be designed, their frames.
		/// </summary>
		/// <param name="sender">the section view</param>
		/// <param name="e">the paint data of the section view</param>
		internal void PaintBoxArea(object sender, PaintEventArgs e)
		{
			if (!this.Visible)
			{
				return;
			}
			bool design = mSectionView.CanDesignForm();
			Point scroll = mSectionView.AutoScrollPosition;
			// Width and height are one less because DrawRectangle covers one pixel more than its
			// size; the clip test uses the full size.
			Rectangle bounds = new Rectangle(this.Left + scroll.X, this.Top + scroll.Y, this.Width - 1, this.Height - 1);
			if (!e.ClipRectangle.IntersectsWith(new Rectangle(bounds.Location, this.Size)))
			{
				return;
			}

			if (design && bounds.Width > 0 && bounds.Height > 0)
			{
				using (Pen pen = new Pen(SystemColors.ControlDark))
				{
					// Boxes with sub-boxes get a dotted frame and leaf boxes a dashed one.
					pen.DashStyle = mSubBoxes.Count > 0 ? DashStyle.Dot : DashStyle.Dash;
					e.Graphics.DrawRectangle(pen, bounds);
				}
			}

			int titleHeight = this.TitleHeight;
			if (titleHeight > 0 && mBox.IsNameVisible)
			{
				// The title leaves room for the zoom button at the right.
				int buttonWidth = mMaxButton != null ? kMaxButtonSize + kPadding : 0;
				Rectangle titleBounds = new Rectangle(bounds.X + kPadding, bounds.Y + kPadding, Math.Max(0, bounds.Width - 2 * kPadding - buttonWidth), titleHeight);
				TextRenderer.DrawText(e.Graphics, mBox.Name, mSectionView.Font, titleBounds, SystemColors.ControlText,
					TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
			}

			// A field whose control could not be created shows its error message in red instead.
			if (mControlField != null && mFieldControl == null && mFieldError != null)
			{
				// the control of the field could not be created
				Rectangle content = new Rectangle(bounds.X + kPadding, bounds.Y + kPadding + titleHeight, Math.Max(0, bounds.Width - 2 * kPadding), Math.Max(0, bounds.Height - 2 * kPadding - titleHeight));
				TextRenderer.DrawText(e.Graphics, string.Format("{0}: {1}", mControlField.Name, mFieldError), mSectionView.Font, content, Color.Red,
					TextFormatFlags.Left | TextFormatFlags.Top | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
			}
			else if (design && mSubBoxes.Count == 0 && (mControlField == null || mFieldHidden))
			{
				// show the designer what an empty box or a hidden field holds
				Rectangle content = new Rectangle(bounds.X + kPadding, bounds.Y + kPadding + titleHeight, Math.Max(0, bounds.Width - 2 * kPadding), Math.Max(0, bounds.Height - 2 * kPadding - titleHeight));
				string text = mControlField == null ? "(empty)" : string.Format("({0})", mControlField.Name);
				TextRenderer.DrawText(e.Graphics, text, mSectionView.Font, content, SystemColors.GrayText,
					TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
			}

			foreach (BoxArea subBox in this.LaidOutSubBoxes)
			{
				subBox.PaintBoxArea(sender, e);
			}
		}

		#endregion

		/// <summary>
		/// Removes the field controls and zoom buttons from the section view.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// When the section view is already disposed, its child controls went with it, so
			// nothing is removed.
			if (disposing && !mSectionView.IsDisposed)
			{
				ClearControls();
			}
			base.Dispose(disposing);
		}
	}
}
