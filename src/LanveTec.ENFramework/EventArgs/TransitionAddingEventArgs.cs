using System.ComponentModel;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a prepared transition is committed.
	/// </summary>
	public class TransitionAddingEventArgs : CancelEventArgs
	{
		private ICollection collection;
		private ITransition transition;
		private XmlElement data;

		/// <summary>
		/// Initializes a new instance of the TransitionAddingEventArgs class.
		/// </summary>
		/// <param name="collection">The collection the transition is performed on.</param>
		/// <param name="transition">The transition being added.</param>
		/// <param name="data">The data of the transition.</param>
		public TransitionAddingEventArgs(ICollection collection, ITransition transition, XmlElement data)
		{
			this.collection = collection;
			this.transition = transition;
			this.data = data;
		}

		/// <summary>
		/// The collection the transition is performed on.
		/// </summary>
		public ICollection Collection
		{
			get { return collection; }
		}

		/// <summary>
		/// The transition being added.
		/// </summary>
		public ITransition Transition
		{
			get { return transition; }
		}

		/// <summary>
		/// The data of the transition.
		/// </summary>
		public XmlElement Data
		{
			get { return data; }
		}
	}
}
