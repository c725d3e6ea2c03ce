using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// ENCSectionCells is an extended collection class that provides additional
  /// features and is publically exposed by SectionCells as ISectionCells.
  /// </summary>
  /// <concurrency>single-thread-safe</concurrency>
  internal sealed class ENCSectionCells : ISectionCells
  {
    private ENCConnection mConnection;
    private ISection mSection;
    /// <summary>
    /// Cells keyed by field. The constructor makes one per configured field, and the indexer may
    /// add more later.
    /// </summary>
    private Dictionary<IField, ISectionCell> mDictionary;

    internal ENCSectionCells(IConnection connection, ISection section)
    {
      mConnection = (ENCConnection) connection;
      mSection = section;
      mDictionary = new Dictionary<IField, ISectionCell>();
      // Each configured field must be an ENCField or the cast throws. A field listed twice makes
      // Dictionary.Add throw.
      foreach (ENCField field in section.SectionConfiguration.Fields)
      {
        mDictionary.Add(field, new ENCSectionCell(mConnection, (ENCSection) section, field));
      }
    }

    /// <summary>
    /// The chained constructor runs first, so every configured field already has a cell before the
    /// XML data is applied to it.
    /// </summary>
    internal ENCSectionCells(IConnection connection, ISection section, XmlNodeList newData): this(connection, section)
    {
      // create cells if sectionConfiguration expanded then update only existing cells with values
      FillSectionCells(newData);
    }

    internal bool ContainsKey(IField f)
    {
      return mDictionary.ContainsKey(f);
    }

    private void FillSectionCells(XmlNodeList newData)
    {
      // Each element needs a child "field" element naming the field by a name or a key attribute.
      // If both are present, the name wins.
      foreach (XmlElement cell in newData)
      {
        XmlElement field = (XmlElement) cell.SelectSingleNode("field");
        if (field == null)
          throw new ArgumentException("the field is not specified for section cell data in " + mSection.Description());
        IField fieldObject;
        if (field.HasAttribute("name"))
        {
          fieldObject = mSection.SectionConfiguration.Fields[field.GetAttribute("name")];
        }
        else
        if (field.HasAttribute("key"))
        {
          fieldObject = mSection.SectionConfiguration.Fields[new Key(field.GetAttribute("key"))];
        }
        else
        {
          throw new ArgumentException("neither a name or key is specified for a field for section cell data in " + mSection.Description());
        }
        // Throws KeyNotFoundException if the resolved field has no cell in the dictionary.
        ENCSectionCell sectionCell = (ENCSectionCell) mDictionary[fieldObject];
        sectionCell.SetData("initialize", cell);
      }
    }

    /// <summary>
    /// this indexer returns a SectionCell corresponding to the given Field.
    /// If a SectionCell does not already exist, one is constructed using 
    /// the given Field as the Tag.
    /// 
    /// This indexer is inverted&mdash;when a SectionCell does not exist for a
    /// given Field, we create one because we cannot add a SectionCell to
    /// the Section for a Field not in the SectionConfiguration&apos;s Fields
    /// collection.  For the other way around, we add a SectionCell because
    /// we are constrained to have the same Count as the Fields collection,
    /// rather than the other way around where the Add would still not
    /// have any means to add a Field to the collection if it is missing.
    /// </summary>
    public ISectionCell this[IField field]
    {
      get
      {
        // Reading the indexer can add an entry, so a lookup is not free of side effects.
        if (!mDictionary.ContainsKey(field))
        {
          ENCSectionCell sectionCell = new ENCSectionCell(mConnection, (ENCSection) mSection, (ENCField) field);
          mDictionary.Add(field, sectionCell);
        }
        return mDictionary[field];
      }
    }

    /// <summary>
    /// Count is always equal to the Count of Fields for a SectionConfiguration,
    /// so it naturally changes when the SectionConfiguration gets configured.
    /// This maintains the behavior of similar collections such as SectionForms
    /// for a SectionConfiguration.
    /// </summary>
    public int Count
    {
      get
      {
        // Taken from Fields, not from the dictionary, so extra cells that the indexer created are
        // not counted.
        return mSection.SectionConfiguration.Fields.Count;
      }
    }

    /// <summary>
    /// The enumerator returns each SectionCell for a Section in the order
    /// of the SectionConfiguration&apos;s Fields.
    /// </summary>
    /// <returns>an enumerator</returns>
    public IEnumerator<ISectionCell> GetEnumerator()
    {
      return new SectionCellEnumerator(mSection);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return new SectionCellEnumerator(mSection);
    }

    /// <summary>
    /// Disposes every cell and then drops the dictionary. A second call finds it null and does
    /// nothing, but the indexer would then fail.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (mDictionary != null)
      {
        foreach (ENCSectionCell sectionCell in mDictionary.Values)
        {
          sectionCell.Dispose();
        }
        mDictionary.Clear();
        mDictionary = null;
      }
    }

    /// <summary>
    /// Implementation of the Dispose pattern
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
