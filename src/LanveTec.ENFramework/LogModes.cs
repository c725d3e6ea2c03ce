using System;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// How a connection runs and what it logs. The values that the ENService web service also
	/// knows (its LogMode) have its numbers.
	/// </summary>
	[Flags]
	public enum LogModes
	{
		None = 0,
		Nothing = None,
		/// <summary>No message boxes: errors are only logged.</summary>
		NonInteractive = 64,
		/// <summary>A batch run: nothing is asked of a user.</summary>
		BATCH = 128,
		/// <summary>Log the time each command takes.</summary>
		Interval = 32,
		/// <summary>Log the commands and results of the web session.</summary>
		WebSession = 1,
		/// <summary>Encrypt what is logged and stored offline.</summary>
		Encrypt = 256,
		/// <summary>Nothing is edited in place in the tree: a new or renamed item is not opened for editing.</summary>
		MessageDialog = 512
	}
}
