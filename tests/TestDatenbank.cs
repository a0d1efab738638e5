using System;
using System.IO;
using Lib;
using Lib.DB;
using Xunit;

// The program keeps one open database at a time (DatabaseFactory.DatabaseKonstant): tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Copies the empty client database that the build makes (Leer.hv) into a fresh folder and opens
	/// it as the program's database, as the program does with a new client file.
	/// </summary>
	public static class TestDatenbank
	{
		public static string Öffnen()
		{
			var ziel = Path.Combine(Path.GetTempPath(), "hv-tests", Guid.NewGuid().ToString("N"), "Test.hv");
			Directory.CreateDirectory(Path.GetDirectoryName(ziel));
			File.Copy(Path.Combine(Global.ApplicationPath, "Leer.hv"), ziel);
			DatabaseFactory.ChangeDatabase(ziel);
			return ziel;
		}
	}
}
