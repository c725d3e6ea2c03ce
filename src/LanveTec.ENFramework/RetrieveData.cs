namespace LanveTec.ENFramework
{
	/// <summary>
	/// The retrieval of an object's data at a depth.
	/// </summary>
	public static class RetrieveData
	{
		/// <summary>
		/// The depths by name: the text of each value is the depth attribute's value.
		/// </summary>
		public enum EDepth
		{
			startup,
			export
		}
	}
}
