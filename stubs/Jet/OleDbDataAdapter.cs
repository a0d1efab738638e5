// Stand-in for System.Data.OleDb.OleDbDataAdapter (Jet provider): fills DataSets through the
// command's reader (DbDataAdapter does the work).
using System.Data.Common;

namespace System.Data.OleDb
{
	public sealed class OleDbDataAdapter : DbDataAdapter
	{
		public OleDbDataAdapter()
		{
		}

		public OleDbDataAdapter(OleDbCommand selectCommand)
		{
			SelectCommand = selectCommand;
		}
	}
}
