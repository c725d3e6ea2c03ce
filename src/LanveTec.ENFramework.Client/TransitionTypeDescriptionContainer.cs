using System;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Holds a transition type in a list of choices, shown by a description that names
	/// the transition type together with its state and collection type.
	/// </summary>
	internal sealed class TransitionTypeDescriptionContainer
	{
		private ITransitionType mTransitionType;

		internal TransitionTypeDescriptionContainer(ITransitionType transitionType)
		{
			// Rejected here so that ToString can dereference the transition type without checks.
			if (transitionType == null)
			{
				throw new ArgumentNullException("transitionType");
			}
			mTransitionType = transitionType;
		}

		/// <summary>
		/// Gets the transition type held by this container.
		/// </summary>
		internal ITransitionType TransitionType
		{
			get { return mTransitionType; }
		}

		/// <summary>
		/// Describes the transition type, as in "to Closed Open Experiment" or "Close Open Experiment".
		/// </summary>
		/// <returns>The description shown in the list of choices.</returns>
		public override string ToString()
		{
			IState sourceState = mTransitionType.SourceState;
			// The test is case-sensitive, so a name beginning "To " takes the else branch and is
			// placed first.
			if (mTransitionType.Name.StartsWith("to "))
				return sourceState.Name + " " + sourceState.CollectionType.Name + " " + mTransitionType.Name;
			else
				return mTransitionType.Name + " " + sourceState.Name + " " + sourceState.CollectionType.Name;
		}
	}
}
