/*
 * Keeps the actions of one collection, loaded from supplied XML nodes or fetched from the server.
 * Each XML element becomes a transition when it has a transitionType child, and a plain action
 * otherwise. Adding a transition takes two server round trips. A beginTransition create command
 * returns a provisional transition; the transition type's adding handlers may then veto it, which
 * sends a rollbackTransition. Otherwise a commitTransition command returns the final transition,
 * which is cached at the end. State caches the target state of the last transition, and Add clears
 * that cache.
 */
using System;
using System.Xml;
using LanveTec.Controls;
using System.Collections;
using System.ComponentModel;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A collection of commands and transitions in ENC space
	/// </summary>
	public class ENCActions : ENCObjectCollection<IAction>, IActions
	{
		/// <summary>
		/// Owning collection: the target of every transition command and passed to each item that
		/// is created.
		/// </summary>
		private ENCCollection mCollection;
		/// <summary>
		/// Cached result of State; null means it has not been computed yet.
		/// </summary>
		private ENCState mState;
		internal ENCActions(ENCConnection connection, ENCCollection collection, XmlNodeList contents) :
			base(connection, "transition", collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			this.mCollection = collection;
			// Loading has to follow the assignment above, because CreateENObject passes
			// mCollection to every item it builds.
			this.LoadXmlNodeList(contents);
		}
		internal ENCActions(ENCConnection connection, ENCCollection collection) :
			base(connection, "transition", collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			this.mCollection = collection;
			// LoadItems fetches all items from the server and builds each one through
			// CreateENObject, so mCollection must already be set.
			this.LoadItems();
		}
		protected override IAction CreateENObject(XmlElement contents)
		{
            // Only the presence of a transitionType child decides the item type; its content is
            // not checked here.
            if (contents.SelectSingleNode("transitionType") != null)
            {
                return new ENCTransition(this.Connection, mCollection, contents);
            }
            else
            {
                return new ENCAction(this.Connection, mCollection, contents);
            }
 		}
		/// <summary>
		/// Caches with position -1, so the base class uses the item's own Index when it is ordered,
		/// or the current count when that is known.
		/// </summary>
		internal void AppendVersion(XmlElement n)
		{
			IAction action = this.CreateENObject(n);
			this.Add(action, -1);
		}
		#region IActions Members

		/// <summary>
		/// Gets the collection to which these actions belong
		/// </summary>
		public ICollection Collection
		{
			get {return mCollection;}
		}

		/// <summary>
		/// Section types have no state. Otherwise the scan runs from the last item backwards. For
		/// items [action, transition to A, action], i=2 sets the first collection-type state as a
		/// default, then i=1 overwrites it with A and stops. With no transitions the default stays.
		/// With no items the result is null and is recomputed on each call.
		/// </summary>
		internal IState State
		{
			get
			{
				if (this.mCollection is ISectionType)
				{
					return null;
				}
				else
				{
					if (this.mState == null)
					{
						for (int i = this.Count-1; i >= 0; i--)
						{
							if (this[i] is ITransition)
							{
								this.mState = (ENCState)((ITransition)this[i]).TransitionType.TargetState;
								break;
							}
							else
							{
								if (this.mState == null && this.mCollection.CollectionType.States.Count > 0)
								{
									this.mState = (ENCState)this.mCollection.CollectionType.States[0];
								}
							}
						}
					}
					return this.mState;
				}
				
			}
		}
		/// <summary>
		/// Builds the create command for a beginTransition at the end of mCollection, with
		/// transitionType key, owner key and annotation. Add finds the data element through the
		/// path command/create/data.
		/// </summary>
		private XmlDocument GetPrepAddCommand(ITransitionType transitionType, Key ownerKey, string comment)
		{
			XmlDocument command = new XmlDocument();
			XmlElement beginTransition = XmlCommand.CreateCreateCommand(command, "beginTransition", "end", this.mCollection);
			XmlElement data = (XmlElement)beginTransition.AppendChild(command.CreateElement("data"));
			XmlElement typeNode = (XmlElement)data.AppendChild(command.CreateElement("transitionType"));
			typeNode.SetAttribute("key", transitionType.Key.ToString());
			XmlElement owner = (XmlElement)data.AppendChild(command.CreateElement("owner"));
			owner.SetAttribute("key", ownerKey.ToString());
			data.AppendChild(command.CreateElement("annotation")).InnerText = comment;
			return command;
		}

		/// <summary>
		/// Names the collection and carries the transition's data, so the server can commit the
		/// provisional transition.
		/// </summary>
		private static  XmlDocument GetCommitCommand(ICollection collection, ITransition transition)
		{
			XmlDocument command = new XmlDocument();
			XmlElement commitTransition = XmlCommand.AppendCommand(command, "commitTransition");
			XmlCommand.AppendObjectNode(collection, commitTransition);
			transition.AppendData(commitTransition, "initialize");
			return command;
		}
		/// <summary>
		/// Same layout as the commit command; undoes a provisional transition after a handler fails
		/// or cancels.
		/// </summary>
		private static XmlDocument GetRollbackCommand(ICollection collection, ITransition transition)
		{
			XmlDocument command = new XmlDocument();
			XmlElement rollbackTransition = XmlCommand.AppendCommand(command, "rollbackTransition");
			XmlCommand.AppendObjectNode(collection, rollbackTransition);
			transition.AppendData(rollbackTransition, "initialize");
			return command;
		}

		#region IITransitionHolder Members
		/// <summary>
		/// Adds a transition to the collection with the optional newData.
		/// </summary>
		/// <param name="transitionType">The ITransitionType to use to make the transition.
		/// </param>
		/// <param name="ownerKey">The Key for the E-Notebook Enterprise user the transition 
		/// is being made for.</param>
		/// <param name="comment">Any comment that is to be associated with the transition.
		/// </param>
		/// <param name="newData">XmlElement that contains any data being added to the transition</param>
		/// <returns>An ITransition for the added transition.</returns>
		public ITransition Add(ITransitionType transitionType, Key ownerKey, string comment, 
			XmlElement newData)
		{
			// transitions may not be added to configuration collections, templates
			// or collections with auditing turned off
			if (this.mCollection is IConfigurationCollection)
			{
				throw new System.InvalidOperationException(
					"transitions can not be performed on collection types or section types");
			}
			if (this.mCollection.IsTemplate)
			{
				throw new System.InvalidOperationException(
					"transitions can not be performed on templates");
			}
			if (transitionType == null)
			{
				throw new ArgumentNullException("transitionType");
			}
			if (ownerKey == null)
			{
				throw new ArgumentNullException("ownerKey");
			}
			if (!mCollection.IsAuditable)
			{
				throw new System.InvalidOperationException(
					"transitions can not be performed on unauditable collections");
			}
			this.mCollection.Grab();
			if (newData == null)
			{
				// An empty element stands in for missing data, so the preparing handlers and the
				// copy loop below always get an element.
				newData = (new XmlDocument()).CreateElement("transition");
			}

			// Preparing handlers may edit newData or cancel. A cancel throws before anything is
			// sent to the server.
			TransitionPreparingEventArgs preparingEventArgs = new TransitionPreparingEventArgs(
				this.mCollection, transitionType, newData);
			((ENCTransitionType)transitionType).OnPreparingTransition(preparingEventArgs);
			if (((CancelEventArgs)preparingEventArgs).Cancel)
				throw new OperationCanceledException();

			XmlDocument command = GetPrepAddCommand(transitionType, ownerKey, comment);
			XmlElement data = (XmlElement) command.SelectSingleNode(
				"command/create/data");
			// Copies each child element of newData into the command's data as markup. Text or
			// attributes of newData itself are not copied.
			foreach (XmlElement n in newData.SelectNodes("*"))
			{
				data.InnerXml += n.OuterXml;
			}
			// First round trip: the reply holds the provisional transition under
			// create/transition.
			XmlElement xmlResult = ((ENCConnection)this.Connection).DoCommands(command);
			data = (XmlElement)xmlResult.SelectSingleNode("create/transition");
			ENCTransition newTransition = new ENCTransition(this.Connection, this.mCollection, 
				data);
			
			// The commit command is built before the adding handlers run. The handlers get its
			// transition element as data, so they can change what is committed.
			command = GetCommitCommand(this.mCollection, newTransition);
			data = (XmlElement) command.SelectSingleNode(
				"/command/commitTransition/transition");
			// Any exception from the adding handlers, cancellation included, rolls back the
			// provisional transition on the server and is then rethrown.
			try
			{
				TransitionAddingEventArgs e = new TransitionAddingEventArgs(
					this.mCollection, newTransition, data);
				((ENCTransitionType)transitionType).OnAddingTransition(e);
				if (((CancelEventArgs)e).Cancel)
					throw new OperationCanceledException();
			}
			catch (Exception)
			{
				((ENCConnection)Connection).DoCommands(
					GetRollbackCommand(mCollection, newTransition));
				throw;
			}
			
			// Second round trip: the committed transition from this reply replaces the provisional
			// object.
			xmlResult = ((ENCConnection)this.Connection).DoCommands(command);
			data=(XmlElement)xmlResult.SelectSingleNode("commitTransition/transition");
			newTransition = new ENCTransition(this.Connection, this.mCollection, data);
			this.Add(newTransition, this.Count);
			// Cleared so State is recomputed with the newly added transition.
			this.mState=null;

			this.mCollection.OnTransitionAdded();
			TransitionAddedEventArgs addedEventArgs = new TransitionAddedEventArgs(
				this.mCollection, newTransition, data);
			((ENCTransitionType)transitionType).OnAddedTransition(addedEventArgs);
			((ENCConnection)Connection).OnActionAdded(this.mCollection);
			return newTransition;
		}
		#endregion
		#endregion
	}
}
