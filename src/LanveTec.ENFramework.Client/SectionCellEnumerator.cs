using System;
using System.Collections.Generic;

namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// Custom Enumerator that enumerates a Section&apos;s SectionCells as they are
  /// ordered in the SectionConfiguration&apos;s Fields collection.
  /// </summary>
  internal class SectionCellEnumerator: IEnumerator<ISectionCell>
  {
    private ISection mSource;
    /// <summary>
    /// -1 means before the first cell, so Current throws until MoveNext has been called.
    /// </summary>
    private int mPosition = -1;

    public SectionCellEnumerator(ISection source)
    {
      mSource = source;
    }

    /// <summary>
    /// this is part of the enumerator interface
    /// </summary>
    public void Reset()
    {
      mPosition = -1;
    }

    /// <summary>
    /// this is part of the enumerator interface
    /// </summary>
    public ISectionCell Current
    {
      get
      {
        // Checked against the live Fields count on each read, so a configuration change during
        // enumeration is caught here.
        if (mPosition < 0 || mPosition >= mSource.SectionConfiguration.Fields.Count)
          throw new InvalidOperationException("the current position is out of range");
        // Goes through the SectionCells indexer, which creates the cell if it is missing.
        return mSource.SectionCells[mSource.SectionConfiguration.Fields[mPosition]];
      }
    }

    Object System.Collections.IEnumerator.Current
    {
      get
      {
        return this.Current;
      }
    }

    public bool MoveNext()
    {
      // With 3 cells, positions 0 to 2 return true. The position then stops at 3, so every later
      // call keeps returning false.
      if (mPosition < mSource.SectionCells.Count)
        mPosition++;
      return mPosition < mSource.SectionCells.Count;
    }

    void IDisposable.Dispose()
    {
      // nothing to do
    }
  }
}
