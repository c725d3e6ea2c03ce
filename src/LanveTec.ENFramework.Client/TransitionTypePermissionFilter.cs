using System;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Lets a user pick the user or group to be granted transition types: any saved collection
	/// of a collection type that is not a template. Which transition types it already holds is
	/// checked once the transition types are chosen.
	/// </summary>
	internal sealed class TransitionTypePermissionFilter : IENPickCollectionFilter
	{
		/// <summary>
		/// Determines whether a collection can be granted transition types.
		/// </summary>
		/// <param name="collection">The collection that the user selected.</param>
		/// <returns>true if the collection is a user or group.</returns>
		public bool CanPick(ICollection collection)
		{
			// Uses the same test as PermissionFilter.IsGrantee, so both filters accept the same
			// collections.
			return PermissionFilter.IsGrantee(collection);
		}
	}
}
