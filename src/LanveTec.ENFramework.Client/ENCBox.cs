/*
 * Holds one box of a section form's layout: its size limits, weight, orientation, the field it
 * shows, its commands and form tools, and its child boxes, which together form a tree. The size
 * properties take pixels but store twips, multiplying by 20 on set and dividing on get, and every
 * setter that changes a value clears Saved. Save persists this box through the section
 * configuration's collection when it is unsaved, then recurses into loaded children, while
 * AppendData writes the same state to XML. Commands, form tools, children and the field are built
 * or looked up lazily on first read, and Dispose releases the collections and makes Field return
 * null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Globalization;

namespace LanveTec.ENFramework.Client
{
  internal sealed partial class ENCBox : ENCConfigurationObject, IBox, IAddinHostContainer, LanveTec.Controls.IManagedContainer, LanveTec.Controls.IManagedObject, IDisposable
  {
    /// <summary>
    /// Conversion factor between the pixels that the IBox properties expose and the twips stored in
    /// the size fields and written to XML.
    /// </summary>
    private const int kTwipsPerPixelX = 20;
    private const int kTwipsPerPixelY = 20;

    private ENCSectionForm mForm;
    private ENCBox mContainer;
    /// <summary>
    /// All six size fields hold twips, not pixels.
    /// </summary>
    private int mMinWidth;
    private int mMinHeight;
    private int mPreferredWidth;
    private int mPreferredHeight;
    private int mMaxWidth;
    private int mMaxHeight;
    private float mWeight;
    private BoxOrientation mOrientation;
    /// <summary>
    /// The field key is what gets persisted. mField caches the resolved object and is filled on
    /// demand by the Field getter.
    /// </summary>
    private Key mFieldKey;
    private ENCField mField;
    private bool mIsNameVisible;
    private bool mIsMaxButtonVisible;
    private ENCCommands mCommands;
    /// <summary>
    /// Raw XML for commands, kept until Commands is first read and then dropped once it has been
    /// turned into ENCCommands.
    /// </summary>
    private XmlNodeList mCommandNodeList;
    private ENCFormTools formTools;
    /// <summary>
    /// Raw XML for form tools, consumed and dropped by the first FormTools read.
    /// </summary>
    private XmlNodeList formToolNodeList;
    private ENCBoxes mChildren;
    private bool isDisposed = false;


    /// <summary>
    /// Creates a top-level box, since no containing box is passed to the fuller constructor.
    /// </summary>
    internal ENCBox(IConnection connection, ENCSectionForm form, XmlElement contents)
      : this(connection, null, form, contents)
    { }

    #region ** IBox interface **
    public int MinWidth
    {
      get { return mMinWidth / ENCBox.kTwipsPerPixelX; }
      set
      {
        // Rejects values whose twip form would not fit in an int. The limit is Int32.MaxValue / 20
        // = 107374182, so 107374182 or more throws.
        if (value >= Int32.MaxValue / ENCBox.kTwipsPerPixelX)
					throw new ArgumentOutOfRangeException("MinWidth", "the minimum width can not be larger than " + (Int32.MaxValue / ENCBox.kTwipsPerPixelX).ToString());

        // The comparison is made in pixels, so setting the same pixel value does not mark the box
        // unsaved. For example, 15 pixels is stored as 300 twips.
        if (mMinWidth / ENCBox.kTwipsPerPixelX != value)
        {
          mMinWidth = value * ENCBox.kTwipsPerPixelX;
          Saved = false;
        }
      }
    }

    public int MinHeight
    {
      get { return mMinHeight / ENCBox.kTwipsPerPixelY; }
      set
      {
        if (value >= Int32.MaxValue / ENCBox.kTwipsPerPixelY)
					throw new ArgumentOutOfRangeException("MinHeight", "the minimum height can not be larger than " + (Int32.MaxValue / ENCBox.kTwipsPerPixelY).ToString());

        if (mMinHeight / ENCBox.kTwipsPerPixelY != value)
        {
          mMinHeight = value * ENCBox.kTwipsPerPixelY;
          Saved = false;
        }
      }
    }

    public int PreferredWidth
    {
      get { return mPreferredWidth / ENCBox.kTwipsPerPixelX; }
      set
      {
        if (value >= Int32.MaxValue / ENCBox.kTwipsPerPixelX)
					throw new ArgumentOutOfRangeException("PreferredWidth", "the preferred width can not be larger than " + (Int32.MaxValue / ENCBox.kTwipsPerPixelX).ToString());

        if (mPreferredWidth / ENCBox.kTwipsPerPixelX != value)
        {
          mPreferredWidth = value * ENCBox.kTwipsPerPixelX;
          Saved = false;
        }
      }
    }

    public int PreferredHeight
    {
      get { return mPreferredHeight / ENCBox.kTwipsPerPixelY; }
      set
      {
        if (value >= Int32.MaxValue / ENCBox.kTwipsPerPixelY)
					throw new ArgumentOutOfRangeException("PreferredHeight", "the preferred height can not be larger than " + (Int32.MaxValue / ENCBox.kTwipsPerPixelY).ToString());

        if (mPreferredHeight / ENCBox.kTwipsPerPixelY != value)
        {
          mPreferredHeight = value * ENCBox.kTwipsPerPixelY;
          Saved = false;
        }
      }
    }

    public int MaxWidth
    {
      get { return mMaxWidth / ENCBox.kTwipsPerPixelX; }
      set
      {
        if (value >= Int32.MaxValue / ENCBox.kTwipsPerPixelX)
					throw new ArgumentOutOfRangeException("MaxWidth", "the maximum width can not be larger than " + (Int32.MaxValue / ENCBox.kTwipsPerPixelX).ToString());

        if (mMaxWidth / ENCBox.kTwipsPerPixelX != value)
        {
          mMaxWidth = value * ENCBox.kTwipsPerPixelX;
          Saved = false;
        }
      }
    }

    public int MaxHeight
    {
      get { return mMaxHeight / ENCBox.kTwipsPerPixelY; }
      set
      {
        if (value >= Int32.MaxValue / ENCBox.kTwipsPerPixelY)
					throw new ArgumentOutOfRangeException("MaxHeight", "the maximum height can not be larger than " + (Int32.MaxValue / ENCBox.kTwipsPerPixelY).ToString());

        if (mMaxHeight / ENCBox.kTwipsPerPixelY != value)
        {
          mMaxHeight = value * ENCBox.kTwipsPerPixelY;
          Saved = false;
        }
      }
    }

    /// <summary>
    /// Weight is stored as given, with no twip conversion or range check.
    /// </summary>
    public float Weight
    {
      get { return mWeight; }
      set
      {
        if (mWeight != value)
        {
          mWeight = value;
          Saved = false;
        }
      }
    }

    public BoxOrientation Orientation
    {
      get { return mOrientation; }
      set
      {
        if (mOrientation != value)
        {
          mOrientation = value;
          Saved = false;
        }
      }
    }

    /// <summary>
    /// Children are saved only if their collection was already loaded, so it is not created just to
    /// save it, and each child saves itself only when unsaved. AppendData with depth "save" leaves
    /// out sub-boxes, so each box is stored on its own here.
    /// </summary>
    public void Save()
    {
      if (!Saved)
        ((ENCCollection)((IAddinHostContainer)SectionForm.SectionConfiguration).Collection).SaveConfigurationObject(this, "Saving changes to box \"" + Name + "\"");

      if (mChildren != null)
        foreach (ENCBox box in mChildren)
          box.Save();
    }

    /// <summary>
    /// Removes the object on the server through XmlCommand, then drops it from the parent box's
    /// child collection by key.
    /// </summary>
    internal void Delete()
    {
      XmlCommand.DeleteObject(this, ((IAddinHostContainer)SectionForm.SectionConfiguration).Collection, Connection);
      ((ENCBoxes)mContainer.Children).Remove(Key);
    }

    public IBoxes Children
    {
      get
      {
        // Created empty on first use, with no XML nodes, when no children were loaded.
        if (mChildren == null)
          mChildren = new ENCBoxes((ENCConnection)Connection, this, mForm, null);
        return mChildren;
      }
    }

    IField IBox.Field
    {
      get { return Field; }
    }

    public ENCField Field
    {
      get
      {
        // After Dispose, Field returns null, which also makes AppendData omit the field's name.
        if (isDisposed)
          return null;
        // Resolved by key from the section configuration's Fields only once; later calls return
        // the cached object.
        if (mField == null && mFieldKey != null)
          mField = (ENCField)SectionForm.SectionConfiguration.Fields[mFieldKey];
        return mField;
      }
    }

    /// <summary>
    /// Keeps the object and its key in step, clearing both on null, and marks the box unsaved.
    /// </summary>
    internal void SetField(IField field)
    {
      mField = (ENCField)field;
      if (field == null)
        mFieldKey = null;
      else
        mFieldKey = field.Key;
      Saved = false;
    }

    /// <summary>
    /// Depth-first search that checks this box first, then each child subtree in order, and returns
    /// the first box whose Field is the given field, or null. Reading Children here creates an
    /// empty child collection on boxes that had none.
    /// </summary>
    internal IBox GetBox(IField field)
    {
      if (Field == field)
        return this;
      IBox found;
      foreach (ENCBox childBox in Children)
      {
        found = childBox.GetBox(field);
        if (found != null)
          return found;
      }
      return null;
    }

    public ISectionForm SectionForm
    {
      get { return mForm; }
    }

    public bool IsMaxButtonVisible
    {
      get { return mIsMaxButtonVisible; }
      set
      {
        if (mIsMaxButtonVisible != value)
        {
          mIsMaxButtonVisible = value;
          Saved = false;
        }
      }
    }

    public bool IsNameVisible
    {
      get { return mIsNameVisible; }
      set
      {
        if (mIsNameVisible != value)
        {
          mIsNameVisible = value;
          Saved = false;
        }
      }
    }

    public IBox Container
    {
      get { return mContainer; }
    }
    #endregion

    protected override string DescriptionNoun
    {
      get { return "box"; }
    }

    protected override string NodeName
    {
      get { return "box"; }
    }

    protected override string TitleNoun
    {
      get { return "Box"; }
    }

    public override XmlElement AppendData(XmlElement rootNode, string depth)
    {
      XmlElement boxNode = base.AppendData(rootNode, depth);
      // Sizes are written in twips with the invariant culture, so a 15-pixel width appears as
      // "300" regardless of locale.
      boxNode.SetAttribute("minWidth", mMinWidth.ToString(NumberFormatInfo.InvariantInfo));
      boxNode.SetAttribute("minHeight", mMinHeight.ToString(NumberFormatInfo.InvariantInfo));
      boxNode.SetAttribute("preferredWidth", mPreferredWidth.ToString(NumberFormatInfo.InvariantInfo));
      boxNode.SetAttribute("preferredHeight", mPreferredHeight.ToString(NumberFormatInfo.InvariantInfo));
      boxNode.SetAttribute("maxWidth", mMaxWidth.ToString(NumberFormatInfo.InvariantInfo));
      boxNode.SetAttribute("maxHeight", mMaxHeight.ToString(NumberFormatInfo.InvariantInfo));
      boxNode.SetAttribute("weight", mWeight.ToString(NumberFormatInfo.InvariantInfo));
      // Any orientation other than horizontal is written as "vertical".
      if (mOrientation == BoxOrientation.boHorizontal)
        boxNode.SetAttribute("orientation", "horizontal");
      else
        boxNode.SetAttribute("orientation", "vertical");
      boxNode.SetAttribute("isNameVisible", XmlConvert.ToString(mIsNameVisible));
      boxNode.SetAttribute("isMaxButtonVisible", XmlConvert.ToString(mIsMaxButtonVisible));

      // commands and tools
      foreach (IAddinHost command in Commands)
      {
        // A command that fails to serialize is logged and skipped, so the rest of the box is still
        // written. Form tools below are handled the same way.
        try
        {
          ((IENObject)command).AppendData(boxNode, depth);
        }
        catch (Exception ex)
        {
          Connection.WriteLogStream("Error: " + ex.Message);
        }
      }
      foreach (IAddinHost tool in FormTools)
      {
        try
        {
          ((IENObject)tool).AppendData(boxNode, depth);
        }
        catch (Exception ex)
        {
          Connection.WriteLogStream("Error: " + ex.Message);
        }
      }

      // the field
      if (this.mFieldKey != null)
      {
        // A field element appears whenever a key is set. Export output carries only the name,
        // other depths also carry the key, and the name is added only if the key resolves to a
        // field.
        XmlElement fieldNode = (XmlElement)boxNode.AppendChild(boxNode.OwnerDocument.CreateElement("field"));
        if (depth != "export")
        {
          fieldNode.SetAttribute("key", mFieldKey.ToString());
        }
        if(this.Field != null) fieldNode.SetAttribute("name", this.Field.Name);
      }

      // sub-boxes
      if (depth != "save")
      {
        // Sub-boxes are nested in the output at every depth except "save", where Save handles each
        // child itself.
        foreach (IBox subBox in Children)
          ((ENCBox)subBox).AppendData(boxNode, depth);
      }
      return boxNode;
    }

    public IENObject Resolve(string toType, XmlNode whoseNode)
    {
      // Dispatches a lookup by node type to the matching collection. "field" returns this box's
      // own field whatever the node, and unknown types throw ResolveException.
      switch (toType)
      {
        case "box":
          return Children.Resolve(toType, whoseNode);
        case "command":
          return Commands.Resolve(toType, whoseNode);
        case "formTool":
          return FormTools.Resolve(toType, whoseNode);
        case "field":
          return Field;
        default:
          throw new ResolveException(toType, this);
      }
    }

    public IAddinHosts Commands
    {
      get
      {
        // Built once, from the XML captured at load when present and otherwise empty. The node
        // list is then cleared so it is not parsed again.
        if (mCommands == null)
        {
          if (mCommandNodeList != null)
          {
            mCommands = new ENCCommands(Connection, this, mCommandNodeList);
            mCommandNodeList = null;
          }
          else
            mCommands = new ENCCommands(Connection, this, null);
        }
        return mCommands;
      }
    }

    public IAddinHosts FormTools
    {
      get
      {
        if (formTools == null)
        {
          if (formToolNodeList != null)
          {
            // Built the same way as Commands, passing "progID" to ENCFormTools.
            formTools = new ENCFormTools(Connection, "progID", this, formToolNodeList);
            formToolNodeList = null;
          }
          else
            formTools = new ENCFormTools(Connection, "progID", this, null);
        }
        return formTools;
      }
    }

    public ICollection Collection
    {
      get { return ((IAddinHostContainer)mForm.SectionConfiguration).Collection; }
    }

    #region IManagedObject Members

    /// <summary>
    /// Boxes offer no editor control, and delete, rename and properties are hidden with empty
    /// handlers, so the management UI can only list them.
    /// </summary>
    System.Windows.Forms.UserControl LanveTec.Controls.IManagedObject.CreateControl()
    {
      return null;
    }

    string LanveTec.Controls.IManagedObject.TitleDescription
    {
      get { return ((IENObject)this).Description(DescriptionUsages.Title); }
    }

    string LanveTec.Controls.IManagedObject.Description
    {
      get { return ((IENObject)this).Description(); }
    }

    bool LanveTec.Controls.IManagedObject.IsDeleteVisible
    {
      get { return false; }
    }

    bool LanveTec.Controls.IManagedObject.IsRenameVisible
    {
      get { return false; }
    }

    bool LanveTec.Controls.IManagedObject.IsPropertiesVisible
    {
      get { return false; }
    }

    void LanveTec.Controls.IManagedObject.Delete()
    {
    }

    void LanveTec.Controls.IManagedObject.Rename(string newName)
    {
    }

    void LanveTec.Controls.IManagedObject.Move(int delta)
    {
    }

    #endregion

    #region IManagedContainer Members

    /// <summary>
    /// Exposes commands and then form tools as the two managed lists; reading them here creates
    /// them if they are not loaded yet.
    /// </summary>
    IEnumerable<LanveTec.Controls.IManagedCollection> LanveTec.Controls.IManagedContainer.GetManagedLists()
    {
      List<LanveTec.Controls.IManagedCollection> lists = new List<LanveTec.Controls.IManagedCollection>();
      lists.Add((LanveTec.Controls.IManagedCollection)Commands);
      lists.Add((LanveTec.Controls.IManagedCollection)FormTools);
      return lists;
    }

    #endregion

    /// <summary>
    /// Disposes whichever lazily created collections exist and clears them, then sets isDisposed so
    /// that Field returns null.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (mChildren != null)
      {
        mChildren.Dispose();
        mChildren = null;
      }
      if (mCommands != null)
      {
        mCommands.Dispose();
        mCommands = null;
      }

      if (formTools != null)
      {
        formTools.Dispose();
        formTools = null;
      }      

      isDisposed = true;
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
