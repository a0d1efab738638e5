/*
 * JSON contract of the update description: the published version, the downloadable file name and
 * the service pack entries, each read from the member of the same name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Lib.Annotations;

namespace Lib.Update
{

	[DataContract]
	public class UpdateInfos
	{
		public UpdateInfos()
		{
			Infos = new List<ServicepackInfo>();
		}

		[DataMember]
		public string? Version { get; set; }

		[DataMember]
		public string? Dateiname { get; set; }

		[DataMember]
		[NotNull]
		public List<ServicepackInfo> Infos { get; set; }
	}
}
