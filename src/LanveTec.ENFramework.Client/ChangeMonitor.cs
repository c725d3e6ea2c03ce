using System;
using System.Collections;

namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// Utility class to facilitate detecting changes in ContentObjects in 
  /// a Collection that occur during a processing unit.  This makes use of
  /// the using statement that traps exceptions and prevents any pending changes
  /// from occurring, as well as a Complete command that indicates that the
  /// processing unit has completed successfully and the pending changes
  /// should be committed to the Collection.  The class is sealed to forbit
  /// optimizations that avoid calling the Dispose method.
  /// </summary>
  /// <concurrency>multi-thread-safe</concurrency>
  public sealed class ChangeMonitor: IDisposable
  {
    private ICollection collection;
    /// <summary>
    /// Complete and Dispose both check this flag, so FinishChangeMonitor runs at most once per
    /// monitor. Disposing after Complete therefore commits and does not cancel.
    /// </summary>
    private bool didComplete;

    /// <summary>
    /// Construct a ChangeMonitor for a ContentObject.
    /// </summary>
    /// <param name="contentObject">the ContentObject</param>
    public ChangeMonitor(IENContentObject contentObject)
    {
      // The monitor covers the whole Collection that owns the object's SectionSet, not only this
      // one ContentObject.
      collection = contentObject.SectionSet.Collection;
      ((ENCConnection) collection.Connection).AddChangeMonitorList(collection);
    }

    /// <summary>
    /// Construct a ChangeMonitor for a Collection.
    /// </summary>
    /// <param name="collection">the Collection</param>
    public ChangeMonitor(ICollection collection)
    {
      this.collection = collection;
      ((ENCConnection) collection.Connection).AddChangeMonitorList(collection);
    }

    /// <summary>
    /// Call Complete to indicate that the processing unit has completed
    /// successfully.  This will commit any locally pending changes.
    /// </summary>
    public void Complete()
    {
      if (!didComplete)
      {
        // The flag is set before the call, so if FinishChangeMonitor throws, a later Dispose does
        // not call it again.
        didComplete = true;
        ((ENCConnection) collection.Connection).FinishChangeMonitor(false, collection);
      }
    }

    /// <summary>
    /// the Dispose method is normally not called directly.
    /// The using statement will call it automatically upon exit.
    /// Dispose will cancel all
    /// pending changes if the Complete method is not called.
    /// </summary>
    public void Dispose()
    {
      if (!didComplete)
      {
        // Passing true cancels the pending changes, where Complete passes false to commit them.
        didComplete = true;
        ((ENCConnection) collection.Connection).FinishChangeMonitor(true, collection);
      }
    }
  }

  /// <summary>
  /// Internal class for the ChangeMonitorList HashTable used to monitor accessing
  /// a ContentObject
  /// </summary>
  internal class ChangeMonitorList: System.Collections.Generic.List<IENContentObject>
  {
    internal int MonitorCount
    {
      get
      {
        return monitorCount;
      }
      set
      {
        monitorCount = value;
      }
    }
    /// <summary>
    /// Starts at 1, so a newly constructed list already counts one monitor.
    /// </summary>
    private int monitorCount = 1;

    public ChangeMonitorList(): base() {
    }
  }
}
