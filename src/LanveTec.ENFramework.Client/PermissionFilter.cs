using System;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Lets a user pick the user or group to be granted access to a collection: a saved collection
	/// of a collection type (not a template, a section type or a collection type) that does not
	/// already hold one of the given grants.
	/// </summary>
	internal sealed class PermissionFilter : IENPickCollectionFilter
	{
		private IPrivilegeInstances mGrants;
		private ENCConnection mConnection;

		/// <summary>
		/// Creates a filter that refuses the targets of the given grants.
		/// </summary>
		/// <param name="grants">The grants already given; their targets can not be picked.</param>
		/// <param name="connection">The connection whose users and groups can be picked.</param>
		internal PermissionFilter(IPrivilegeInstances grants, ENCConnection connection)
		{
			mGrants = grants;
			mConnection = connection;
		}

		/// <summary>
		/// Determines whether a collection can be granted access.
		/// </summary>
		/// <param name="collection">The collection that the user selected.</param>
		/// <returns>true if the collection is a user or group that has none of the grants yet.</returns>
		public bool CanPick(ICollection collection)
		{
			// IsGrantee rejects null first, so the later checks can use the collection without a
			// null check.
			if (!IsGrantee(collection))
			{
				return false;
			}
			// A null connection turns this check off, so a collection from any connection passes.
			if (mConnection != null && collection.Connection != mConnection)
			{
				return false;
			}
			// With null grants or no items, nothing is excluded by existing grants.
			if (mGrants != null)
			{
				foreach (IPrivilegeInstance grant in mGrants.Items)
				{
					// A grant with no target never blocks a pick.
					if (grant.Target != null && grant.Target.Key == collection.Key)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Determines whether a collection is a user or group to which privileges can be granted.
		/// </summary>
		/// <param name="collection">The collection in question.</param>
		/// <returns>true if the collection is a saved collection of a collection type that is not a template.</returns>
		internal static bool IsGrantee(ICollection collection)
		{
			// A null collection or one with no key returns false instead of throwing.
			return collection != null && collection.Key != null && !collection.IsTemplate && collection.CollectionType != null;
		}
	}
}
