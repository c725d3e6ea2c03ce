using System;
using System.Diagnostics;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Monitors a user action (a menu item chosen, a button clicked, an autosave) for the length of a using block:
	/// it writes the start of the action to the log and makes it the log's current action (so that the commands
	/// posted meanwhile are marked with it), and when disposed writes the end of the action with the time it took
	/// and restores the action that was current before.
	/// </summary>
	public class ENLogMonitor : IDisposable
	{
		#region Data

		private ENLog mLog;
		private string mAction;
		private string mDescription;
		private string mPreviousAction;
		private Stopwatch mStopwatch;

		#endregion

		#region Constructors

		/// <summary>
		/// Starts monitoring an action that is not performed by a particular object.
		/// </summary>
		/// <param name="log">the log to write to; may be null, in which case nothing is monitored</param>
		/// <param name="methodName">the name of the method performing the action</param>
		/// <param name="description">a description of the action, such as "Save Button Clicked"</param>
		public ENLogMonitor(ENLog log, string methodName, string description)
			: this(log, null, methodName, description)
		{
		}

		/// <summary>
		/// Starts monitoring an action performed by an object, typically a control handling a user's request.
		/// </summary>
		/// <param name="log">the log to write to; may be null, in which case nothing is monitored</param>
		/// <param name="sender">the object performing the action (its type names the action); may be null</param>
		/// <param name="methodName">the name of the method performing the action</param>
		/// <param name="description">a description of the action, such as "Save Button Clicked"</param>
		public ENLogMonitor(ENLog log, object sender, string methodName, string description)
		{
			mLog = log;
			mAction = sender == null ? methodName : sender.GetType().Name + "." + methodName;
			mDescription = description;
			if (mLog != null)
			{
				mPreviousAction = mLog.CurrentAction;
				mLog.CurrentAction = mAction;
				mLog.Write(mAction, "==>> " + mAction + ": " + mDescription);
				mStopwatch = Stopwatch.StartNew();
			}
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Ends monitoring the action: writes its end and duration to the log and restores the previous current action.
		/// </summary>
		public void Dispose()
		{
			if (mLog == null)
			{
				return;
			}
			ENLog log = mLog;
			mLog = null;
			mStopwatch.Stop();
			log.Write(mAction, "<<== " + mAction + ": " + mDescription + " (" + mStopwatch.ElapsedMilliseconds + " ms)");
			log.CurrentAction = mPreviousAction;
		}

		#endregion
	}
}
