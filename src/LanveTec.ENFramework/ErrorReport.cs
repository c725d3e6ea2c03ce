using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Reports errors: writes them to the log of the connection (and to the trace) and, unless the connection
	/// runs non-interactively or in batch, shows them to the user in a message box.
	/// </summary>
	public static class ErrorReport
	{
		#region Write

		/// <summary>
		/// Writes an error to the log without showing it.
		/// </summary>
		/// <param name="error">the error</param>
		/// <param name="title">what was being done, such as "Error Saving"</param>
		/// <param name="connection">the connection in whose log to write; may be null</param>
		public static void Write(Exception error, string title, IConnection connection)
		{
			Write(error, "", title, connection);
		}

		/// <summary>
		/// Writes an error to the log without showing it.
		/// </summary>
		/// <param name="error">the error</param>
		/// <param name="messageSuffix">text that follows the error's description, such as a question put to the user</param>
		/// <param name="title">what was being done, such as "Error Saving"</param>
		/// <param name="connection">the connection in whose log to write; may be null</param>
		public static void Write(Exception error, string messageSuffix, string title, IConnection connection)
		{
			Trace.WriteLine((title == null ? "Error" : title) + ": " + (error == null ? "(no exception)" : error.ToString()));
			ENCConnection clientConnection = connection as ENCConnection;
			if (clientConnection != null)
			{
				try
				{
					clientConnection.WriteLogStream(error, messageSuffix ?? "", title);
				}
				catch (Exception)
				{
					// reporting an error must not raise another one
				}
			}
		}

		#endregion

		#region Show

		/// <summary>
		/// Writes an error to the log and shows it to the user with an OK button.
		/// </summary>
		/// <param name="error">the error</param>
		/// <param name="title">what was being done, such as "Error Saving"; the caption of the message box</param>
		/// <param name="connection">the connection in whose log to write; may be null</param>
		/// <returns>the button chosen</returns>
		public static DialogResult Show(Exception error, string title, IConnection connection)
		{
			return Show(error, "", title, MessageBoxButtons.OK, MessageBoxIcon.Error, connection);
		}

		/// <summary>
		/// Writes an error to the log and shows it to the user, followed by a message (such as a question).
		/// </summary>
		/// <param name="error">the error</param>
		/// <param name="messageSuffix">the text to show after the error's description</param>
		/// <param name="title">what was being done, such as "Error Saving"; the caption of the message box</param>
		/// <param name="buttons">the buttons of the message box</param>
		/// <param name="connection">the connection in whose log to write; may be null</param>
		/// <returns>the button chosen</returns>
		public static DialogResult Show(Exception error, string messageSuffix, string title, MessageBoxButtons buttons, IConnection connection)
		{
			return Show(error, messageSuffix, title, buttons, MessageBoxIcon.Error, connection);
		}

		/// <summary>
		/// Writes an error to the log and shows it to the user, followed by a message (such as a question).
		/// If the connection runs non-interactively (<see cref="LogModes.NonInteractive"/> or <see cref="LogModes.BATCH"/>), nothing is shown
		/// and the negative answer is returned (OK for OK, No for Yes/No, Cancel where there is a Cancel button).
		/// </summary>
		/// <param name="error">the error</param>
		/// <param name="messageSuffix">the text to show after the error's description</param>
		/// <param name="title">what was being done, such as "Error Saving"; the caption of the message box</param>
		/// <param name="buttons">the buttons of the message box</param>
		/// <param name="icon">the icon of the message box</param>
		/// <param name="connection">the connection in whose log to write; may be null</param>
		/// <returns>the button chosen</returns>
		public static DialogResult Show(Exception error, string messageSuffix, string title, MessageBoxButtons buttons, MessageBoxIcon icon, IConnection connection)
		{
			Write(error, messageSuffix, title, connection);
			if (!IsInteractive(connection))
			{
				return NegativeResult(buttons);
			}
			bool waitCursor = Application.UseWaitCursor;
			Application.UseWaitCursor = false;
			try
			{
				return MessageBox.Show(MessageText(error, messageSuffix), title ?? "Error", buttons, icon);
			}
			finally
			{
				Application.UseWaitCursor = waitCursor;
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Tells whether errors may be shown to the user of a connection.
		/// </summary>
		private static bool IsInteractive(IConnection connection)
		{
			ENCConnection clientConnection = connection as ENCConnection;
			return clientConnection == null || (clientConnection.LogModes & (LogModes.NonInteractive | LogModes.BATCH)) == 0;
		}

		/// <summary>
		/// Composes the text shown: "Sorry, " and the error's message, then the suffix after a blank line.
		/// </summary>
		private static string MessageText(Exception error, string messageSuffix)
		{
			string message = error == null || error.Message == null ? "" : error.Message.Trim();
			if (message.Length == 0)
			{
				message = "an unknown error occurred";
			}
			string text = "Sorry, " + message;
			if (!text.EndsWith(".") && !text.EndsWith("!") && !text.EndsWith("?"))
			{
				text += ".";
			}
			if (messageSuffix != null && messageSuffix.Trim().Length > 0)
			{
				text += messageSuffix.StartsWith("\n") || messageSuffix.StartsWith("\r") ? messageSuffix : "\n\n" + messageSuffix;
			}
			return text;
		}

		/// <summary>
		/// Gets the answer assumed when no one can be asked.
		/// </summary>
		private static DialogResult NegativeResult(MessageBoxButtons buttons)
		{
			switch (buttons)
			{
				case MessageBoxButtons.OKCancel:
				case MessageBoxButtons.YesNoCancel:
				case MessageBoxButtons.RetryCancel:
					return DialogResult.Cancel;
				case MessageBoxButtons.YesNo:
					return DialogResult.No;
				case MessageBoxButtons.AbortRetryIgnore:
					return DialogResult.Abort;
				default:
					return DialogResult.OK;
			}
		}

		#endregion
	}
}
