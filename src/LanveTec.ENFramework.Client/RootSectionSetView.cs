/*
 * Connects a root section-set view to a connection's events, so the collection it shows is saved,
 * cleared or revalidated as the connection refreshes, disconnects, goes online, deletes,
 * validates, or records actions and offline saves. Setting Connection subscribes a fixed set of
 * handlers, which are kept in fields so that exactly those delegates can be removed later; setting
 * it to null unsubscribes them. Most handlers act only when the event's collection belongs to the
 * current SectionSet, and call Save to push that collection through the connection. ShowContents
 * relinquishes the previously shown collection when a different section set is displayed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Windows.Forms;


namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Summary description for RootSectionSetView.
	/// </summary>
	public class RootSectionSetView : SectionSetView
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Each delegate is stored so the same instance can later be removed with -=. A non-null
		/// refreshingDataHandler also marks that handlers are currently subscribed.
		/// </summary>
		private System.EventHandler refreshingDataHandler = null;
		private System.EventHandler disconnectingHandler = null;
		private System.EventHandler goingOnlineHandler = null;
		private System.EventHandler<CollectionCancelEventArgs> collectionDeleteDialogShowingEventHandler = null;		
		private System.EventHandler<CollectionQuestionEventArgs> collectionValidatedAndSavedEventHandler = null;
		private System.EventHandler<CollectionEventArgs> collectionValidatingDataEventHandler = null;
		private System.EventHandler<CollectionEventArgs> saveCompleteEventHandler = null;
		private System.EventHandler<ReferenceMovingInEventArgs> referenceMovingInEventHandler = null;
		private System.EventHandler<CollectionEventArgs> actionAddedHandler = null;
		
		/// <summary>
		/// Overriden method to dispose the RootSectionSetView.
		/// </summary>
		/// <param name="disposing">Indicates wheter managed resources should be released.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Initializes a new instance of the RootSectionSetView class.
		/// </summary>
		public RootSectionSetView()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Gets or sets the Connection.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
		public override IConnection Connection
		{
			get { return base.Connection; }
			set
			{				
				// Assigning the current connection again does nothing, so handlers are never
				// subscribed twice by repeated assignment.
				if (Connection != value)
				{
					if(value == null)
					{
						// Handlers are removed before the base connection is cleared, because
						// RemoveEventHandlers reads the connection to unsubscribe from it.
						this.RemoveEventHandlers();

				   		base.Connection = null;	
					}
					else
					{
						base.Connection = value;	
						// The new connection must be an ENCConnection, since the handlers are
						// attached to events of that type.
						this.AddEventHandlers((ENCConnection)value);
					}
				}
			}
		}
		private void AddEventHandlers(ENCConnection connection)
		{
			// Skipped when handlers already exist, which prevents a second subscription.
			if (this.refreshingDataHandler == null)
			{
				this.refreshingDataHandler = new EventHandler(this.value_RefreshingData);
				this.disconnectingHandler = new EventHandler(this.Connection_Disconnecting);
				this.goingOnlineHandler = new EventHandler(this.Connection_GoingOnline);
				this.collectionDeleteDialogShowingEventHandler = new EventHandler<CollectionCancelEventArgs>(this.Connection_CollectionDeleteDialogShowing);			
				this.collectionValidatedAndSavedEventHandler = new EventHandler<CollectionQuestionEventArgs>(this.Connection_CollectionValidatedAndSaved);
				this.collectionValidatingDataEventHandler = new EventHandler<CollectionEventArgs>(this.Connection_CollectionValidatingData);
				this.saveCompleteEventHandler = new EventHandler<CollectionEventArgs>(this.Connection_SaveComplete);
				this.referenceMovingInEventHandler = new EventHandler<ReferenceMovingInEventArgs>(this.Connection_ReferenceMovingIn);
				this.actionAddedHandler = new EventHandler<CollectionEventArgs>(this.Connection_ActionAdded);
				
				connection.Refreshing += this.refreshingDataHandler;
				connection.Disconnecting += this.disconnectingHandler;
				connection.GoingOnline += this.goingOnlineHandler;
				connection.CollectionDeleteDialogShowing += this.collectionDeleteDialogShowingEventHandler;				
				connection.CollectionValidatedAndSaved += this.collectionValidatedAndSavedEventHandler;
				connection.CollectionValidating += this.collectionValidatingDataEventHandler;
				// The save-complete handler listens to both ActionAdded and
				// CollectionSavedOffline. ActionAdded also has its own handler, so both run when
				// an action is added.
				connection.ActionAdded += this.saveCompleteEventHandler;
				connection.CollectionSavedOffline += this.saveCompleteEventHandler;
				connection.ReferenceMovingIn += this.referenceMovingInEventHandler;
				connection.ActionAdded += this.actionAddedHandler;
			}
		}

		private void RemoveEventHandlers()
		{
			if (this.refreshingDataHandler != null)
			{
				ENCConnection connection = (ENCConnection)this.Connection;

				connection.Refreshing -= this.refreshingDataHandler;
				connection.Disconnecting -= this.disconnectingHandler;
				connection.GoingOnline -= this.goingOnlineHandler;
				connection.CollectionDeleteDialogShowing -= this.collectionDeleteDialogShowingEventHandler;				
				connection.CollectionValidatedAndSaved -= this.collectionValidatedAndSavedEventHandler;
				connection.CollectionValidating -= this.collectionValidatingDataEventHandler;
				connection.ActionAdded -= this.saveCompleteEventHandler;
				connection.CollectionSavedOffline -= this.saveCompleteEventHandler;
				connection.ReferenceMovingIn -= this.referenceMovingInEventHandler;
				connection.ActionAdded -= this.actionAddedHandler;
				
				this.refreshingDataHandler = null;
				this.disconnectingHandler = null;
				this.goingOnlineHandler = null;
				this.collectionDeleteDialogShowingEventHandler = null;				
				this.collectionValidatedAndSavedEventHandler = null;
				this.collectionValidatingDataEventHandler = null;
				this.saveCompleteEventHandler = null;
				this.referenceMovingInEventHandler = null;
				this.actionAddedHandler = null;
			}			
		}

		/// <summary>
		/// Does nothing when no section set is shown; otherwise the connection saves the collection
		/// behind it.
		/// </summary>
		internal void Save()
		{
			if (this.SectionSet != null)
			{
				((ENCConnection)this.Connection).SaveCollection(this.SectionSet.Collection);
			}
		}

		private void value_RefreshingData(object sender, EventArgs e)
		{
			// Saving before clearing means pending edits are sent before the view drops its
			// objects.
			Save();
			ClearObjects();
		}

		private void Connection_Disconnecting(object sender, System.EventArgs e)
		{
			// A failed save during disconnect is reported in an error dialog instead of being
			// thrown, unlike the refresh and going-online handlers.
			try
			{
				this.Save();
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Saving", this.Connection);
			}
		}

		private void Connection_GoingOnline(object sender, System.EventArgs e)
		{
			this.Save();
			ClearObjects();
		}

		private void Connection_CollectionDeleteDialogShowing(object sender, CollectionCancelEventArgs e)
		{
			if (((IENSectionSetHost)e.Collection).SectionSet == this.SectionSet)
			{
				Save();
			}
		}

		private void Connection_CollectionValidatedAndSaved(object sender, CollectionQuestionEventArgs e)
		{
			// Answers false when this view shows the collection and still holds unsaved changes.
			if (((IENSectionSetHost)e.Collection).SectionSet == this.SectionSet && !this.Saved)
			{
				e.Response = false;
			}
		}
		private void Connection_CollectionValidatingData(object sender, CollectionEventArgs e)
		{
			// Validation runs only when allowed, when the view is unsaved, and when the event's
			// collection is the one shown with a selected view.
			if (!this.CanValidateSection)
			{
				return;
			}
			
			if (this.Saved)
			{
				return;
			}

			if (this.SectionSet != null && this.SectionSet.Collection == e.Collection && this.SelectedView != null)
			{
				this.SelectedView.ValidateData();
			}
		}

		private void Connection_SaveComplete(object sender, CollectionEventArgs e)
		{
			if (this.SectionSet != null && this.SectionSet.Collection == e.Collection)
			{
				this.InvalidateMenus();
			}
		}

		private void Connection_ReferenceMovingIn(object sender, ReferenceMovingInEventArgs e)
		{
			if (this.SectionSet != null && this.SectionSet.Collection == e.Reference.Target)
			{
				this.Save();
			}
		}

		private void Connection_ActionAdded(object sender, CollectionEventArgs e)
		{
			if (this.SectionSet != null && this.SectionSet.Collection == e.Collection)
			{
				// Only the most recently added action is inspected. A transition rechecks the lock
				// status and, if the view is visible, the controls; any other action marks the
				// view as saved.
				if (e.Collection.Actions[e.Collection.Actions.Count - 1] is ITransition)
				{
					this.ValidateLockStatus();

					if (this.Visible)
					{
						this.ValidateControls();
					}
				}
				else
				{
					this.OnSaved();
				}
			}
		}

		internal void ContainerChanged(IENSectionContainer container)
		{
			this.ValidateControls();
		}

		/// <summary>
		/// Method for binding the collection data
		/// </summary>
		/// <param name="sectionSet"> Instance of the section which was to be displayed</param>
		/// <param name="readOnly">Indicates whether the information is readonly</param>
		/// <param name="path">XML representation of the collection</param>
		/// <param name="refresh">Refresh</param>
		/// <remarks></remarks>
		public override void ShowContents(ISectionSet sectionSet, bool readOnly, object path, bool refresh)
		{
			// Switching to a different section set relinquishes the old collection, while showing
			// the same set again keeps it.
			if (this.SectionSet != null && this.SectionSet != sectionSet)
			{
				((ENCCollection)this.SectionSet.Collection).Relinquish();
			}

			base.ShowContents (sectionSet, readOnly, path, refresh);
		}

		public virtual bool CanSave 
		{
			get 
			{
				// Returns false only when both the view and its section set (or the absence of
				// one) are saved. For example, a saved view whose SectionSet.Saved is false still
				// returns true.
				if (this.Saved)
				{
					if (this.SectionSet == null || this.SectionSet.Saved)
					{
						return false;
					}
				}
				
				return true;
			}
		}
	}
}
