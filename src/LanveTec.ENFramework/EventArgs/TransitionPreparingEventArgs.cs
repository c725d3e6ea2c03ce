using System.ComponentModel;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a transition is prepared.
	/// </summary>
	public class TransitionPreparingEventArgs : CancelEventArgs
	{
		private ICollection collection;
		private ITransitionType transitionType;
		private XmlElement newData;

		/// <summary>
		/// Initializes a new instance of the TransitionPreparingEventArgs class.
		/// </summary>
		/// <param name="collection">The collection the transition is performed on.</param>
		/// <param name="transitionType">The type of the transition.</param>
		/// <param name="newData">The data of the transition.</param>
		public TransitionPreparingEventArgs(ICollection collection, ITransitionType transitionType, XmlElement newData)
		{
			this.collection = collection;
			this.transitionType = transitionType;
			this.newData = newData;
		}

		/// <summary>
		/// The collection the transition is performed on.
		/// </summary>
		public ICollection Collection
		{
			get { return collection; }
		}

		/// <summary>
		/// The type of the transition.
		/// </summary>
		public ITransitionType TransitionType
		{
			get { return transitionType; }
		}

		/// <summary>
		/// The data of the transition.
		/// </summary>
		public XmlElement NewData
		{
			get { return newData; }
		}
	}
}
