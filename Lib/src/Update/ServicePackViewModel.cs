/*
 * Wraps UpdateInfos for display, turning each ServicepackInfo into a ServicePack. With null infos
 * the list stays empty and Version and Dateiname stay null, so callers can read ServicePacks
 * without a null check.
 */
using System.Collections.Generic;
using Lib.Annotations;

namespace Lib.Update
{
	public class ServicePackViewModel
	{
		public ServicePackViewModel([CanBeNull] UpdateInfos? infos)
		{
			ServicePacks = new List<ServicePack>();
			if (infos != null)
			{
				Version = infos.Version;
				Dateiname = infos.Dateiname;
				foreach (var item in infos.Infos)
				{
					ServicePacks.Add(new ServicePack(item));
				}
			}
		}

		public string? Version { get; set; }

		public string? Dateiname { get; set; }

		[NotNull]
		public List<ServicePack> ServicePacks { get; set; }
	}
}
