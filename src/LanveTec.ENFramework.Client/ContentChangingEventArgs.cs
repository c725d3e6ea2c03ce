using System;

namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// Event data for a content object that is about to change.
  /// </summary>
  public class ContentChangingEventArgs : EventArgs
  {
    private IENContentObject contentObject;

    /// <summary>
    /// Only this assembly raises the event, and the object it carries cannot be replaced
    /// afterwards.
    /// </summary>
    internal ContentChangingEventArgs(IENContentObject contentObject)
    {
      this.contentObject = contentObject;
    }

    public IENContentObject ContentObject
    {
      get
      {
        return contentObject;
      }
    }
  }
}
