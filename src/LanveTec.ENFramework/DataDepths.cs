namespace LanveTec.ENFramework
{
	/// <summary>
	/// The depths of the getData and setData commands: how much of an object's data goes with it.
	/// </summary>
	public static class DataDepths
	{
		public const string Initialize = "initialize";
		public const string Startup = "startup";
		public const string Save = "save";
	}
}
