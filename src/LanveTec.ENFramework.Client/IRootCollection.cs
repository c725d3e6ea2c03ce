/*
 * Named collection of root objects that can create and remove its members.
 */
namespace LanveTec.ENFramework.Client
{
	interface IRootCollection : INamedCollection<IENRootObject>
	{
		IENRootObject Add();
		void Remove(IENRootObject oldObject);
	}
}
