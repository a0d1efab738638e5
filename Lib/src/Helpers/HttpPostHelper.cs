using System;

namespace Lib.Helpers
{
	/// <summary>
	/// Stand-in for the date query on the maker's server, which cannot be reached from here. It
	/// always fails, so RegSettings.GetOnlineDatum falls back to today's local date.
	/// </summary>
	public static class HttpPostHelper
	{
		public static DateTime GetDateTimeOnline()
		{
			throw new InvalidOperationException("Der Zeitserver ist nicht erreichbar.");
		}
	}
}
