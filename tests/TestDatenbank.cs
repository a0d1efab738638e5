using System;
using System.Diagnostics;
using System.IO;
using Lib;
using Lib.DB;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The program keeps one open database at a time (DatabaseFactory.DatabaseKonstant): tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// Before any test, as before the program's first start, the installer's step runs.
[assembly: TestFramework("Tests.Installation", "Tests")]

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

	/// <summary>
	/// The test framework runs the installer's step first: SetupAktionen writes the program's registry
	/// key, which the program reads at its start (RegistryReader).
	/// </summary>
	public class Installation : XunitTestFramework
	{
		public Installation(IMessageSink messageSink) : base(messageSink)
		{
			SetupAktionen(out _);
		}

		/// <summary>Runs SetupAktionen.exe (on Mono through mono) and returns what it printed.</summary>
		public static string SetupAktionen(out int exitCode)
		{
			var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SetupAktionen.exe");
			var mono = Type.GetType("Mono.Runtime") != null;
			var psi = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "")
			{
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true
			};
			using var p = Process.Start(psi);
			var output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			exitCode = p.ExitCode;
			return output;
		}
	}
}
