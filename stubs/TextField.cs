// Stand-in for the maker's text field add-in, whose assembly is not part of this project: the
// smallest field add-in that the sample database names (implementation "Text Field"). A cell's
// value is the text of its <text> element; the edit control is a text box that shows the cell's
// text and hands each change to the client, which saves it with the collection.
using System;
using System.Windows.Forms;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The add-in of a text field: its cells hold plain text, edited in a <see cref="TextFieldControl"/>.
	/// </summary>
	public sealed class TextField : IENField
	{
		private readonly IField mField;

		public TextField(IField field)
		{
			mField = field;
		}

		public Type EditType
		{
			get { return typeof(TextFieldControl); }
		}

		public IENSectionCellObject CreateSectionCellObject(ISectionCell sectionCell, XmlElement contents)
		{
			return new TextFieldValue(sectionCell, contents);
		}

		public string Description(DescriptionUsages flags)
		{
			return mField.Description(flags);
		}

		public string Description()
		{
			return mField.Description();
		}

		/// <summary>The text add-in has no settings of its own.</summary>
		public XmlElement AppendData(XmlElement rootNode, string depth)
		{
			return null;
		}

		public XmlElement AppendPath(XmlElement rootNode)
		{
			return AppendPath(rootNode, false);
		}

		public XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			XmlElement fieldNode = mField.AppendPath(rootNode, isPersistent);
			return (XmlElement)fieldNode.AppendChild(rootNode.OwnerDocument.CreateElement("tag"));
		}
	}

	/// <summary>
	/// The value of a text field's cell: the text of the cell's &lt;text&gt; element.
	/// </summary>
	public sealed class TextFieldValue : IENSectionCellObject, IENContentObject
	{
		private readonly ISectionCell mSectionCell;
		private string mText;
		private bool mSaved = true;

		internal TextFieldValue(ISectionCell sectionCell, XmlElement contents)
		{
			mSectionCell = sectionCell;
			mText = contents == null ? "" : contents.InnerText;
		}

		/// <summary>
		/// Gets or sets the text; setting it tells the client of the change, which may refuse it
		/// (the section can not be changed, the collection is in use elsewhere).
		/// </summary>
		public string Text
		{
			get { return mText; }
			set
			{
				value = value ?? "";
				if (value == mText)
					return;
				ENCConnection connection = (ENCConnection)((ENCSection)mSectionCell.Section).Connection;
				connection.OnContentChanging(this);
				connection.OnContentCaching(this);
				mText = value;
				mSaved = false;
				connection.OnContentChanged(this, "Change [Object]");
			}
		}

		public ISectionCell SectionCell
		{
			get { return mSectionCell; }
		}

		public ISectionSet SectionSet
		{
			get { return mSectionCell.SectionSet; }
		}

		public bool Saved
		{
			get { return mSaved; }
			set { mSaved = value; }
		}

		public bool IsEditable
		{
			get { return mSectionCell.IsEditable; }
		}

		public Key Key
		{
			get { return mSectionCell.Key; }
		}

		/// <summary>Saves the changed text: a setData of the cell with its data.</summary>
		public void AppendSaveCommand(XmlDocument doc)
		{
			if (!mSaved)
				XmlCommand.AppendSaveCommand(mSectionCell, doc);
		}

		public void OnContentChanging(IENContentObject contentObject)
		{
			mSectionCell.OnContentChanging(contentObject);
		}

		public void OnSaved(XmlElement resultParent)
		{
			mSaved = true;
		}

		public string Description(DescriptionUsages flags)
		{
			return mSectionCell.Description(flags);
		}

		public string Description()
		{
			return mSectionCell.Description();
		}

		public XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement text = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("text"));
			text.InnerText = mText;
			return text;
		}

		public XmlElement AppendPath(XmlElement rootNode)
		{
			return mSectionCell.AppendPath(rootNode);
		}

		public XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			return mSectionCell.AppendPath(rootNode, isPersistent);
		}
	}

	/// <summary>
	/// The edit control of a text field: shows its section cell's text and hands the user's changes to the cell.
	/// </summary>
	public class TextFieldControl : TextBox, IENFieldControl
	{
		private SectionSetView mSectionSetView;
		private ConnectionView mConnectionView;
		private IField mField;
		private ISectionCell mSectionCell;
		private bool mShowing;

		public TextFieldControl()
		{
			Multiline = true;
			ScrollBars = ScrollBars.Vertical;
		}

		public void Initialize(SectionSetView sectionSetView, ConnectionView connectionView, IField field)
		{
			mSectionSetView = sectionSetView;
			mConnectionView = connectionView;
			mField = field;
		}

		public ConnectionView ConnectionView
		{
			get { return mConnectionView; }
		}

		public SectionSetView SectionSetView
		{
			get { return mSectionSetView; }
		}

		public IField Field
		{
			get { return mField; }
		}

		public ISectionCell SectionCell
		{
			get { return mSectionCell; }
			set
			{
				mSectionCell = value;
				ShowValue();
			}
		}

		private TextFieldValue Value
		{
			get { return mSectionCell == null ? null : ((ENCSectionCell)mSectionCell).Tag as TextFieldValue; }
		}

		private void ShowValue()
		{
			mShowing = true;
			try
			{
				TextFieldValue value = Value;
				Text = value == null ? "" : value.Text;
				ReadOnly = value == null || !mSectionCell.IsEditable;
			}
			finally
			{
				mShowing = false;
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			if (mShowing)
				return;
			try
			{
				ValidateData();
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Changing " + (mField == null ? "Field" : mField.Name), mSectionSetView == null ? null : mSectionSetView.Connection);
				ShowValue();
			}
		}

		public void ValidateData()
		{
			TextFieldValue value = Value;
			if (value != null && value.Text != Text)
				value.Text = Text;
		}

		public void OnSaved()
		{
		}

		public bool Saved
		{
			get { return Value == null || Value.Saved; }
		}

		public void ShowPath(XmlElement path)
		{
			Focus();
		}
	}
}
