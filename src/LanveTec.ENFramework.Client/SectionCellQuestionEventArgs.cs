using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// Event Args for the QuestionNeeded event of a SectionCell
  /// </summary>
  public class SectionCellQuestionEventArgs: QuestionEventArgs
  {
    private ISectionCell sectionCell;

    /// <summary>
    /// Constructor
    /// </summary>
    public SectionCellQuestionEventArgs(ISectionCell sectionCell)
      : base(true)
    {
      // The base is given true. CanEditCell returns Response after the field's handlers have seen
      // these arguments.
      this.sectionCell = sectionCell;
    }

    /// <summary>
    /// The SectionCell the valued is being changed
    /// </summary>
    public ISectionCell SectionCell
    {
      get
      {
        return sectionCell;
      }
    }

  }
}
