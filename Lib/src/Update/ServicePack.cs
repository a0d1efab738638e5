/*
 * Display item for one ServicepackInfo: the header becomes Bezeichnung, and each line becomes a
 * LogEintrag in the same order.
 */
using System.Collections.Generic;

namespace Lib.Update
{
	public class ServicePack
	{
		public ServicePack(ServicepackInfo info)
		{
			Bezeichnung = info.Header;
			Logs = new List<LogEintrag>();
			foreach (var text in info.Lines)
			{
				Logs.Add(new LogEintrag(text));
			}
		}

		public string Bezeichnung { get; set; }

		public bool IsExpanded { get; set; }

		public List<LogEintrag> Logs { get; set; }
	}
}
