using System;
using System.Diagnostics;

namespace AlmeZo.SMEX.Utilities
{
	/// <summary>
	/// The debug log. Each line goes through System.Diagnostics.Trace, with where it was written as
	/// its category, so whoever runs the code chooses where the lines go with a trace listener.
	/// </summary>
	public static class utilDebug
	{
		/// <summary>
		/// Writes a message.
		/// </summary>
		public static void LogMsg(string msg, string where)
		{
			Trace.WriteLine(msg, where);
		}

		/// <summary>
		/// Writes an exception that was caught and handled.
		/// </summary>
		public static void LogException(Exception e, string where)
		{
			Trace.WriteLine(e.ToString(), where);
		}
	}
}
