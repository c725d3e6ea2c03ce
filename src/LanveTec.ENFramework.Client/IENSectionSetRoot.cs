/*
 * Root of a section set that reports its read-only state and a key suffix.
 */
namespace LanveTec.ENFramework.Client
{
	public interface IENSectionSetRoot
	{
		bool ReadOnly { get; }
		string KeySuffix { get; }
	}
}
