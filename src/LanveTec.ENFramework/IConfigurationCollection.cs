using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// A collection that holds the notebook's configuration (a collection type or a section type)
	/// rather than the user's data.
	/// </summary>
	public interface IConfigurationCollection : ICollection
	{
	}
}
