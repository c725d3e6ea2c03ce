namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The names of the commands that the client sends to the business tier.
	/// </summary>
	public static class XmlCommands
	{
		/// <summary>Reads objects: the command's children are the paths to read.</summary>
		public const string GetData = "getData";

		/// <summary>Opens the session's data: returns the globals, the person parameters and the cached collections.</summary>
		public const string Initialize = "initialize";

		/// <summary>Adds a copy of a section to an in box; the result carries the new section's key in a sectionKey attribute.</summary>
		public const string AddSection = "addSection";

		/// <summary>Removes the section whose key is in the sectionKey attribute from an in box.</summary>
		public const string RemoveSection = "removeSection";
	}
}
