using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;

using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// This is the main entry point to a connection to the ENFramework. Instances of this class connect to the ENFramework using http.
	/// </summary>
	public sealed class ENCConnection: IConnection, IDisposable
	{
		#region Data

		private WebConnection mWebConnection;
		private string mConfigPath;
		private Uri mURL;
		private string mLoginID;
		private string mDBGUID;
		private string mDBDescription;
		private bool mIsConnected;
		private OfflineConnection mOfflineConnection;
		private ENCGlobals mGlobals;
		/// <summary>
		/// Null while offline or before login. ForceWorkOffline and Dispose clear it, and
		/// InitializeSession sets it.
		/// </summary>
		private ISession mSession;	// cached session
		/// <summary>
		/// Keys of node paths loaded for the current group, in the form "a/5/9/". Null until the
		/// first load and after a refresh.
		/// </summary>
		private List<string> mNodePaths;	// open node paths
		/// <summary>
		/// The group prefix of the last node path load, e.g. "a/5/". LoadNodePaths re-queries only
		/// when a path's prefix differs from this.
		/// </summary>
		private string mNodePathStart;	// start of last node path group operation
		private LogModes logMode;
		
		/// <summary>
		/// Empty string when the login reply has no such attribute and always when working offline.
		/// </summary>
		private string mUnannotatedCollectionKeys;
		
		private Dictionary<object, object> mTags;
		/// <summary>
		/// One pending change list per collection while content changes are being monitored. The
		/// list's MonitorCount counts nested monitor scopes.
		/// </summary>
		private Dictionary<ICollection, ChangeMonitorList> mChangeMonitorLists = new Dictionary<ICollection, ChangeMonitorList>();
		// Autosave timers for collections
		private Dictionary<ICollection, Timer> autosaveTimers = new Dictionary<ICollection, Timer>();
		/// <summary>
		/// LastTime and TotalTime are in DateTime ticks of 100 ns.
		/// </summary>
		private long mLastTime;
		private long mTotalTime;
		private int mPostCount;

		#endregion

		#region Event data

		#region Communication

		/// <summary>
		/// This is sent before a list of commands is posted to the business tier.
		/// </summary>
		public event EventHandler<XmlNodeListEventArgs> Posting;

		/// <summary>
		/// This is sent after a list of commands has been posted to the business tier.
		/// </summary>
		public event EventHandler<XmlNodeListEventArgs> Posted;

		#endregion

		#region Status

		/// <summary>
		/// This is sent when a status message is started or shown.
		/// </summary>
		public event EventHandler<StatusEventArgs> StatusStarted;

		/// <summary>
		/// This is sent when a status message has ended.
		/// </summary>
		public event EventHandler<StatusEventArgs> StatusEnded;

		/// <summary>
		/// This is sent after the logging modes have changed.
		/// </summary>
		public event EventHandler LogModesChanged;

		#endregion

		#region Actions

		/// <summary>
		/// This is sent after an action has been added.
		/// </summary>
		public event EventHandler<CollectionEventArgs> ActionAdded;

		/// <summary>
		/// This is sent after comment has been added to an action.
		/// </summary>
		public event EventHandler<CollectionEventArgs> ActionAnnotated;

		#endregion

		#region Inboxes

		/// <summary>
		/// This is sent after a section is added to an inbox.
		/// </summary>
		public event EventHandler<InboxEventArgs> InboxSectionAdded;

		/// <summary>
		/// This is sent after a section is removed from an inbox.
		/// </summary>
		public event EventHandler<InboxEventArgs> InboxSectionRemoved;

		#endregion

		#region Collections
		/// <summary>
		/// This is sent after a collection has been duplicated.
		/// </summary>
		public event EventHandler<ReferenceEventArgs> CollectionDuplicated;

		/// <summary>
		/// This is sent after a collection has had its security inheritance changed.
		/// </summary>
		public event EventHandler<CollectionEventArgs> InheritsSecurityChanged;

		/// <summary>
		/// This is sent after a collection has been deleted.
		/// </summary>
		public event EventHandler<CollectionEventArgs> CollectionDeleted;

		/// <summary>
		/// This is sent before asking for confirmation to delete a collection.
		/// </summary>
		public event EventHandler<CollectionCancelEventArgs> CollectionDeleteDialogShowing;

		/// <summary>
		/// This is sent after an attempt to delete a collection has failed.
		/// </summary>
		public event EventHandler<CollectionEventArgs> CollectionDeleteFailed;

		/// <summary>
		/// This is sent just before a collection is deleted.
		/// </summary>
		public event EventHandler<CollectionCancelEventArgs> CollectionDeleting;

		/// <summary>
		/// This is sent after a collection has been grabbed.
		/// </summary>
		public event EventHandler<CollectionEventArgs> CollectionGrabbed;

		/// <summary>
		/// This is sent after a collection has been relinquished.
		/// </summary>
		public event EventHandler<CollectionEventArgs> CollectionRelinquished;

		/// <summary>
		/// This is sent before a collection is refreshed from the database.
		/// </summary>
		public event EventHandler<CollectionEventArgs> CollectionRefreshing;

		/// <summary>
		/// This is sent after a collection has been refreshed from the database.
		/// </summary>
		public event EventHandler<CollectionEventArgs> CollectionRefreshed;

		/// <summary>
		/// This is send after a collection has been saved while offline.
		/// </summary>
		public event EventHandler<CollectionEventArgs> CollectionSavedOffline;

		/// <summary>
		/// This is sent after a collection has been validated and saved.
		/// </summary>
		public event EventHandler<CollectionQuestionEventArgs> CollectionValidatedAndSaved;

		/// <summary>
		/// This is sent before a collection validates its data.
		/// </summary>
		public event EventHandler<CollectionEventArgs> CollectionValidating;

		/// <summary>
		/// This is sent after a collection imports external file.
		/// </summary>
		public event EventHandler<CollectionEventArgs> CollectionImportedFile;
		#endregion
		
		#region References

		/// <summary>
		/// This is sent after a reference has been added to a collection.
		/// </summary>
		public event EventHandler<ReferenceEventArgs> ReferenceAdded;

		/// <summary>
		/// This is sent after a reference has been moved to a different spot in its collection.
		/// </summary>
		public event EventHandler<ReferenceMovedEventArgs> ReferenceMoved;

		/// <summary>
		/// This is sent before a reference is moved into another collection.
		/// </summary>
		public event EventHandler<ReferenceMovingInEventArgs> ReferenceMovingIn;

		/// <summary>
		/// This is sent after a reference has been moved into another collection.
		/// </summary>
		public event EventHandler<ReferenceMovedInEventArgs> ReferenceMovedIn;

		/// <summary>
		/// This is sent after a reference has been removed from a collection.
		/// </summary>
		public event EventHandler<ReferenceEventArgs> ReferenceRemoved;

		/// <summary>
		/// This is sent after a reference fails to removed from a collection.
		/// </summary>
		public event EventHandler<ReferenceEventArgs> ReferenceRemoveFailed;

		/// <summary>
		/// This is sent before a reference is removing from a collection.
		/// </summary>
		public event EventHandler<ReferenceCancelEventArgs> ReferenceRemoving;

		/// <summary>
		/// This is sent after a reference has been renamed.
		/// </summary>
		public event EventHandler<ReferenceEventArgs> ReferenceRenamed;

		#endregion

		#region Collection Types

		/// <summary>
		/// This is sent after a collection type icon has changed.
		/// </summary>
		internal event EventHandler<CollectionEventArgs> CollectionTypeIconChanged;
		/// <summary>
		/// This is sent after the uploaded collection type icons change.
		/// </summary>
		internal event EventHandler CollectionIconsChanged;
		#endregion

		#region Content Objects

		/// <summary>
		/// This is sent immediately before a user changes the value of a content object.
		/// </summary>
		public event EventHandler<ContentChangingEventArgs> ContentChanging;
		
		/// <summary>
		/// This is sent immediately before caching that a content object has changed.
		/// </summary>
		public event EventHandler<ContentChangingEventArgs> ContentCaching;

		/// <summary>
		/// This is sent after a content object has changed.
		/// </summary>
		public event EventHandler<ContentObjectChangedEventArgs> ContentChanged;

		/// <summary>
		/// This is sent after any changed content objects have been delivered via the ContentChanged event.
		/// </summary>
		public event EventHandler<ContentMonitoringEventArgs> ContentMonitoring;
		
		/// <summary>
		/// This is sent after all changed content objects have been delivered via the ContentChanged event.
		/// </summary>
		public event EventHandler<CollectionEventArgs> ChangesMonitored;

		#endregion

		#region Sections

		/// <summary>
		/// This is sent after a section has been added to a set.
		/// </summary>
		public event EventHandler<SectionAddedEventArgs> SectionAdded;

		/// <summary>
		/// This is sent after a section has been moved to a different position in its set.
		/// </summary>
		public event EventHandler<SectionEventArgs> SectionMoved;

		/// <summary>
		/// This is sent after a section has been removed from its set.
		/// </summary>
		public event EventHandler<SectionEventArgs> SectionRemoved;

		/// <summary>
		/// This is sent after a section has been renamed.
		/// </summary>
		public event EventHandler<SectionEventArgs> SectionRenamed;

		#endregion

		#region Notes

		/// <summary>
		/// This is sent after a note is added to a content object.
		/// </summary>
		public event EventHandler<SectionNoteEventArgs> NoteAdded;

		/// <summary>
		/// This is sent after a note is removed from a content object.
		/// </summary>
		public event EventHandler<SectionNoteEventArgs> NoteRemoved;

		/// <summary>
		/// This is sent after a note is changed on a content object.
		/// </summary>
		public event EventHandler<SectionNoteEventArgs> NoteChanged;

		/// <summary>
		/// This is sent after all notes are cleared from a section.
		/// </summary>
		public event EventHandler<SectionEventArgs> NotesCleared;

		#endregion

		#region Offline

		/// <summary>
		/// This is sent after the user has asked to go offline, but before the commands have been run to do switch modes.
		/// </summary>
		public event EventHandler GoingOffline;

		/// <summary>
		/// This is sent before the commands have been run to reconnect to the central database.
		/// </summary>
		public event EventHandler GoingOnline;

		/// <summary>
		/// This is sent after the connection to the central database has been disconnected.
		/// </summary>
		public event EventHandler GoneOffline;

		/// <summary>
		/// This is sent after there is an error re-connecting to the central database.
		/// </summary>
		public event EventHandler GoingOnlineFailed;

		/// <summary>
		/// This is sent after the connection to the central database has been restored.
		/// </summary>
		public event EventHandler GoneOnline;

		#endregion

		#region Connection

		/// <summary>
		/// This is sent just before disconnecting from the central database.
		/// </summary>
		public event EventHandler Disconnecting;

		/// <summary>
		/// This is sent after the user has canceled an attempt to reconnect to the central database.
		/// </summary>
		public event EventHandler ConnectionCanceled;

		/// <summary>
		/// This is sent just before starting to refresh data.
		/// </summary>
		public event EventHandler Refreshing;
		
		/// <summary>
		/// This is sent after data has been refreshed.
		/// </summary>
		public event EventHandler Refreshed;
		
		/// <summary>
		/// This is sent after the child list of a collection has been invalidated.
		/// </summary>
		public event EventHandler<CollectionEventArgs> ChildListInvalidated;

		#endregion

		#region Privileges

		/// <summary>
		/// This is sent after a privilege has been added to a collection.
		/// </summary>
		public event EventHandler<PrivilegeEventArgs> PrivilegeAdded;

		/// <summary>
		/// This is sent after a privilege has been deleted from a collection.
		/// </summary>
		public event EventHandler<PrivilegeEventArgs> PrivilegeDeleted;
		
		/// <summary>
		/// This is sent after a privilege has been changed on a collection.
		/// </summary>
		public event EventHandler<PrivilegeEventArgs> PrivilegeChanged;

		#endregion

		#endregion

		#region Autosave timers

		/// <summary>
		/// Autosave information attached to a collection's timer.
		/// </summary>
		private class CollectionTimerInfo
		{
			/// <summary>
			/// Constructor with collection and ticks to autosave.
			/// </summary>
			/// <param name="collection">The Collection.</param>
			internal CollectionTimerInfo(ICollection collection)
			{
				// Counts down once per one-minute timer tick. AutosaveInterval 5 triggers the save
				// about five minutes after the first cached change.
				this.remainingInterval = collection.AutosaveInterval;
				this.collection = collection;
			}
			/// <summary>
			/// Remaining ticks.
			/// </summary>
			internal int remainingInterval;
			/// <summary>
			/// The collection.
			/// </summary>
			internal ICollection collection;
		}


		#endregion

		#region Constructors

		/// <summary>
		/// Constructs a disconnected instance of ENCConnection
		/// </summary>
		public ENCConnection()
		{
			logMode = LogModes.None;
			mPostCount = 0;
			mTotalTime = 0;
			// Starts the interval clock at construction, so the first IncrementTime already
			// measures elapsed time.
			mLastTime = DateTime.Now.Ticks;
		}
		#endregion

		#region Accessors

		/// <summary>
		/// Gets the GUID for central database to which this connection is connected.
		/// </summary>
		public string DBGuid
		{
			get
			{
				return mDBGUID;
			}
		}

		/// <summary>
		/// Gets information about the DBMS to which this connection is connected.
		/// </summary>
		public DbmsInfo DbmsInfo
		{
			get
			{
				// The DBMSEnum parameter must hold an integer; int.Parse throws on an empty or
				// non-numeric value.
				return new DbmsInfo((DbmsType)int.Parse(GetParameterValue("DBMSEnum")));
			}
		}

		/// <summary>
		/// Returns true if this connection is connected to the central database.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return mIsConnected;
			}
		}

		/// <summary>
		/// Returns true if this connection has been connected and has not been closed.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				// mGlobals is created by the open methods and set to null by Dispose.
				return mGlobals != null;
			}
		}

		#endregion

		#region Logging

		private long LastTime
		{
			get
			{
				return mLastTime;
			}
			set
			{
				mLastTime = value;
			}
		}

		private long TotalTime
		{
			get
			{
				return mTotalTime;
			}
			set
			{
				mTotalTime = value;
			}
		}

		private int PostCount
		{
			get
			{
				return mPostCount;
			}
			set
			{
				mPostCount = value;
			}
		}

		internal string LoggingCaption
		{
			get
			{
				// Example caption: "12 rt" for 12 posts. With Interval logging it becomes "12
				// rt/3.2500 s", since 10,000,000 ticks make one second.
				string retval = PostCount.ToString() + " rt";
				if ((LogModes & LogModes.Interval) != 0)
				{
					// Reading the caption advances TotalTime, so the property has a side effect in
					// Interval mode.
					IncrementTime();
					retval += "/" + (TotalTime / 10000000.0).ToString("0.0000") + " s";
				}
				return retval;
			}
		}

		private void IncrementTime()
		{
			// A LastTime of zero only records the current time and adds nothing to the total.
			if (LastTime != 0)
			{
				TotalTime += DateTime.Now.Ticks - LastTime;
			}
			LastTime = DateTime.Now.Ticks;
		}

		#endregion

		#region Connections

		/// <summary>
		/// Selection is blocked only when connected and the user has cancelled a reconnect. It is
		/// allowed offline and when there is no web connection.
		/// </summary>
		internal bool CanSelectObject(IENObject enObject)
		{
			if (!IsConnected)
			{
				return true;
			}
			if (mWebConnection == null)
			{
				return true;
			}
			return !mWebConnection.DidCancelReconnect;
		}

		internal bool CanWorkOffline(string dbGuid, string userName)
		{
			// Keeps a GUID already known and only fills it in when none is set.
			mDBGUID = mDBGUID ?? dbGuid;
			return mOfflineConnection != null && mOfflineConnection.HasOfflinePerson(dbGuid, userName);
		}

		/// <summary>
		/// After accessing the business tier's login command, initializes this connection with the information returned.
		/// </summary>
		/// <seealso cref="IConnection.OpenClientConnection"/>
		internal void InitializeSession(XmlElement sessionNode)
		{
			if (sessionNode == null)
			{
				throw new ArgumentNullException("sessionNode", "login command did not return a session");
			}
			mSession = new ENCSession(this, sessionNode);
		}

		/// <summary>
		/// Logs in and reads the person and session from the reply. mWebConnection and mIsConnected
		/// are set as soon as the login call returns, before the reply is parsed.
		/// </summary>
		private XmlElement InitializeConnectedConnection(string password, bool validateVersion)
		{
			WebConnection webConnection = new WebConnection();
			XmlElement loginReply, personNode;
			StatusEventArgs status = StartStatus("Authenticating User...");
			try
			{
				loginReply = webConnection.OpenWebConnection(mURL, mConfigPath, mLoginID, password, this.logMode, this, validateVersion);
				mWebConnection = webConnection;
				mIsConnected = true;
				WriteLogStream(loginReply.OuterXml);
				personNode = (XmlElement)loginReply.SelectSingleNode("person");
				if (personNode == null)
				{
					throw new FrameworkException("login command did not return a description of a person");
				}
				// The person's "key" and "homeKey" attributes must be integers; int.Parse throws
				// otherwise.
				mGlobals.LoggedInUserKey = new Key(int.Parse(personNode.GetAttribute("key")));
				mGlobals.LoggedInUserIsAdmin = ENXmlConvert.ToBoolean(personNode.GetAttribute("isAdministrator"));
				mGlobals.LoggedInUserHomeCollectionKey = new Key(int.Parse(personNode.GetAttribute("homeKey")));
				ENCPerson loggedInPerson = (ENCPerson)mGlobals.People[personNode];
				
				InitializeSession((XmlElement)loginReply.SelectSingleNode("session"));

				mDBGUID = NonNull.NonNullString(loginReply.GetAttribute("dbGUID"));
				mDBDescription = NonNull.NonNullString(loginReply.GetAttribute("dbDescription"));
				if (loginReply.GetAttributeNode("unannotatedCollectionKeys") == null)
				{
					mUnannotatedCollectionKeys = "";
				}
				else
				{
					mUnannotatedCollectionKeys = loginReply.GetAttribute("unannotatedCollectionKeys");
				}
				return personNode;
			}
			finally
			{
				// Ends the status even when login or parsing throws, so listeners always see a
				// matching StatusEnded.
				EndStatus(status);
			}
		}

		private void InitializeOfflineConnection()
		{
			WriteLogStream("Opening offline database");
			mOfflineConnection = new OfflineConnection(this);
		}

		#endregion

		#region Lifetime

		/// <summary>
		/// Gets the path for the log that is written by this client when it is running.
		/// </summary>
		public string LogPath
		{
			get
			{
				// A fixed file name in the user's temp folder, shared by every connection in every
				// process.
				return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ENFrameworkWEB.log");
			}
		}
		#region Connect
		/// <summary>
		/// Establishes a connection to the business tier and obtains initialization information.
		/// </summary>
		/// <param name="userName">The registered name of the person for whom this connection is being opened.</param>
		/// <param name="password">The registered password for that person.</param>
		/// <param name="validateVersion">Determines whether versions should be validated or not</param>
		/// <param name="logMode">Flags indicating what should happen.</param>

        public void OpenClientConnection(Uri url, string configPath, string userName, string password, bool validateVersion,
			LogModes logMode)
		{
			// Uses the offline cache by default.
			this.OpenClientConnection(url, configPath, userName, password, validateVersion, true, logMode);
		}

        /// <summary>
        /// Establishes a connection to the business tier and obtains initialization information.
        /// </summary>
        /// <param name="userName">The registered name of the person for whom this connection is being opened.</param>
        /// <param name="password">The registered password for that person.</param>
        /// <param name="validateVersion">Determines whether versions should be validated or not</param>
        /// <param name="useOfflineCache">Determines whether the offline database should be used or not</param>
        /// <param name="logMode">Flags indicating what should happen.</param>
        /// <seealso cref="IConnection.OpenClientConnection"/>
        public void OpenClientConnection(Uri url, string configPath, string userName, string password, bool validateVersion, bool useOfflineCache, 
          LogModes logMode)
		{
			mConfigPath = configPath;
			mURL = url;
			mLoginID = userName;
			// Globals must exist before LogModes is assigned, because its setter opens the log
			// through mGlobals.
			mGlobals = new ENCGlobals(this);
			LogModes = logMode;
			// Names the current phase for the wrapped error, e.g. "while initializing global
			// variables: ...".
			string step = "";
			try
			{
				step = "setting up connection to offline database";
                if (useOfflineCache)
                {
                    InitializeOfflineConnection();
                }
                else
                {
                    mOfflineConnection = null;
                }
				step = "setting up connection to central database";
				XmlElement loggedInPerson = InitializeConnectedConnection(password, validateVersion);
				if (mOfflineConnection != null)
				{
					// Runs after login so that LoggedInUserKey and People resolve. The password is
					// kept with the offline person for later offline logins.
					mOfflineConnection.SetPerson(People[LoggedInUserKey], password);
				}
				step = "initializing global variables";
				WriteLogStream(step);
				mGlobals.ClientInitialize(false, false, null);
				IPerson person = ((ENCPeople)People)[loggedInPerson];
				step = "executing startup commands";
				mGlobals.ExecuteStartupCommands();
			}
			catch (ConnectionException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw FrameworkException.Propagate("while " + step + ": " + ex.Message, ex);
			}
		}

		public void OpenOfflineConnection(string dbGuid, Uri url, string configPath, string userName, string password, LogModes logMode)
		{
			mConfigPath = configPath;
			mURL = url;
			mLoginID = userName;
			mGlobals = new ENCGlobals(this);
			// Sets the field directly rather than the LogModes property, so the setter neither
			// opens the log file nor raises LogModesChanged.
			this.logMode = logMode;
			WriteLogStream("Log Opened");
			mIsConnected = false;
			InitializeOfflineConnection();
			// Checked after InitializeOfflineConnection, which always assigns a new object.
			if (mOfflineConnection == null)
			{
				throw new InvalidOperationException("the offline database could not be found");
			}
			mDBGUID = dbGuid;
			mGlobals.LoggedInUserKey = mOfflineConnection.GetOfflinePersonKey(userName, password);
			mGlobals.LoggedInUserIsAdmin = false;
			mGlobals.LoggedInUserHomeCollectionKey = mOfflineConnection.LoggedInUserHomeCollectionKey;
			mGlobals.OfflineInitialize();
			mUnannotatedCollectionKeys = "";
			string allowWorkOffline = GetParameterValue("Allow Work Offline When Connected");
			// An empty parameter means offline login is allowed; only a non-empty false value
			// blocks it.
			if (allowWorkOffline.Length > 0 && !ENXmlConvert.ToBoolean(allowWorkOffline))
			{
				throw new InvalidOperationException("you can not log in without connecting to the central database");
			}
		}

		public void WorkOffline()
		{
			if (!IsConnected)
			{
				throw new InvalidOperationException("this session is not connected to the central database");
			}
			// Blocked only when the parameter is a non-empty false value and the server still
			// answers. Ping is evaluated last, so a command is posted only in that case.
			if (GetParameterValue("Allow Work Offline When Connected") != "" && !ENXmlConvert.ToBoolean(GetParameterValue("Allow Work Offline When Connected")) && Ping())
			{
				throw new InvalidOperationException("you can not work offline while connected to the central database");
			}
			if (GoingOffline != null)
			{
				GoingOffline(this, new System.EventArgs());
			}
			ForceWorkOffline();
			if (GoneOffline != null)
			{
				GoneOffline(this, new System.EventArgs());
			}
		}

		private void ForceWorkOffline()
		{
			// disconnecting and closing are different!
			if (mWebConnection != null)
			{
				// The server database is asked to close unless the parameter allows working
				// offline while connected.
				bool closeDatabase = !ENXmlConvert.ToBoolean(GetParameterValue("Allow Work Offline When Connected"));
				mWebConnection.CloseConnection(mSession, mConfigPath, mGlobals.PersonParameters, this, closeDatabase);
				mWebConnection = null;
				// Session returns null from here until the next login.
				mSession = null;
			}
			mIsConnected = false;
			// The connected flag is cleared before globals switch to offline mode.
			mGlobals.WorkOffline();
		}
		/// <summary>
		/// Autosave timers are disposed first so no tick can fire against disposed globals. Tag
		/// values that implement IDisposable are disposed, and Tags creates an empty dictionary on
		/// its next access.
		/// </summary>
		public void Dispose()
        {
			foreach (Timer timer in autosaveTimers.Values)
				timer.Dispose();
			autosaveTimers.Clear();
            if (mGlobals != null)
			{
                mGlobals.Dispose();
                mGlobals = null;
            }
            if (mOfflineConnection != null)
            	mOfflineConnection = null;
			mWebConnection = null;
			mSession = null;
			mNodePaths = null;
			if(mTags != null)
			{
				foreach(object obj in mTags.Values)
					if(obj is IDisposable)
						(obj as IDisposable).Dispose();
				mTags = null;
			}
		}
		#endregion
        #region Tags

        /// <summary>
        /// Gets the tags associated to this connection.
        /// </summary>
        public Dictionary<object, object> Tags
        {
            get
            {
                if (mTags == null)
                {
                    mTags = new Dictionary<object, object>();
                }
                return mTags;
            }
        }

        #endregion
        /// <inheritdoc/>
		public void CloseConnection()
		{
			// Disconnect reads mGlobals for person parameters, so it must run before Dispose sets
			// mGlobals to null.
			Disconnect();
			Dispose();
		}
		private void Disconnect()
		{
            // Person parameters are saved offline only when an offline cache is in use. Errors are
            // shown, not rethrown, so closing continues.
            if (mGlobals != null && mOfflineConnection != null)
            {
                try
                {
                    mGlobals.SaveOfflinePersonParameters();
                }
                catch (Exception error)
                {
                    ErrorReport.Show(error, "Error Saving Offline Parameters", this);
                }
            }
			if (mWebConnection != null)
			{
				if (Disconnecting != null)
				{
					Disconnecting(this, new System.EventArgs());
				}
				// A normal close passes false for closing the database and sends person parameters
				// when globals still exist.
				mWebConnection.CloseConnection(mSession, mConfigPath, mGlobals == null ? null : mGlobals.PersonParameters, this, false);
			}
		}
		/// <summary>
		/// Called when the web session might have been closed by the middle tier and the client
		/// wants to continue to use data that has already been loaded from the middle tier previously.
		/// </summary>
		internal void SuspendConnection()
		{
			// Used when the middle tier may have dropped the session. It closes the session and
			// lets the user retry, keeping already loaded data.
			try
			{
				Disconnect();
				mWebConnection.DoRetryConnection("This session has been disconnected.", this, mConfigPath, logMode);
			}
			catch(Exception)
			{
				// ConnectionCanceled is raised before the failure is rethrown, only when the user
				// cancelled the retry.
				if (DidCancelReconnect)
				{
					OnConnectionCanceled();
				}
				throw;
			}
		}
		#endregion

		#region State changes

		internal void OnConnectionCanceled()
		{
			if (ConnectionCanceled != null)
			{
				ConnectionCanceled(this, new System.EventArgs());
			}
		}

		/// <summary>
		/// Returns true if a user was given the opportunity to cancel the dialog and did so.
		/// </summary>
		internal bool DidCancelReconnect
		{
			get
			{
				return mWebConnection == null ? false : mWebConnection.DidCancelReconnect;
			}
		}

		/// <summary>
		/// Builds new globals beside the old ones and swaps them in, copying the login identity and
		/// person parameters. On failure the new globals are disposed and the old ones restored.
		/// </summary>
		public void RefreshData(bool refreshClientTier, bool refreshBusinessTier)
		{
			UseWaitCursor = true;
			StatusEventArgs status = StartStatus("Refreshing Data...");
			try
			{
                OnRefreshing();
                
                ENCGlobals newGlobals = new ENCGlobals(this);
				if ((LogModes & LogModes.WebSession) != 0)
				{
					newGlobals.Log.Open(LogPath);
					newGlobals.Log.Write("Refresh");
				}
				// Captured from the old globals and copied back after initialization, so person
				// parameters survive the refresh.
				Dictionary<string, string> parameters = mGlobals.PersonParameters;
				newGlobals.LoggedInUserKey = mGlobals.LoggedInUserKey;
				newGlobals.LoggedInUserHomeCollectionKey = mGlobals.LoggedInUserHomeCollectionKey;
				newGlobals.LoggedInUserIsAdmin = mGlobals.LoggedInUserIsAdmin;
				// The logged-in person is exported from the old cache and re-imported into the new
				// globals before they are initialized.
				IPerson loggedInPerson = newGlobals.People[((ENCPerson)People[LoggedInUserKey]).AppendData(new XmlDocument().CreateElement("people"), "export")];

				ENCGlobals oldGlobals = mGlobals;
				// Swapped in before ClientInitialize, since initialization reads through this
				// connection's properties.
				mGlobals = newGlobals;
				try
				{
					mGlobals.ClientInitialize(refreshClientTier, refreshBusinessTier, oldGlobals.Collections);
					mGlobals.CopyPersonParameters(parameters);
				}
				catch (Exception)
				{
					if (newGlobals != null)
						newGlobals.Dispose();
					mGlobals = oldGlobals;
					throw;
				}
				// Clears the node path cache so the next LoadNodePaths re-queries the server.
				mNodePaths = null;
				mNodePathStart = "";
				OnRefreshed();
				// The old globals are disposed only after Refreshed has been raised.
				if(oldGlobals != null)
					oldGlobals.Dispose();
			}
			finally
			{
				UseWaitCursor = false;
				EndStatus(status);
			}
		}
		#endregion

		#region Fundamental interprocess communication

		/// <summary>
		/// Returns the parent of the first result node, i.e. the results' root element. An empty
		/// command document throws ArgumentException in the overload below.
		/// </summary>
		public System.Xml.XmlElement DoCommands(XmlDocument doc)
		{
			XmlNodeList resultNodes = DoCommands(doc.DocumentElement.SelectNodes("*"));
			return (XmlElement)resultNodes[0].ParentNode;
		}
		public XmlNodeList DoCommands(XmlNodeList commands)
		{
			if (commands.Count == 0)
			{
				throw new ArgumentException("no commands have been specified to perform");
			}
			// Every command is tagged with the log's current action so the server side can relate
			// it to that action.
			if (this.Log != null && this.Log.CurrentAction != null)
			{
				foreach (XmlElement command in commands)
				{
					command.SetAttribute("action", this.Log.CurrentAction);
				}
			}
			// Counted before posting, so failed posts also count.
			mPostCount++;
			if (Posting != null)
			{
				Posting(this, new XmlNodeListEventArgs(commands));
			}
			XmlNodeList results = null;
			try
			{
				// Logging failures are swallowed so they can never stop the post.
				if (mGlobals != null && (LogModes & LogModes.WebSession) != 0)
				{
					try
					{
						mGlobals.WriteLogStream(commands[0].ParentNode.OuterXml);
					}
					catch
					{
					}
				}
				results = mWebConnection.PostCommandList(commands, this, mConfigPath);
				if (mGlobals != null)
				{
					try
					{
						// Serializing a large result can run out of memory. One retry follows a
						// forced collection; after that a short placeholder line is logged
						// instead.
						mGlobals.WriteLogStream(results[0].ParentNode.OuterXml);
					}
					catch (OutOfMemoryException)
					{
						GC.Collect();
						try
						{
							mGlobals.WriteLogStream(results[0].ParentNode.OuterXml);
						}
						catch (OutOfMemoryException)
						{
							mGlobals.WriteLogStream("Insufficient memory to write results");
						}
						catch
						{
						}
					}
					catch
					{
					}
				}

				// mWebConnection can become null during the post. Results go to RaiseXmlError only
				// while it still exists; otherwise the post is reported as terminated.
				if (mWebConnection != null)
				{
					mWebConnection.RaiseXmlError(results);
				}
				else
				{
					throw new InvalidOperationException("the session was terminated while executing a command on the business tier");
				}
			}
			finally
			{
				// Posted is always raised, with null results when PostCommandList threw.
				if (Posted != null)
				{
					Posted(this, new XmlNodeListEventArgs(results));
				}
			}
			return results;
		}
		#endregion

		#region Statusing
		internal void OnStatusStarted(StatusEventArgs e)
		{
			if (StatusStarted != null)
			{
				StatusStarted(this, e);
			}
		}

		/// <summary>
		/// Every StartStatus should be paired with EndStatus on the returned object.
		/// </summary>
		public StatusEventArgs StartStatus(string newStatus)
		{
			WriteLogStream(newStatus);
			
			StatusEventArgs status = new StatusEventArgs(newStatus);
			OnStatusStarted(status);
			return status;
		}
		public void EndStatus(StatusEventArgs e)
		{
			if (StatusEnded != null)
			{
				StatusEnded(this, e);
			}
		}
		/// <summary>
		/// Raises StatusStarted without logging and without a matching StatusEnded.
		/// </summary>
		public void ShowStatus(string newStatus)
		{
			if (StatusStarted != null)
			{
				StatusStarted(this, new StatusEventArgs(newStatus));
			}
		}
		#endregion

		#region Offline connection
		public OfflineConnection OfflineConnection
		{
			get
			{
				return mOfflineConnection;
			}
		}
		#endregion
		#region Modification events

		#region Collections
		internal void OnCollectionDuplicated(IReference reference)
		{
			if (CollectionDuplicated != null)
			{
				CollectionDuplicated(this, new ReferenceEventArgs(reference));
			}
		}
		#endregion

		#region References
		internal void OnReferenceAdded(IReference reference)
		{
			if (ReferenceAdded != null)
			{
				ReferenceAdded(this, new ReferenceEventArgs(reference));
			}
		}

		/// <exclude/>
		internal void OnReferenceMoved(IReference reference, int delta)
		{
			if (ReferenceMoved != null)
			{
				ReferenceMoved(this, new ReferenceMovedEventArgs(reference));
			}
		}

		internal void OnReferenceMovingIn(IReference reference, ICollection newContainer)
		{
			if (ReferenceMovingIn != null)
			{
				ReferenceMovingIn(this, new ReferenceMovingInEventArgs(reference, newContainer));
			}
		}

		internal void OnReferenceMovedIn(IReference reference, ICollection oldContainer)
		{
			if (ReferenceMovedIn != null)
			{
				ReferenceMovedIn(this, new ReferenceMovedInEventArgs(reference, oldContainer));
			}
		}

		internal void OnReferenceRenamed(IReference reference)
		{
			if (ReferenceRenamed != null)
			{
				ReferenceRenamed(this, new ReferenceEventArgs(reference));
			}
		}

		/// <summary>
		/// A handler setting Cancel turns into OperationCanceledException, so the caller aborts the
		/// removal. OnCollectionDeleting and OnCollectionDeleteDialogShowing follow the same rule.
		/// </summary>
		internal void OnReferenceRemoving(IReference reference)
		{
			if (ReferenceRemoving != null)
			{
				ReferenceCancelEventArgs e = new ReferenceCancelEventArgs(reference);
				ReferenceRemoving(this, e);
				if (e.Cancel)
				{
					throw new System.OperationCanceledException();
				}
			}
		}

		internal void OnReferenceRemoveFailed(IReference reference)
		{
			if (ReferenceRemoveFailed != null)
			{
				ReferenceRemoveFailed(this, new ReferenceEventArgs(reference));
			}
		}

		internal void OnReferenceRemoved(IReference reference)
		{
			if (ReferenceRemoved != null)
			{
				ReferenceRemoved(this, new ReferenceEventArgs(reference));
			}
		}
		#endregion
		
		#region Actions
		/// <exclude/>
		internal void OnActionAdded(ICollection collection)
		{
			if (ActionAdded != null)
			{
				ActionAdded(this, new CollectionEventArgs(collection));
			}
		}

		internal void OnActionAnnotated(ENCCollection collection)
		{
			if (ActionAnnotated != null)
			{
				ActionAnnotated(this, new CollectionEventArgs((ICollection) collection));
			}
		}

		#endregion

		#region Inboxes

		/// <exclude/>
		internal void OnInboxSectionAdded(IInbox inbox)
		{
			if (InboxSectionAdded != null)
			{
				InboxSectionAdded(this, new InboxEventArgs(inbox));
			}
		}

		internal void OnInboxSectionRemoved(IInbox inbox)
		{
			if (InboxSectionRemoved != null)
			{
				InboxSectionRemoved(this, new InboxEventArgs(inbox));
			}
		}

		#endregion

		#region Collections
		/// <exclude/>
		internal void OnInheritsSecurityChanged(ENCCollection collection)
		{
			if (InheritsSecurityChanged != null)
			{
				InheritsSecurityChanged(this, new CollectionEventArgs((ICollection)collection));
			}
		}

		internal void OnCollectionDeleting(ICollection collection)
		{
			if (CollectionDeleting != null)
			{
				CollectionCancelEventArgs e = new CollectionCancelEventArgs(collection);
				CollectionDeleting(this, e);
				if (e.Cancel)
				{
					throw new System.OperationCanceledException();
				}
			}
		}

		internal void OnCollectionDeleteFailed(ICollection collection)
		{
			if (CollectionDeleteFailed != null)
			{
				CollectionDeleteFailed(this, new CollectionEventArgs(collection));
			}
		}
		/// <summary>
		/// When a collection is deleted this event is raised.
		/// </summary>
		internal void OnCollectionDeleted(ICollection collection)
		{
			if (CollectionDeleted != null)
			{
				CollectionDeleted(this, new CollectionEventArgs(collection));
			}
		}

		internal void OnCollectionDeleteDialogShowing(ICollection collection)
		{
			if (CollectionDeleteDialogShowing != null)
			{
				CollectionCancelEventArgs e = new CollectionCancelEventArgs(collection);
				CollectionDeleteDialogShowing(this, e);
				if (e.Cancel)
				{
					throw new System.OperationCanceledException();
				}
			}
		}

		internal void OnCollectionGrabbed(ICollection collection)
		{
			if (CollectionGrabbed != null)
			{
				CollectionGrabbed(this, new CollectionEventArgs(collection));
			}
		}

		internal void OnCollectionRelinquished(ICollection collection)
		{
			if (CollectionRelinquished != null)
			{
				CollectionRelinquished(this, new CollectionEventArgs(collection));
			}
		}

		internal void OnCollectionRefreshing(ICollection collection)
		{
			if (CollectionRefreshing != null)
			{
				CollectionRefreshing(this, new CollectionEventArgs(collection));
			}
		}

		internal void OnCollectionRefreshed(ICollection collection)
		{
			if (CollectionRefreshed != null)
			{
				CollectionRefreshed(this, new CollectionEventArgs(collection));
			}
		}

		internal void OnCollectionSavedOffline(ICollection collection)
		{
			if (CollectionSavedOffline != null)
			{
				CollectionSavedOffline(this, new CollectionEventArgs(collection));
			}
		}
		#endregion
		
		#region Collection Types

		/// <summary>
		/// Called when the uploaded collection type icons change.
		/// </summary>
		internal void OnCollectionIconsChanged()
		{
			if (CollectionIconsChanged != null)
			{
				CollectionIconsChanged(this, new System.EventArgs());
			}
		}

		/// <exclude/>
		internal void OnCollectionTypeIconChanged(ICollectionType collectionType)
		{
			if (CollectionTypeIconChanged != null)
			{
				CollectionTypeIconChanged(this, new CollectionEventArgs((ICollection)collectionType));
			}
		}
		#endregion
		#region Validations

		/// <exclude/>
		public void ValidateCollection(ICollection collection)
		{
			OnCollectionValidatingData(collection);
		}

		internal void OnCollectionValidatingData(ICollection collection)
		{
			if (CollectionValidating != null)
			{
				CollectionValidating(this, new CollectionEventArgs(collection));
			}
		}

		internal void OnCollectionValidatedAndSaved(CollectionQuestionEventArgs e)
		{
			if (CollectionValidatedAndSaved != null)
			{
				CollectionValidatedAndSaved(this, e);
			}
		}

		internal void OnCollectionImportedFile(CollectionEventArgs e)
		{
			if(CollectionImportedFile != null)
			{
				CollectionImportedFile(this, e);
			}
		}

		#endregion

		#region Refreshing

		internal void OnRefreshing()
		{
			if (Refreshing != null)
			{
				Refreshing(this, new System.EventArgs());
			}
		}

		internal void OnRefreshed()
		{
			if (Refreshed != null)
			{
				Refreshed(this, new System.EventArgs());
			}
		}
		#endregion

		#region Sections

		#region Section sets

		/// <exclude/>
		public void OnContentChanging(IENContentObject contentObject)
		{
			// Order matters. The collection is grabbed and its save-attempt flag reset before the
			// field can veto, then the object's own hook runs, then ContentChanging. A veto throws
			// OperationCanceledException after the grab.
			if (contentObject == null)
			{
				throw new ArgumentNullException("contentObject");
			}
			ENCCollection collection = (ENCCollection)contentObject.SectionSet.Collection;
			if (collection == null)
			{
				throw new ArgumentException("the specified object is not contained within a collection");
			}
			if (!contentObject.IsEditable)
			{
				throw new InvalidOperationException("the " + ((IENObject)contentObject).Description(DescriptionUsages.None | DescriptionUsages.UseName) + " can not be modified");
			}
			collection.Grab();
			// Resetting this lets a later non-throwing save try again after an earlier failed
			// attempt.
			collection.HasAttemptedSave = false;
            if (contentObject is IENSectionCellObject)
            {
                IENSectionCellObject sectionCellObject = (IENSectionCellObject)contentObject;
                if (sectionCellObject.SectionCell != null)
                {
                    SectionCellObjectChangingEventArgs eArgs = new SectionCellObjectChangingEventArgs(sectionCellObject);
                    ((ENCField)sectionCellObject.SectionCell.Field).OnSectionCellObjectChanging(eArgs);
                    if (eArgs.Cancel)
                        throw new OperationCanceledException();
                }
            }
            contentObject.OnContentChanging(contentObject);
            
			if(ContentChanging != null)
			{
				ContentChanging(this, new ContentChangingEventArgs(contentObject));
			}
		}

		/// <summary>
		/// The same grab-and-reset rule as OnContentChanging, for adding a section to a set.
		/// </summary>
		internal void OnSectionAdding(ENCSectionSet sectionSet)
		{
			if (sectionSet == null)
			{
				throw new ArgumentNullException("sectionSet");
			}
			ENCCollection collection = (ENCCollection)sectionSet.Collection;
			if (collection == null)
			{
				throw new ArgumentException("the specified object is not contained within a collection");
			}
			collection.Grab();
			collection.HasAttemptedSave = false;

			if (ContentChanging != null)
			{
				ContentChanging(this, new ContentChangingEventArgs(sectionSet));
			}
		}
		#endregion
		
		public void OnContentCaching(IENContentObject contentObject)
		{
			// The autosave timer and change monitoring apply only to objects inside a collection.
			if (contentObject.SectionSet.Collection != null)
			{
				AddAutosaveTimer(contentObject.SectionSet.Collection);
				MonitorChangedObject(contentObject);
			}
			if (ContentCaching != null)
			{
				ContentCaching(this, new ContentChangingEventArgs(contentObject));
			}
		}

		public void OnContentChanged(IENContentObject contentObject, string description)
		{
			// The container is notified first, then the owning field, then the collection's save
			// flag is reset, then ContentChanged is raised.
			contentObject.SectionSet.Container.OnContentChanged(contentObject, description);
            if (contentObject is IENSectionCellObject)
            {
                ISectionCell sectionCell = ((IENSectionCellObject)contentObject).SectionCell;
                if (sectionCell != null)
                {
                    SectionCellObjectChangedEventArgs eArgs = new SectionCellObjectChangedEventArgs((IENSectionCellObject)contentObject, description);
                    ((ENCField)sectionCell.Field).OnSectionCellObjectChanged(eArgs);
                }
            }
			if (contentObject.SectionSet.Collection != null)
			{
				((ENCCollection)contentObject.SectionSet.Collection).HasAttemptedSave = false;
			}
			if (ContentChanged != null)
			{
				ContentChanged(this, new ContentObjectChangedEventArgs(contentObject, description));
			}
		}

		/// <summary>
		/// Groups changed objects by section so each section type is notified once per pass.
		/// Objects that are neither sections nor section cell objects reach only ContentMonitoring.
		/// </summary>
		internal void OnContentMonitoring(ENCCollection collection, ICollection<IENContentObject> changedContents)
		{
			IDictionary<ISection, IList<IENContentObject>> changedSections = new Dictionary<ISection, IList<IENContentObject>>();
			foreach (IENContentObject changedContent in changedContents)
			{
				ISection section;
				if (changedContent is ISection)
				{
                    section = (ISection)changedContent;
				}
                else if (changedContent is IENSectionCellObject)
				{
                    // A cell object's SectionCell must be non-null here; it is dereferenced
                    // without a check.
                    section = ((IENSectionCellObject)changedContent).SectionCell.Section;
				}
				else
				{
					section = null;
				}
				if (section != null)
				{
					if (!changedSections.Keys.Contains(section))
					{
						changedSections.Add(section, (IList<IENContentObject>)new List<IENContentObject>());
					}
					changedSections[section].Add(changedContent);
				}
			}
			foreach (KeyValuePair<ISection, IList<IENContentObject>> entry in changedSections)
			{
				((ENCSectionType)entry.Key.SectionConfiguration).OnContentChanged(this, new ContentChangedEventArgs(entry.Value));
			}
			if (ContentMonitoring != null)
			{
				ContentMonitoring(this, new ContentMonitoringEventArgs(collection, changedContents));
			}
		}
		
		internal void OnChangesMonitored(ICollection collection)
		{
			if (ChangesMonitored != null)
			{
				ChangesMonitored(this, new CollectionEventArgs(collection));
			}
		}
		internal void OnChildListInvalidated(ICollection collection)
		{
			if (ChildListInvalidated != null)
			{
				ChildListInvalidated(this, new CollectionEventArgs(collection));
			}
		}

		internal void OnSectionAdded(ISection section, XmlElement newData)
		{
			if (SectionAdded != null)
			{
				SectionAdded(this, new SectionAddedEventArgs(((IENContentObject)section).SectionSet, section, newData));
			}
		}

		internal void OnSectionMoved(ENCSection section)
		{
			if (SectionMoved != null)
			{
				SectionMoved(this, new SectionEventArgs(section));
			}
		}

		internal void OnSectionRemoved(ENCSection section)
		{
			if (SectionRemoved != null)
			{
				SectionRemoved(this, new SectionEventArgs(section));
			}
		}

		internal void OnSectionRenamed(ENCSection section)
		{
			if (SectionRenamed != null)
			{
				SectionRenamed(this, new SectionEventArgs(section));
			}
		}
		
		internal void OnNoteAdded(ENCSection section, IENNotedObject notedObject)
		{
			if (NoteAdded != null)
			{
				NoteAdded(this, new SectionNoteEventArgs(section, notedObject));
			}
		}

		internal void OnNoteRemoved(ENCSection section, IENNotedObject notedObject)
		{
			if (NoteRemoved != null)
			{
				NoteRemoved(this, new SectionNoteEventArgs(section, notedObject));
			}
		}

		internal void OnNoteChanged(ENCSection section, IENNotedObject notedObject)
		{
			if (NoteChanged != null)
			{
				NoteChanged(this, new SectionNoteEventArgs(section, notedObject));
			}
		}

		internal void OnNotesCleared(ENCSection section)
		{
			if (NotesCleared != null)
			{
				NotesCleared(this, new SectionEventArgs(section));
			}
		}

		#endregion

		#region Privileges

		internal void OnPrivilegeAdded(IPrivilegeInstance privilegeInstance)
		{
			if (PrivilegeAdded != null)
			{
				PrivilegeAdded(this, new PrivilegeEventArgs(privilegeInstance));
			}
		}

		internal void OnPrivilegeDeleted(IPrivilegeInstance privilegeInstance)
		{
			if (PrivilegeDeleted != null)
			{
				PrivilegeDeleted(this, new PrivilegeEventArgs(privilegeInstance));
			}
		}

		internal void OnPrivilegeChanged(IPrivilegeInstance privilegeInstance)
		{
			if (PrivilegeChanged != null)
			{
				PrivilegeChanged(this, new PrivilegeEventArgs(privilegeInstance));
			}
		}

		#endregion

		#region Used to attempt to correct infinite recursion in ContentChanged

		internal ChangeMonitorList GetChangeMonitorList(ICollection collection)
		{
			if (mChangeMonitorLists.ContainsKey(collection))
			{
				return mChangeMonitorLists[collection];
			}
			return null;
		}

		internal void RemoveChangeMonitorList(ICollection collection)
		{
			if (mChangeMonitorLists.ContainsKey(collection))
			{
				mChangeMonitorLists.Remove(collection);
			}
		}

		/// <summary>
		/// A nested monitor scope increments MonitorCount instead of replacing the list, so changes
		/// from inner scopes are kept.
		/// </summary>
		internal void AddChangeMonitorList(ICollection collection)
		{
			if (mChangeMonitorLists.ContainsKey(collection))
			{
				mChangeMonitorLists[collection].MonitorCount++;
			}
			else
			{
				mChangeMonitorLists.Add(collection, new ChangeMonitorList());
			}
		}

		internal void MonitorChangedObject(IENContentObject contentObject)
		{
			ChangeMonitorList changeMonitorList = GetChangeMonitorList(contentObject.SectionSet.Collection);
			if (changeMonitorList != null)
			{
				changeMonitorList.Add(contentObject);
			}
		}

		/// <summary>
		/// Each call closes one monitor scope; only the outermost one delivers changes. Delivery
		/// repeats until a pass produces no new changes. With foundException set, pending changes
		/// are dropped but ChangesMonitored is still raised.
		/// </summary>
		internal void FinishChangeMonitor(bool foundException, ICollection col)
		{
			ChangeMonitorList changeMonitorList = GetChangeMonitorList(col);
			if (changeMonitorList != null)
			{
				changeMonitorList.MonitorCount--;
				if (changeMonitorList.MonitorCount <= 0)
				{
					if (!foundException)
					{
						int counter = 0;
						StatusEventArgs status = null;
						while (changeMonitorList.Count > 0)
						{
							try
							{
								// A hundred passes without settling throws, listing the objects
								// still changing.
								if (counter++ >= 100)
								{
									string message = "";
									foreach (IENContentObject obj in changeMonitorList)
									{
										message = message + obj.Description(DescriptionUsages.None | DescriptionUsages.UseName) + "\n";
									}
									throw new FrameworkException("there is an infinite loop among changing content objects\n\n" + message);
								}
								// Status appears from pass 11 and is updated on every tenth pass,
								// e.g. "Recalculating (x 20)...".
								if (counter > 10)
								{
									if (status == null)
									{
										status = StartStatus("Recalculating...");
									}
								}
								if (status != null && (counter % 10) == 0)
								{
									ShowStatus(string.Format("Recalculating (x {0})...", counter));
								}
								// A fresh list is registered before handlers run, so changes they
								// cause are collected apart from the list being delivered.
								RemoveChangeMonitorList(col);
								AddChangeMonitorList(col);
								try
								{
									this.OnContentMonitoring((ENCCollection)col, changeMonitorList);
								}
								finally
								{
									changeMonitorList = GetChangeMonitorList(col);
									// Picks up the new list for the next loop test, and its count
									// is reset so nested adds in this pass do not carry over.
									changeMonitorList.MonitorCount = 0;
								}
							}
							finally
							{
								if (status != null)
								{
									EndStatus(status);
								}
							}
						}
					}
					RemoveChangeMonitorList(col);
					OnChangesMonitored((ENCCollection)col);
				}
			}
		}
		#endregion

		#endregion

		#region Saving

		/// <summary>
		/// Adds a timer to the collection if it has an AutosaveInterval greater than zero
		/// and is not already being timed.
		/// </summary>
		/// <param name="collection">The collection for which the timer should be added.</param>
		internal void AddAutosaveTimer(ICollection collection)
		{
			// One timer per collection. An interval of zero or less disables autosave, and a
			// collection already being timed keeps its existing countdown.
			if (!autosaveTimers.ContainsKey(collection) && collection.AutosaveInterval > 0)
			{
				Timer timer = new Timer();
				timer.Tag = new CollectionTimerInfo(collection);
				timer.Interval = 60 * 1000; // 60 seconds
				timer.Enabled = true;
				timer.Tick += new System.EventHandler(CollectionTimer_Tick);
				autosaveTimers.Add(collection, timer);
			}
		}

		private void CollectionTimer_Tick(object sender, System.EventArgs e)
		{
			Timer timer = (Timer)sender;
			CollectionTimerInfo info = (CollectionTimerInfo)timer.Tag;
			info.remainingInterval--;
			if (info.remainingInterval == 0)
			{
				// The timer is removed before saving, so a change made during the save can start a
				// new one. canThrow is false so errors are reported in dialogs, not thrown out of
				// the timer event.
				timer.Dispose();
				autosaveTimers.Remove(info.collection);
				using (ENLogMonitor logMonitor = new ENLogMonitor(Log, "Autosave", string.Format("Autosaving {0}", ((IENObject)info.collection).Description())))
				{
					SaveCollection(info.collection, false, true, false);
					((ENCCollection)info.collection).Relinquish();
				}
			}
		}

		internal void RemoveAutosaveTimer(ICollection collection)
		{
			if (autosaveTimers.ContainsKey(collection))
			{
				autosaveTimers[collection].Dispose();
				autosaveTimers.Remove(collection);
			}
		}

		/// <summary>
		/// Tries saving the collection without annotation
		/// </summary>
		public void SaveCollection(ICollection collection)
		{
			SaveCollection(collection, false, false, true);
		}

		/// <summary>
		/// Saves a collection by first validating it, then trying to save it, and then, if data has been lost, trying to save again.
		/// </summary>
		public void SaveCollection(ICollection collection, bool annotateChanges, bool inAutosave, bool canThrow)
		{
			ENCSectionSet sectionSet = (ENCSectionSet)((IENSectionSetHost)collection).SectionSet;
			// Collections that can be neither edited nor extended return before their timer is
			// removed.
			if (!sectionSet.IsEditable(null) && !sectionSet.CanAddSection(null))
			{
				return;
			}
			// A pending autosave is dropped because this save supersedes it.
			RemoveAutosaveTimer(collection);
			// canThrow path: a validation error asks whether to continue; any answer but Yes
			// throws OperationCanceledException.
			if (canThrow)
			{
				try
				{
					ValidateCollection(collection);
				}
				catch (Exception error)
				{
					if (ErrorReport.Show(error, "Do you want to continue saving without incorporating this most recent change?", "Error Saving", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, this) != DialogResult.Yes)
					{
						throw new OperationCanceledException();
					}
				}
				((ENCCollection)collection).Save(inAutosave, annotateChanges);
				// Still unsaved after Save, so the timer is re-added to retry later before
				// cancelling.
				if (!((IENSectionSetHost)collection).SectionSet.Saved)
				{
					// This is a special case. The collection was not saved because the containing group was not grabbed. The user will try to regrab, but just in case, this should be retried.
					AddAutosaveTimer(collection);
					throw new OperationCanceledException();
				}
				// The design form is saved only while connected and only for section types.
				if (CanDesignForm(collection))
				{
					((ENCSectionForm)((ENCSection)((IOrderedObjectCollection<ISection>)((IENSectionSetHost)collection).SectionSet)[0]).ViewForm).Save();
				}
			}
			else
			{
				// save first as long as the data is valid
				DialogResult result;
				try
				{
					ValidateCollection(collection);
					result = DialogResult.Yes;
				}
				catch (Exception error)
				{
					if (((IENSectionSetHost)collection).SectionSet.Saved)
					{
						result = ErrorReport.Show(error, "As a result of this error, the last datum entered was lost, but all other previously entered data was saved.", "Error Interpreting Data Entry", MessageBoxButtons.OK, MessageBoxIcon.Warning, this);
						// The answer from the OK dialog is replaced, so the save below is skipped
						// when the section set was already saved.
						result = DialogResult.No;
					}
					else
					{
						result = ErrorReport.Show(error, "As a result of this error, the last datum entered was lost. Do you want to save the remaining unsaved changes in " + collection.Description() + "?", "Error Interpreting Data Entry", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, this);
					}
				}
				// HasAttemptedSave allows one attempt per batch of edits. OnContentChanging,
				// OnSectionAdding and OnContentChanged reset it.
				if (result == DialogResult.Yes && !((ENCCollection)collection).HasAttemptedSave)
				{
					((ENCCollection)collection).HasAttemptedSave = true;
					((ENCCollection)collection).Save(inAutosave, annotateChanges);

					// if there is another error, back up the data
					if (!((IENSectionSetHost)collection).SectionSet.Saved)
					{
						try
						{
							// Thrown and caught locally only so ErrorReport can present it as an
							// error.
							throw new InvalidOperationException("after saving, the collection still has unsaved changes");
						}
						catch (Exception error)
						{
							if (ErrorReport.Show(error, "Do you want to back up the previously entered data in " + collection.Description() + " that have not been saved?", "Error Saving", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, this) == DialogResult.Yes)
							{
								// Backup is retried for as long as the user answers Yes to trying
								// again.
								while (result == DialogResult.Yes)
								{
									try
									{
										((ENCCollection)collection).BackupValidatedChanges();
										result = DialogResult.No;
									}
									catch (Exception backupError)
									{
										result = ErrorReport.Show(backupError, "Do you want to try again?", "Error Backing Up Changes", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, this);
									}
								}
							}
						}
					}
					if (CanDesignForm(collection))
					{
						try
						{
							((ENCSectionForm)((ENCSection)((IOrderedObjectCollection<ISection>)((IENSectionSetHost)collection).SectionSet)[0]).ViewForm).Save();
						}
						catch (Exception error)
						{
							ErrorReport.Show(error, "Error Saving Form", this);
						}
					}
				}
			}
		}

		private bool CanDesignForm(ICollection collection)
		{
			return this.IsConnected && collection is ENCSectionType;
		}

		/// <summary>
		/// Any failure, not just a network one, counts as the server being unreachable.
		/// </summary>
		internal bool Ping()
		{

			XmlDocument doc = new System.Xml.XmlDocument();
			XmlCommand.AppendCommand(doc, "ping");
			try
			{
				DoCommands(doc);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		#endregion

		#region Node paths
		/// <summary>
		/// Keeps the first two segments. "a/5/9/" gives "a/5/". A path without a '/' throws
		/// IndexOutOfRangeException.
		/// </summary>
		private string NodePathStart(string nodePath)
		{
			string[] groups = nodePath.Split('/');
			return groups[0] + "/" + groups[1] + "/";
		}

		/// <summary>
		/// Writes a node path whose data is the same key, i.e. records that path as open.
		/// </summary>
		private void AppendSaveNodePathCommand(string key, XmlDocument src)
		{
			XmlElement setCommand = XmlCommand.AppendCommand(src, "setData");
			XmlElement setObject = setCommand.OwnerDocument.CreateElement("object");
			setCommand.AppendChild(setObject);
			XmlElement setObjectPath = (XmlElement)setObject.AppendChild(setCommand.OwnerDocument.CreateElement("nodePath"));
			setObjectPath.SetAttribute("key", key);
			XmlElement setData = src.CreateElement("data");
			setCommand.AppendChild(setData);
			XmlElement setDataPath = (XmlElement)setData.AppendChild(setCommand.OwnerDocument.CreateElement("nodePath"));
			setDataPath.SetAttribute("key", key);
		}

		/// <summary>
		/// Builds an optional save, then node paths starting with key, the group collection, and
		/// the group's children with their targets. The group key is the second segment: "a/5/"
		/// gives "5".
		/// </summary>
		private XmlDocument GetNodePathsCommands(string key, string savingNodePath)
		{
			XmlDocument src = new System.Xml.XmlDocument();
			if (savingNodePath.Length > 0)
			{
				AppendSaveNodePathCommand(savingNodePath, src);
			}

			XmlElement getNodePaths = XmlCommand.AppendCommand(src, "getData");
			XmlElement nodePath = (XmlElement)getNodePaths.AppendChild(src.CreateElement("nodePath"));
			XmlElement whose = XmlCommand.SpecifyByWhose(nodePath);
			XmlElement findStartsWithPath = (XmlElement)whose.AppendChild(src.CreateElement("startsWith"));
			XmlElement operand1 = (XmlElement)findStartsWithPath.AppendChild(src.CreateElement("operand1"));
			XmlElement operand2 = (XmlElement)findStartsWithPath.AppendChild(src.CreateElement("operand2"));
			XmlElement testObject = (XmlElement)operand1.AppendChild(src.CreateElement("testObject"));
			XmlElement att = (XmlElement)testObject.AppendChild(src.CreateElement("attribute"));
			XmlElement attkey = (XmlElement)att.AppendChild(src.CreateElement("name"));
			attkey.InnerText = "key";
			operand2.InnerText = key;
			getNodePaths.AppendChild(nodePath);
			getNodePaths.SetAttribute("depth", "initialize");

			string groupKey = key.Split('/')[1];
			getNodePaths = XmlCommand.AppendCommand(src, "getData");
			XmlElement collection = (XmlElement)getNodePaths.AppendChild(src.CreateElement("collection"));
			collection.SetAttribute("key", groupKey);
			getNodePaths.SetAttribute("depth", "initialize");
			getNodePaths = XmlCommand.AppendCommand(src, "getData");
			collection = (XmlElement)getNodePaths.AppendChild(src.CreateElement("collection"));
			collection.SetAttribute("key", groupKey);
			XmlElement childReference = (XmlElement)collection.AppendChild(src.CreateElement("childReference"));
			childReference.SetAttribute("position", "all");
			XmlElement referenceCollection = (XmlElement)childReference.AppendChild(src.CreateElement("targetCollection"));
			referenceCollection.SetAttribute("position", "all");
			getNodePaths.SetAttribute("depth", "initialize");
			return src;
		}

		internal void LoadNodePaths(string nodePath, string savingNodePath)
		{
			if (!IsConnected)
			{
				return;
			}
			string groupStart = NodePathStart(nodePath);
			// Within the same group nothing is reloaded; only the optional save is posted.
			if (groupStart != mNodePathStart)
			{
				XmlElement nodeResults = DoCommands(GetNodePathsCommands(groupStart, savingNodePath));
				mNodePaths = new List<string>();
				foreach (XmlElement nodePathNode in nodeResults.SelectNodes("*"))
				{
					foreach (XmlElement childNode in nodePathNode.SelectNodes("nodePath"))
					{
						string childKey = childNode.GetAttribute("key");
						// A path returned by several commands is loaded once.
						if (!mNodePaths.Contains(childKey))
						{
							mNodePaths.Add(childKey);
							string[] childGroups = childKey.Split('/');
							ICollection childCollection;
							// "a/5/" splits into three parts and belongs to the group collection.
							// A longer path such as "a/5/9/" names its reference by the segment
							// before the trailing empty one, here "9".
							if (childGroups.Length == 3)
							{
								childCollection = Collections[new Key(childGroups[1])];
							}
							else
							{
								childCollection = References[new Key(childGroups[childGroups.GetUpperBound(0) - 1])].Target;
							}
							((ENCCollection)childCollection).LoadChildren(childNode.SelectNodes("reference"));
						}
					}
					foreach (XmlElement collectionNode in nodePathNode.SelectNodes("collection"))
					{
						((ENCCollections)Collections).InitializeItem(collectionNode);
					}
				}
				mNodePathStart = groupStart;
			}
			else
			{
				if (savingNodePath.Length > 0)
				{
					SaveNodePath(savingNodePath);
				}
			}
		}

		internal void SaveNodePath(string nodePathElement)
		{
			if (IsConnected)
			{
				XmlDocument commands = new XmlDocument();
				AppendSaveNodePathCommand(nodePathElement, commands);
				DoCommands(commands);
			}
		}

		internal bool IsNodePathOpen(string nodePath)
		{
			if (!IsConnected)
			{
				return false;
			}
			// May post commands to the server to load the path's group.
			LoadNodePaths(nodePath, "");
			return mNodePaths.Contains(nodePath);
		}

		/// <summary>
		/// Fetches every collection and reference named anywhere in path, posting only if at least
		/// one command was appended. Results must come back one per command, in order, because they
		/// are matched by position.
		/// </summary>
		internal void LoadPathCollections(XmlElement path, string savingNodePath)
		{
			XmlDocument doc = new XmlDocument();
			foreach (XmlElement n in path.SelectNodes("//collection"))
			{
				AppendGetCollectionCommands(n, doc);
			}
			foreach (XmlElement n in path.SelectNodes("//reference"))
			{
				AppendGetTargetCollectionCommands(doc, n);
			}
			if (doc.DocumentElement != null)
			{
				XmlElement results = DoCommands(doc);
				foreach (XmlElement collectionNode in results.SelectNodes("*"))
				{
					// Indexing the caches with result nodes registers those objects; the values
					// are not used.
					foreach (XmlElement referenceNode in collectionNode.SelectNodes("//reference"))
					{
						IReference reference = ((ENCReferences)References)[referenceNode];
					}
					foreach (XmlElement childCollectionNode in collectionNode.SelectNodes("//collection"))
					{
						ICollection childCollection = ((ENCCollections)Collections)[childCollectionNode];
					}
				}
				XmlNodeList cmdNodes = doc.DocumentElement.SelectNodes("*");
				XmlNodeList resNodes = results.SelectNodes("*");
				for (int pos = 0; pos < resNodes.Count; pos++)
				{
					// Only commands that asked for childReference load children. "root" and "home"
					// stand for the root and home collection keys.
					XmlNode attNode = cmdNodes[pos].SelectSingleNode("collection/@key");
					if (attNode != null && cmdNodes[pos].SelectSingleNode("collection/childReference") != null)
					{
						Key colKey;
						if (attNode.Value == "root")
						{
							colKey = RootCollectionKey;
						}
						else if (attNode.Value == "home")
						{
							colKey = LoggedInUserHomeCollectionKey;
						}
						else
						{
							colKey = new Key(attNode.Value);
						}
						ICollection cmdCol = Collections[colKey];
						if (!((ENCCollection)cmdCol).ChildrenChecked)
						{
							((ENCCollection)cmdCol).LoadChildren(resNodes[pos].SelectNodes("reference"));
						}
					}
					attNode = cmdNodes[pos].SelectSingleNode("reference/@key");
					if (attNode != null)
					{
						IReference reference = References[new Key(attNode.Value)];
						// Of the commands for a reference, the one whose result holds no
						// collection element is the child list.
						if (resNodes[pos].SelectNodes("collection").Count == 0)
						{
							ICollection child = reference.Target;
							if (!((ENCCollection)child).ChildrenChecked)
							{
								((ENCCollection)child).LoadChildren(resNodes[pos].SelectNodes("reference"));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// An uncached reference fetches its target plus children; a cached one with unchecked
		/// children fetches children only. The child commands fetch the children and the children's
		/// targets.
		/// </summary>
		private void AppendGetTargetCollectionCommands(XmlDocument doc, XmlElement n)
		{
			if (n.HasAttribute("key"))
			{
				XmlElement getDataCommand;
				bool loadChildren = false;
				if (!((ENCReferences)References).IsCached(new Key(n.GetAttribute("key"))))
				{
					getDataCommand = XmlCommand.AppendCommand(doc, "getData");
					XmlElement reference = (XmlElement) getDataCommand.AppendChild(doc.CreateElement("reference"));
					reference.SetAttribute("key", n.GetAttribute("key"));
					reference.AppendChild(doc.CreateElement("targetCollection"));
					getDataCommand.SetAttribute("depth", "initialize");
					loadChildren = true;
				}
				else
				{
					IReference referenceObject = References[new Key(n.GetAttribute("key"))];
					if (!((ENCCollection)referenceObject.Target).ChildrenChecked)
					{
						loadChildren = true;
					}
				}
				if (loadChildren)
				{
					getDataCommand = XmlCommand.AppendCommand(doc, "getData");
					XmlElement referenceCol = (XmlElement) getDataCommand.AppendChild(doc.CreateElement("reference"));
					referenceCol.SetAttribute("key", n.GetAttribute("key"));
					referenceCol = (XmlElement) referenceCol.AppendChild(doc.CreateElement("targetCollection"));
					XmlElement childReference = (XmlElement)referenceCol.AppendChild(doc.CreateElement("childReference"));
					childReference.SetAttribute("position", "all");
					getDataCommand.SetAttribute("depth", "initialize");
					getDataCommand = XmlCommand.AppendCommand(doc, "getData");
					referenceCol = (XmlElement) getDataCommand.AppendChild(doc.CreateElement("reference"));
					referenceCol.SetAttribute("key", n.GetAttribute("key"));
					referenceCol = (XmlElement) referenceCol.AppendChild(doc.CreateElement("targetCollection"));
					childReference = (XmlElement)referenceCol.AppendChild(doc.CreateElement("childReference"));
					childReference.SetAttribute("position", "all");
					childReference = (XmlElement)childReference.AppendChild(doc.CreateElement("targetCollection"));
					childReference.SetAttribute("position", "all");
					getDataCommand.SetAttribute("depth", "initialize");
				}
			}
		}

		/// <summary>
		/// The same pattern as above for a collection key, which may be "root" or "home".
		/// </summary>
		private void AppendGetCollectionCommands(XmlElement n, XmlDocument doc)
		{
			if (n.HasAttribute("key"))
			{
				XmlElement getDataCommand;
				bool loadChildren;
				Key colKey;
				if (n.GetAttribute("key") == "root")
				{
					colKey = RootCollectionKey;
				}
				else if (n.GetAttribute("key") == "home")
				{
					colKey = LoggedInUserHomeCollectionKey;
				}
				else
				{
					colKey = new Key(n.GetAttribute("key"));
				}
				if (!Collections.IsCached(colKey))
				{
					getDataCommand = XmlCommand.AppendCommand(doc, "getData");
					XmlElement collection = (XmlElement)getDataCommand.AppendChild(doc.CreateElement("collection"));
					collection.SetAttribute("key", n.GetAttribute("key"));
					getDataCommand.SetAttribute("depth", "initialize");
					loadChildren = true;
				}
				else
				{
					loadChildren = !((ENCCollection)Collections[colKey]).ChildrenChecked;
				}
				if (loadChildren)
				{
					getDataCommand = XmlCommand.AppendCommand(doc, "getData");
					XmlElement collection = (XmlElement)getDataCommand.AppendChild(doc.CreateElement("collection"));
					collection.SetAttribute("key", n.GetAttribute("key"));
					XmlElement childReference = (XmlElement)collection.AppendChild(doc.CreateElement("childReference"));
					childReference.SetAttribute("position", "all");
					getDataCommand.SetAttribute("depth", "initialize");

					getDataCommand = XmlCommand.AppendCommand(doc, "getData");
					collection = (XmlElement) getDataCommand.AppendChild(doc.CreateElement("collection"));
					collection.SetAttribute("key", n.GetAttribute("key"));
					childReference = (XmlElement)collection.AppendChild(doc.CreateElement("childReference"));
					childReference.SetAttribute("position", "all");
					childReference = (XmlElement)childReference.AppendChild(doc.CreateElement("targetCollection"));
					childReference.SetAttribute("position", "all");
					getDataCommand.SetAttribute("depth", "initialize");
				}
			}
		}

		/// <summary>
		/// "a/5/9" caches "a/5/" and "a/5/9/" and sets the group start to "a/5/".
		/// </summary>
		private void CacheExpandedNodePath(string nodePath)
		{
			string[] groups = nodePath.Split('/');
			string newGroup = groups[0] + "/";
			mNodePaths = new List<string>();
			for (int i = 1; i <= groups.GetUpperBound(0); i++)
			{
				newGroup = newGroup + groups[i] + "/";
				if (i == 1)
				{
					mNodePathStart = newGroup;
				}
				mNodePaths.Add(newGroup);
			}
		}
		#endregion

		#region Windows
        #region User Interface
        /// <summary>
        /// Static: it sets the wait cursor for the whole application, not for one connection.
        /// </summary>
        public static bool UseWaitCursor
        {
            get
            {
                return Application.UseWaitCursor;
            }
            set
            {
                if (value)
                {
                    Application.UseWaitCursor = value;
                }
                else
                {
                    Application.UseWaitCursor = value;
                }
            }
        }
        #endregion

        #endregion

        #region Accessors

		#region Privileges

		/// <summary>
		/// Gets this connection's privileges.
		/// </summary>
		public IPrivileges AccessPrivileges
		{
			get
			{
				return mGlobals.AccessPrivileges;
			}
		}
		#endregion
		#region Collections
		/// <summary>
		/// Gets this connection's collections.
		/// </summary>
		public ICollections Collections
		{
			get
			{
				return mGlobals.Collections;
			}
		}

		internal ENCCollectionTypeIcons CollectionTypeIcons
		{
			get
			{
				return mGlobals.CollectionTypeIcons;
			}
		}
		#endregion

		#region Collection Types
		/// <summary>
		/// Gets this connection's collection types.
		/// </summary>
		public ICollectionTypes CollectionTypes
		{
			get
			{
				return mGlobals.CollectionTypes;
			}
		}
		#endregion
		#region Fields
		internal ENCFieldTypes FieldTypes
		{
			get
			{
				return mGlobals.FieldTypes;
			}
		}

		#endregion
		#region Node paths

		#region Parameters
		/// <summary>
		/// Gets the value of the specified committed central database parameter.
		/// </summary>
		/// <param name="name">The name of the desired parameter.</param>
		public string GetParameterValue(string name)
		{
			return mGlobals.GetParameter(name);
		}
		/// <inheritdoc/>
		public void SetParameterValue(string name, string data)
		{
			// Stored on the server first, so a failed save leaves the cached value unchanged.
			ENCParameter parameter = new ENCParameter(this);
			parameter.Name = name;
			parameter.Value = data;
			((IENRootObject)parameter).Save();
			mGlobals.SetParameter(name, data);
		}

		/// <summary>
		/// Gets the value of the specified committed person parameter.
		/// </summary>
		/// <param name="name">The name of the desired parameter.</param>
		public string GetPersonParameterValue(string name)
		{
			return mGlobals.GetPersonParameter(name);
		}
		/// <inheritdoc/>
		public void SetPersonParameterValue(string name, string data)
		{
			// Kept in globals only. Person parameters are passed to the server when the web
			// connection is closed.
			mGlobals.SetPersonParameter(name, data);
		}
		#endregion

		internal ENCImplementations Implementations
		{
			get
			{
				return mGlobals.Implementations;
			}
		}
		/// <inheritdoc/>
		internal Assembly LoadAssembly(string path)
		{
			try
			{
				// Assembly.Load takes an assembly name, not a file path.
				return Assembly.Load(path);
			}
			catch (Exception error)
			{
				throw FrameworkException.Propagate("the assembly \"" + path + "\" could not be loaded because " + error.Message, error);
			}
		}
		internal Type LoadType(string assemblyName, string typeName, bool throwOnError)
		{
			Assembly asm = LoadAssembly(assemblyName);
			try
			{
				// With throwOnError false, an unknown type yields null instead of an exception.
				return asm.GetType(typeName, throwOnError);
			}
			catch (Exception error)
			{
				throw FrameworkException.Propagate("the type \"" + typeName + "\" could not be loaded because " + error.Message, error);
			}
		}
		/// <inheritdoc/>
		internal Type LoadType(string assemblyName, string typeName)
		{
			return LoadType(assemblyName, typeName, true);
		}
		/// <inheritdoc/>
		public object CreateInstance(string implementationName, params object[] args)
		{
			ENCImplementation implementation = Implementations[implementationName];
			if (implementation == null)
			{
				throw new ArgumentException("the implementation name \"" + implementationName + "\" is not recognized");
			}
			Type newType = LoadType(implementation.NETClientAssembly, implementation.NETClientClass);
			if (newType == null)
			{
				return null;
			}
			return Activator.CreateInstance(newType, args);
		}
		internal IENAddin LoadAddIn(AddinHost host, string typeName, XmlElement contents)
		{
			return LoadAddIn(host, typeName, contents, true);
		}

        internal IENAddin LoadAddIn(AddinHost host, string typeName, XmlElement contents, bool throwOnError)
        {
            ENCImplementation implementation = Implementations[typeName];
            if (implementation == null)
            {
                throw new FrameworkException("the implementation name \"" + typeName + "\" is not recognized");
            }
            Type newType = LoadType(implementation.NETClientAssembly, implementation.NETClientClass, throwOnError);
            if (newType == null)
                return null;
            object obj;
			// Any public two-parameter constructor counts, whatever its parameter types; the host
			// and contents are then passed to it.
			if (contents == null || !HasConstructorWithArguments(newType, 2))
			{
				obj = Activator.CreateInstance(newType, new object[] { host });
			}
			else
			{
				obj = Activator.CreateInstance(newType, new object[] { host, contents });
			}
            if (!(obj is IENAddin))
            {
                throw new InvalidCastException("the class \"" + typeName + "\" does not implement the IENAddIn interface");
            }
            return (IENAddin)obj;
        }

        private bool HasConstructorWithArguments(Type newType, int parameterCount)
        {
			foreach(ConstructorInfo info in newType.GetConstructors())
			{
                if (info.GetParameters().Length == parameterCount)
                    return true;
			}
            return false;
        }

		internal IENField LoadFieldAddin(ENCField field, string typeName, XmlElement contents)
		{
			ENCImplementation implementation = Implementations[typeName];
			if (implementation == null)
			{
				throw new FrameworkException("the implementation name \"" + typeName + "\" is not recognized");
			}
			Type newType = LoadType(implementation.NETClientAssembly, implementation.NETClientClass);
			object obj;
            if (contents == null || !HasConstructorWithArguments(newType, 2))
            {
                obj = Activator.CreateInstance(newType, new object[] { field });
            }
            else
            {
                obj = Activator.CreateInstance(newType, new object[] { field, contents });
            }
			if (!(obj is IENField))
			{
				throw new InvalidCastException("the class \"" + typeName + "\" does not implement the IENField interface");
			}
			return (IENField)obj;
		}

		/// <summary>
		/// The field's Tag must supply an EditType with a parameterless constructor, which must be
		/// a Control implementing IENFieldControl.
		/// </summary>
		internal static Control LoadFieldControl(IField field)
		{
			if (field.Tag == null)
			{
				throw new ArgumentException(string.Format("the add-in implementation for the field \"{0}\" can not be instantiated", ((IENNamedObject)field).Name));
			}
			Type newType = field.Tag.EditType;
			if (newType == null)
			{
				throw new ArgumentException(string.Format("the edit type of the field \"{0}\" is null", ((IENNamedObject)field).Name));
			}
			object obj = Activator.CreateInstance(newType);
			if (!(obj is Control))
			{
				throw new InvalidCastException(string.Format("the class \"{0}\" for the field \"{1}\" is not a control", newType.ToString(), ((IENNamedObject)field).Name));
			}
			if (!(obj is IENFieldControl))
			{
				throw new InvalidCastException(string.Format("the class \"{0}\" for the field \"{1}\" does not implement the IENFieldCtl interface", newType.ToString(), ((IENNamedObject)field).Name));
			}
			return (Control) obj;
		}
		#endregion
		#region Login/Session/Inbox
		/// <summary>
		/// Gets this connection's collection for the logged in user.
		/// </summary>
		public ICollection LoggedInUserHomeCollection
		{
			get
			{
				// Null before the connection is opened or after it is disposed.
				if (LoggedInUserHomeCollectionKey == null)
				{
					return null;
				}
				return mGlobals.Collections[LoggedInUserHomeCollectionKey];
			}
		}

		/// <summary>
		/// Gets the key for this connection's collection for the logged in user.
		/// </summary>
		public Key LoggedInUserHomeCollectionKey
		{
			get
			{
				if (mGlobals == null)
				{
					return null;
				}
				return mGlobals.LoggedInUserHomeCollectionKey;
			}
		}

		/// <summary>
		/// Returns true if the logged in person is an administrator at the central database that this connection is using.
		/// </summary>
		public bool LoggedInUserIsAdmin
		{
			get
			{
				return mGlobals.LoggedInUserIsAdmin;
			}
		}

		/// <summary>
		/// Gets the key of the logged in person for this connection at the central database that this connection is using.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if the action performed is invalid at this point on the connection.</exception>
		public Key LoggedInUserKey
		{
			get
			{
				// Unlike the home key, this throws instead of returning null when not open.
				if (mGlobals == null)
				{
					throw new InvalidOperationException("this connection is not open");
				}
				if (!IsOpen)
				{
					throw new InvalidOperationException("this connection is not open");
				}
				return mGlobals.LoggedInUserKey;
			}
		}
		/// <summary>
		/// Gets the logging modes being used by this instance.
		/// </summary>
		/// <value>A combination of logging mode flags</value>
		public LogModes LogModes
		{
			get
			{
				return logMode;
			}
			set
			{
				// The log file opens when WebSession is switched on and closes when it is switched
				// off. mGlobals must exist then. LogModesChanged fires only on an actual change.
				LogModes oldLogMode = logMode;
				if (logMode != value)
				{
					logMode = value;
					if ((logMode & LogModes.WebSession) != 0 && (oldLogMode & LogModes.WebSession) == 0)
					{
						mGlobals.Log.Open(LogPath);
						mGlobals.WriteLogStream("Log Opened: " + DateTime.Now.ToString());
					}
					else if ((logMode & LogModes.WebSession) == 0 && (oldLogMode & LogModes.WebSession) != 0)
					{
						mGlobals.WriteLogStream("Log Closed: " + DateTime.Now.ToString());
						mGlobals.Log.Close();
					}
					if (LogModesChanged != null)
					{
						LogModesChanged(this, new System.EventArgs());
					}
				}
			}
		}
		/// <summary>
		/// Gets the configured global add-ins.
		/// </summary>
		public IAddinHosts GlobalAddins
		{
			get
			{
				return mGlobals.GlobalAddins;
			}
		}
		/// <exclude/>
		internal IManagedContainer ManagedContainer
		{
			get
			{
				return mGlobals.ManagedContainer;
			}
		}

        #region Session
        private XmlDocument GetOpenSessionCommand()
        {
            XmlDocument commandDoc = new XmlDocument();
            XmlElement getCommand = XmlCommand.AppendCommand(commandDoc, "getData");
            XmlElement openSession = (XmlElement)getCommand.AppendChild(commandDoc.CreateElement("openSession"));
            openSession.SetAttribute("position", "all");
            return commandDoc;
        }

        internal IList<ENCSession> OpenSessions
        {
            get
            {
                IList<ENCSession> openSessions = new List<ENCSession>();
                // Posts a command on every read.
                XmlElement getResult = DoCommands(GetOpenSessionCommand());
                foreach (XmlElement sessionNode in getResult.SelectNodes("getData/session"))
                {
                    openSessions.Add(new ENCSession(this, sessionNode));
                }
                return openSessions;
            }
        }
        #endregion

        #region People
        /// <inheritdoc/>
        public IPeople People
        {
            get
            {
                return mGlobals.People;
            }
        }

        /// <inheritdoc/>
        internal IEnumerable<string> PredefinedAnnotations
        {
            get
            {
                return mGlobals.PredefinedAnnotations;
            }
        }
        #endregion

        #region References
        /// <inheritdoc/>
        public IReferences References
		{
			get
			{
				return mGlobals.References;
			}
		}
		#endregion
		public IENObject Resolve(XmlElement nodePath)
		{
			return mGlobals.Resolve(nodePath, null);
		}
		public IENObject Resolve(XmlElement nodePath, IENObject startingObject)
		{
			return mGlobals.Resolve(nodePath, startingObject);
		}
		/// <summary>
		/// Gets the key of this connection's collection that is a root node in the collection hierarchy.
		/// </summary>
		public Key RootCollectionKey
		{
			get
			{
				return mGlobals.RootCollectionKey;
			}
		}
		#region Sections
		/// <summary>
		/// Gets this connection's section types.
		/// </summary>
		public ISectionTypes SectionTypes
		{
			get
			{
				return mGlobals.SectionTypes;
			}
		}
		#endregion
		/// <summary>
		/// Gets this connection's session.
		/// </summary>
		public ISession Session
		{
			get
			{
				return mSession;
			}
		}

		internal string UnannotatedCollectionKeys
		{
			get
			{
				return mUnannotatedCollectionKeys;
			}
		}
		/// <summary>
		/// Gets this connection's user collection type's key.
		/// </summary>
		public Key UserCollectionTypeKey
		{
			get
			{
				return mGlobals.UserCollectionTypeKey;
			}
		}
		#endregion
		#endregion

		#region Logging

		/// <summary>
		/// Gets the log to be used to log the client's actions during this connection.
		/// </summary>
		public ENLog Log
		{
			get
			{
				if (mGlobals == null)
				{
					return null;
				}
				return mGlobals.Log;
			}
		}
		public void WriteLogStream(string log)
		{
			if (this.Log != null)
            {
                // For lines starting with "==>>", the text between the first and second ':' is
                // logged separately. "==>>x:y:z" passes "y", and a line without ':' throws.
                if (log.StartsWith("==>>"))
                {
                    Log.Write(log.Split(':')[1], log);
                }
                else
                    Log.Write(log);
            }
		}
		public void WriteLogStream(Exception ex, string messageSuffix, string title)
		{
			if (this.Log != null)
			{
				Log.Write(ex, messageSuffix, title);
			}
		}
		public void WriteLogStream(Exception ex, string title)
		{
			WriteLogStream(ex, "", title);
		}

		#endregion

		#region Reconnect

		/// <summary>
		/// Attempts to reconnect this connection to the central database after a failure.
		/// </summary>
		/// <param name="userName">The user account in which to reconnect this session.</param>
		/// <param name="password">The password for the user account.</param>
		public void Connect(string userName, string password)
		{
			// Reconnect is allowed only for the user who opened the connection, compared
			// case-insensitively.
			if (IsConnected)
			{
				throw new InvalidOperationException("this session is already connected to the central database");
			}
			if (!string.Equals(userName, mLoginID, StringComparison.CurrentCultureIgnoreCase))
			{
				throw new ArgumentException("the specified user name does not match the name of the user associated with this connection");
			}
			string step = "setting up connection to business tier";
			if (GoingOnline != null)
			{
				GoingOnline(this, new System.EventArgs());
			}
			try
			{
				// Versions are always validated on reconnect, and RefreshData then rebuilds the
				// globals.
				InitializeConnectedConnection(password, true);
				step = "initializing global variables";
				RefreshData(false, false);
			}
			catch (Exception ex)
			{
				// On failure the connection is forced offline and cached children are invalidated
				// before the error is raised.
				ForceWorkOffline();
				mGlobals.Collections.InvalidateCachedChildren();
				if (GoingOnlineFailed != null)
				{
					GoingOnlineFailed(this, new System.EventArgs());
				}
				Exception exception = null;
				try
				{
					// Rewraps the error in its own type with the step added. This needs a (string,
					// Exception) constructor; otherwise the original is thrown.
					exception = (Exception)Activator.CreateInstance(ex.GetType(), new object[] { "while " + step + ": " + ex.Message, ex });
				}
				catch (Exception)
				{
					// if the actual exception type used could not be re-instantiated, throw the real exception
					throw ex;
				}
				throw exception;
			}
			if (GoneOnline != null)
			{
				GoneOnline(this, new System.EventArgs());
			}
		}
		#endregion

        #region User Interface
        public void InitializeFormControlIcon(Form form)
        {
            string iconValue = this.GetParameterValue("Product Control Icon");
            if (iconValue != null && iconValue.Length > 0)
            {
                // The parameter holds the icon file bytes in base64.
                form.Icon = new Icon(new MemoryStream(Convert.FromBase64String(iconValue)));
            }
        }
        #endregion

        #region Encryption
        /// <inheritdoc/>
        public string EncryptString(string decryptedString)
        {
            // The server's public key is a base64 CSP blob. When none is returned, the string is
            // returned unchanged.
            string publicKey = mWebConnection.GetPublicKey();
            if(publicKey != null)
            {
                byte[] cspBlob = Convert.FromBase64String(publicKey);
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.ImportCspBlob(cspBlob);
                // UTF-16 bytes are encrypted with PKCS#1 v1.5 padding, since false selects no
                // OAEP. A 1024-bit key takes at most 117 bytes, i.e. 58 characters.
                byte[] decBytes = UnicodeEncoding.Unicode.GetBytes(decryptedString);
                byte[] encryptedBytes = rsa.Encrypt(decBytes, false);
                return Convert.ToBase64String(encryptedBytes);                 
            }
        
            return decryptedString;
        }
        
        #endregion
    }
}
