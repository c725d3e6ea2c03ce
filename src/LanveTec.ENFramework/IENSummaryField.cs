namespace LanveTec.ENFramework
{
	/// <summary>
	/// A field add-in whose value can summarize its section, as a section type's summary field.
	/// </summary>
	public interface IENSummaryField : IENField
	{
	}
}
