using System;
using System.Xml;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The transition types that lead out of a <see cref="ENCState"/>.
	/// </summary>
	/// <category>Collection</category>
	internal class ENCTransitionTypes : ENCObjectCollection<ITransitionType>, ITransitionTypes, LanveTec.Controls.IManagedCollection
	{
		private ENCState mState;

		internal ENCTransitionTypes(ENCState state, XmlNodeList contents) : base(state.Connection, "transitionType", state)
		{
			// The state must be set before loading, because CreateENObject builds each item with
			// mState.
			mState = state;
			this.LoadXmlNodeList(contents);
		}

		/// <summary>
		/// Starts empty; nothing is loaded from XML.
		/// </summary>
		internal ENCTransitionTypes(ENCState state) : base(state.Connection, "transitionType", state)
		{
			mState = state;
		}

		private ENCCollectionType CollectionType
		{
			get { return (ENCCollectionType)mState.CollectionType; }
		}

		#region ENCObjectCollection members

		protected override ITransitionType CreateENObject(XmlElement contents)
		{
			return new ENCTransitionType(mState, contents);
		}

		#endregion

		/// <summary>
		/// Gets a transition type of this state that has already been loaded, without asking the business tier.
		/// </summary>
		/// <param name="key">The key of the transition type.</param>
		/// <returns>The transition type, or null if no transition type with that key has been loaded.</returns>
		internal ITransitionType LoadedItemByKey(Key key)
		{
			// IsCached is checked first so the indexer is only reached for keys that are already
			// loaded; a null key also yields null.
			if (key == null || !this.IsCached(key))
				return null;
			return this[key];
		}

		/// <summary>
		/// Deletes <paramref name="transitionType"/> on the business tier and removes it from this collection.
		/// </summary>
		/// <param name="transitionType">The transition type to delete.</param>
		internal void Remove(ENCTransitionType transitionType)
		{
			// The business tier deletes first; if that throws, the item stays in this collection.
			XmlCommand.DeleteObject(transitionType, this.CollectionType, this.Connection);
			base.Remove(transitionType.Key);
			transitionType.Saved = true;
		}

		/// <summary>
		/// Changes the location of <paramref name="transitionType"/>.
		/// </summary>
		/// <param name="transitionType">The transition type to relocate.</param>
		/// <param name="delta">The number by which to move <paramref name="transitionType"/>. a negative number moves it toward the beginning. a positive number moves it toward the end.</param>
		internal void Move(ENCTransitionType transitionType, int delta)
		{
			string direction;
			// Only the direction is sent, never the size: a delta of 3 sends "toward end" while
			// base.Move shifts the local item by 3. A delta of 0 counts as "toward beginning".
			if (delta > 0)
				direction = "toward end";
			else
				direction = "toward beginning";
			// The business tier moves the item first, so a failing move leaves the local order
			// unchanged.
			XmlCommand.MoveObject(transitionType, direction, mState, this.CollectionType, this.Connection);
			base.Move(transitionType, delta);
		}

		#region IManagedCollection members

		private XmlDocument GetAddCommand(string name, int position)
		{
			XmlDocument doc = new XmlDocument();
			// The version command comes before the create command; Add() relies on this order when
			// it reads the response.
			this.CollectionType.AppendCreateVersionCommand(doc, "Add transition type \"" + name + "\" to " + mState.Description(), false);
			XmlElement elem = XmlCommand.CreateCreateCommand(doc, "transitionType", "end", mState);
			XmlElement data = (XmlElement)elem.AppendChild(doc.CreateElement("data"));
			data.SetAttribute("name", name);
			data.SetAttribute("isOwnerEnabled", XmlConvert.ToString(false));
			// a new transition type leads back to its own state until its target state is chosen
			XmlElement targetState = (XmlElement)data.AppendChild(doc.CreateElement("targetState"));
			targetState.SetAttribute("key", mState.Key.ToString());
			// A position of 0 or less leaves out the position attribute.
			if (position > 0)
				data.SetAttribute("position", position.ToString());
			return doc;
		}

		LanveTec.Controls.IManagedObject LanveTec.Controls.IManagedCollection.Add()
		{
			// Every new item starts with the same placeholder name and a position of 0.
			XmlElement data = ((ENCConnection)this.Connection).DoCommands(this.GetAddCommand("Untitled Transition Type", 0));
			XmlNodeList list = data.SelectNodes("*");
			this.CollectionType.AppendConfigurationVersion(list);
			// Index 1 is the create result, which follows the version command's result at index 0.
			XmlElement transitionTypeElement = (XmlElement)list[1].SelectSingleNode("transitionType");
			ENCTransitionType transitionType = new ENCTransitionType(mState, transitionTypeElement);
			// The index comes from the business tier's reply, so the local order matches the
			// stored one.
			this.Add(transitionType, transitionType.Index);
			return transitionType;
		}

		string LanveTec.Controls.IManagedCollection.Name
		{
			get { return "Transition Types"; }
		}

		string LanveTec.Controls.IManagedCollection.SingularName
		{
			get { return "Transition Type"; }
		}

		bool LanveTec.Controls.IManagedCollection.IsNewVisible
		{
			get { return true; }
		}

		bool LanveTec.Controls.IManagedCollection.IsSorted
		{
			get { return false; }
		}

		#endregion
	}
}
