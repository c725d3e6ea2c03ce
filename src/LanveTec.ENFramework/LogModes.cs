using System;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// How a connection runs and what it logs.
	/// </summary>
	[Flags]
	public enum LogModes
	{
		None = 0,
		Nothing = None,
		/// <summary>No message boxes: errors are only logged.</summary>
		NonInteractive = 1,
		/// <summary>A batch run: nothing is asked of a user.</summary>
		BATCH = 2,
		/// <summary>Log the time each command takes.</summary>
		Interval = 4,
		/// <summary>Log the commands and results of the web session.</summary>
		WebSession = 8,
		/// <summary>Encrypt what is logged and stored offline.</summary>
		Encrypt = 16
	}
}
