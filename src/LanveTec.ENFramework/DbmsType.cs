namespace LanveTec.ENFramework
{
	/// <summary>
	/// The kind of database management system that holds the central database,
	/// as the "DBMSEnum" parameter gives it.
	/// </summary>
	public enum DbmsType
	{
		SqlServer = 0,
		Oracle = 1
	}
}
