namespace LanveTec.ENFramework
{
	/// <summary>
	/// The keys of the privileges that every database holds.
	/// </summary>
	public enum CoreObjectsPrivilege
	{
		Read = 2
	}
}
