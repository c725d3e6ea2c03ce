namespace LanveTec.ENFramework
{
	/// <summary>
	/// Combinations of DescriptionUsages for descriptions written for a purpose.
	/// </summary>
	public enum TextFormats : long
	{
		/// <summary>A full description of an object for a developer's log.</summary>
		DEVELOPER_CONTEXT = (long)(DescriptionUsages.Context | DescriptionUsages.Qualified)
	}
}
