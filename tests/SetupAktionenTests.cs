using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	public class SetupAktionenTests
	{
		private const string MainKey = @"Software\282F9014-29A1-471D-849E-314878F79251";

		private static string Run()
		{
			var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SetupAktionen.exe");
			var psi = new ProcessStartInfo(Type.GetType("Mono.Runtime") != null ? "mono" : exe,
				Type.GetType("Mono.Runtime") != null ? "\"" + exe + "\"" : "")
			{
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true
			};
			using var p = Process.Start(psi);
			var output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			Assert.Equal(0, p.ExitCode);
			return output;
		}

		[Fact]
		public void SchreibtDieSchluesselUndLaesstSieBeimZweitenLaufStehen()
		{
			var output = Run();
			Assert.Contains("Update Serienbrieffunktionalität", output);
			string hkey;
			using (var key = Registry.LocalMachine.OpenSubKey(MainKey))
			{
				Assert.NotNull(key);
				hkey = (string)key.GetValue("hkey");
				Assert.True(Guid.TryParse(hkey, out _));
			}
			using (var card = Registry.LocalMachine.OpenSubKey(@"Software\LogMeInRescueCallingCards\YOUR_REFERRAL_ID\Version"))
				Assert.Equal("agree", card.GetValue("Terms and Conditions"));

			Run();
			using (var key = Registry.LocalMachine.OpenSubKey(MainKey))
				Assert.Equal(hkey, key.GetValue("hkey"));
		}
	}
}
