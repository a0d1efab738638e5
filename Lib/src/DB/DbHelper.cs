/*
 * Tells whether a database's stored version reaches a minimum by ordinal string comparison; any
 * exception yields false.
 */
using Lib.Manager;
using Lib.Model;

namespace Lib.DB
{
	public class DbHelper
	{
		public static bool CheckActualDbVersion(Database database, string minVersion)
		{
			try
			{
				var x = new SystemdataManager(database).SelectById(null);
				return string.CompareOrdinal(minVersion, x.DbVersion) <= 0;
			}
			catch
			{
				return false;
			}
		}
	}
}
