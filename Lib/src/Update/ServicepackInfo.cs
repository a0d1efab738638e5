/*
 * One service pack entry as read from the update JSON: a header and its text lines.
 */
using System.Collections.Generic;

namespace Lib.Update
{
	public class ServicepackInfo
	{
		public string? Header { get; set; }

		public List<string>? Lines { get; set; }
	}
}
