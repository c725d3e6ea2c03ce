using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// The trace log of a client: a plain text file to which the client writes what it does
	/// (the user's actions, the commands it posts and the replies, and its errors) while the log is open.
	/// While it is closed, writing to it does nothing. It also keeps the name of the user action being performed.
	/// </summary>
	public class ENLog
	{
		#region Data

		private readonly object mLock = new object();
		private StreamWriter mWriter;
		private string mCurrentAction;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the name of the user action being performed (set by an <see cref="LanveTec.ENFramework.Client.ENLogMonitor"/>),
		/// or null if none is being performed.
		/// </summary>
		public string CurrentAction
		{
			get
			{
				return mCurrentAction;
			}
			internal set
			{
				mCurrentAction = value;
			}
		}

		#endregion

		#region Open and Close

		/// <summary>
		/// Opens the log, appending to the file at the given path (which is created if it doesn't exist).
		/// If the log is already open, it is closed first.
		/// </summary>
		/// <param name="path">the path of the log file</param>
		public void Open(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			lock (mLock)
			{
				CloseWriter();
				FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
				mWriter = new StreamWriter(stream, Encoding.UTF8);
				mWriter.AutoFlush = true;
			}
		}

		/// <summary>
		/// Closes the log; later writes do nothing until it is opened again.
		/// </summary>
		public void Close()
		{
			lock (mLock)
			{
				CloseWriter();
			}
		}

		private void CloseWriter()
		{
			if (mWriter != null)
			{
				try
				{
					mWriter.Close();
				}
				finally
				{
					mWriter = null;
				}
			}
		}

		#endregion

		#region Write

		/// <summary>
		/// Writes a line to the log, if it is open.
		/// </summary>
		/// <param name="message">the text to write</param>
		public void Write(string message)
		{
			Write(null, message);
		}

		/// <summary>
		/// Writes a line about an action to the log, if it is open; the action's name is written before the text unless the text names it.
		/// </summary>
		/// <param name="action">the name of the action (such as "SectionView.mHideBoxMenu_Click"); may be null</param>
		/// <param name="message">the text to write</param>
		public void Write(string action, string message)
		{
			if (mWriter == null)
			{
				return;
			}
			StringBuilder line = new StringBuilder();
			line.Append(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture));
			line.Append('\t');
			if (action != null && action.Trim().Length > 0 && (message == null || message.IndexOf(action.Trim(), StringComparison.Ordinal) < 0))
			{
				line.Append('[').Append(action.Trim()).Append("] ");
			}
			line.Append(message);
			WriteLine(line.ToString());
		}

		/// <summary>
		/// Writes a user event handled by a method (such as a button click) to the log, if it is open.
		/// </summary>
		/// <param name="type">the type whose method handles the event</param>
		/// <param name="methodName">the name of the method</param>
		/// <param name="description">a description of the event, such as "Remove Button Clicked"</param>
		public void Write(Type type, string methodName, string description)
		{
			string action = type == null ? methodName : type.Name + "." + methodName;
			Write(action, "==>> " + action + ": " + description);
		}

		/// <summary>
		/// Writes an error to the log, if it is open: the title, the exception with its stack trace,
		/// and the text that was shown to the user after the error's description.
		/// </summary>
		/// <param name="ex">the error</param>
		/// <param name="messageSuffix">the text that followed the error's description (may be empty or null)</param>
		/// <param name="title">the title of the error report</param>
		public void Write(Exception ex, string messageSuffix, string title)
		{
			if (mWriter == null)
			{
				return;
			}
			StringBuilder text = new StringBuilder();
			text.Append("Error");
			if (title != null && title.Length > 0)
			{
				text.Append(": ").Append(title);
			}
			text.Append(Environment.NewLine);
			text.Append(ex == null ? "(no exception)" : ex.ToString());
			if (messageSuffix != null && messageSuffix.Trim().Length > 0)
			{
				text.Append(Environment.NewLine).Append(messageSuffix.Trim());
			}
			Write(null, text.ToString());
		}

		private void WriteLine(string line)
		{
			lock (mLock)
			{
				if (mWriter == null)
				{
					return;
				}
				try
				{
					mWriter.WriteLine(line);
				}
				catch (IOException)
				{
					// a log that can't be written must not stop the client
				}
				catch (ObjectDisposedException)
				{
					mWriter = null;
				}
			}
		}

		#endregion
	}
}
