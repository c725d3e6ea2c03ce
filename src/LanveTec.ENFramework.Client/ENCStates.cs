using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Server;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A collection of states in a <see cref="ICollectionType"/> or a <see cref="ICollectionState"/>.
	/// </summary>
	/// <category>Collection</category>
	internal class ENCStates : ENCObjectCollection<IState>, IStates, LanveTec.Controls.IManagedCollection
	{
		private ENCCollectionType mCollectionType;
		
		internal ENCStates(ENCConnection connection, ENCCollectionType collectionType, XmlNodeList contents) : base(connection, "state", collectionType)
		{
			mCollectionType = collectionType;
			this.LoadXmlNodeList(contents);
		}

		internal ENCStates(ENCConnection connection, ENCCollectionType collectionType) : base(connection, "state", collectionType)
		{
			mCollectionType = collectionType;
		}

		#region IStates members

		/// <summary>
		/// Gets a <see cref="ITransitionType"/> from any <see cref="IState"/> in the set.
		/// </summary>
		public ITransitionType GetTransitionType(Key key)
		{
			// Only transition types already cached are looked at, so this search never loads a
			// state's transition types. A state that throws is skipped. Returns null when no state
			// holds the key.
			foreach (IState state in this)
			{
				try
				{
					if (state.TransitionTypes.IsCached(key))
						return state.TransitionTypes[key];
				}
				catch (Exception) {}
			}
			return null;
		}

		/// <summary>
		/// Gets a <see cref="ITransitionType"/> from any <see cref="IState"/> in the set.
		/// </summary>
		public ITransitionType GetTransitionType(string name)
		{
			// The first state holding the name wins. Returns null when no state does.
			foreach (IState state in this)
			{
				if (state.TransitionTypes[name] != null)
				{
					return state.TransitionTypes[name];
				}
			}
			return null;
		}

		#endregion

		#region ENCObjectCollection members

		protected override IState CreateENObject(XmlElement contents)
		{
			return new ENCState(mCollectionType, contents);
		}

		#endregion

		internal void Remove(ENCState state)
		{
			// The delete is sent first, so if it throws, the state stays in the collection.
			// Marking the removed state saved keeps it from being saved again.
			XmlCommand.DeleteObject(state, mCollectionType, this.Connection);
			base.Remove(state.Key);
			state.Saved = true;
		}

		/// <summary>
		/// Changes the location of <paramref name="state"/>.
		/// </summary>
		/// <param name="state">The state to relocate.</param>
		/// <param name="delta">The number by which to move <paramref name="state"/>. a negative number moves it toward the beginning. a positive number moves it toward the end.</param>
		/// <exception cref="System.InvalidOperationException"><paramref name="state"/> is not a member of this collection.</exception>
		public void Move(ENCState state, int delta)
		{
			// Only the direction reaches the business tier. The local collection is then moved by
			// delta itself.
			string direction;
			if (delta > 0)
				direction = "toward end";
			else
				direction = "toward beginning";
			XmlCommand.MoveObject(state, direction, this.mCollectionType, this.mCollectionType,  this.Connection);
			base.Move(state, delta);
		}

		#region IManagedCollection members

		private XmlDocument GetAddCommand(string name, AnnotationLevel newAnnotationLevel, AnnotationLevel existingAnnotationLevel, int position)
		{
			XmlDocument doc = new XmlDocument();
			// The version command goes before the create command. The new state goes to the end
			// unless a position above zero is given.
			mCollectionType.AppendCreateVersionCommand(doc, "Add state \"" + name + "\"", false);
			XmlElement elem = XmlCommand.CreateCreateCommand(doc, "state", "end", mCollectionType);
			XmlElement data = (XmlElement)elem.AppendChild(doc.CreateElement("data"));
			data.SetAttribute("name", name);
			data.SetAttribute("newAnnotationLevel", ((int)newAnnotationLevel).ToString());
			data.SetAttribute("existingAnnotationLevel", ((int)existingAnnotationLevel).ToString());
			if (position > 0)
				data.SetAttribute("position", position.ToString());
			return doc;
		}

		LanveTec.Controls.IManagedObject LanveTec.Controls.IManagedCollection.Add()
		{
			XmlElement data = ((ENCConnection)this.Connection).DoCommands(this.GetAddCommand("Untitled State",
AnnotationLevel.Medium, AnnotationLevel.Medium,
 0));
			XmlNodeList list = data.SelectNodes("*");
			mCollectionType.AppendConfigurationVersion(list);
			// The reply holds one element per command, in order. Index 0 belongs to the version
			// command, so index 1 is the create command's reply.
			XmlElement stateElement = (XmlElement)list[1].SelectSingleNode("state");
			ENCState state = new ENCState(this.mCollectionType, stateElement);
			// Inserted at the index the business tier gave it.
			this.Add(state, state.Index);
			return state;
		}

		string LanveTec.Controls.IManagedCollection.Name
		{
			get { return "States"; }
		}

		string LanveTec.Controls.IManagedCollection.SingularName
		{
			get { return "State"; }
		}

		bool LanveTec.Controls.IManagedCollection.IsNewVisible
		{
			get { return true; }
		}

		bool LanveTec.Controls.IManagedCollection.IsSorted
		{
			// Not sorted: the order is the one kept by the business tier and changed with Move.
			get { return false; }
		}

		#endregion
	}
}
