/*
 * Serializable container whose only content is an optional list of Slave rows.
 */
using System.Collections.Generic;

namespace Lib.Reports.Mieterhoehung
{
    [System.Serializable()]
	public class Master
	{
		public List<Slave>? Slave { get; set; }
	}
}
