// Stand-in for System.Data.OleDb.OleDbSchemaGuid: the schema row set that the code asks the Jet
// provider for (relations).
namespace System.Data.OleDb
{
	public sealed class OleDbSchemaGuid
	{
		public static readonly Guid Foreign_Keys = new Guid("c8b522c4-5cf3-11ce-ade5-00aa0044773d");
	}
}
