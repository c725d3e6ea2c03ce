namespace LanveTec.ENFramework
{
	/// <summary>
	/// What the logged-in person may do with a collection; a higher level includes the lower ones.
	/// </summary>
	public enum PrivilegeLevel
	{
		None = 0,
		READ_ONLY = 1,
		READ_WRITE = 2,
		Write = READ_WRITE,
		Writer = READ_WRITE,
		Granting = READ_WRITE,
		CHANGE_PRIVILEGES = 3,
		ADMINISTER = 4,
		Administrator = ADMINISTER,
		FullAccess = ADMINISTER,
		Initial = ADMINISTER
	}
}
