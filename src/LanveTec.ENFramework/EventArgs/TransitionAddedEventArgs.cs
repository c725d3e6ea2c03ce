using System;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised after a transition has been added.
	/// </summary>
	public class TransitionAddedEventArgs : EventArgs
	{
		private ICollection collection;
		private ITransition transition;
		private XmlElement data;

		/// <summary>
		/// Initializes a new instance of the TransitionAddedEventArgs class.
		/// </summary>
		/// <param name="collection">The collection the transition was performed on.</param>
		/// <param name="transition">The transition that was added.</param>
		/// <param name="data">The data of the transition.</param>
		public TransitionAddedEventArgs(ICollection collection, ITransition transition, XmlElement data)
		{
			this.collection = collection;
			this.transition = transition;
			this.data = data;
		}

		/// <summary>
		/// The collection the transition was performed on.
		/// </summary>
		public ICollection Collection
		{
			get { return collection; }
		}

		/// <summary>
		/// The transition that was added.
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
