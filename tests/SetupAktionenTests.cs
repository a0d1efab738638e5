/*
 * Runs the setup actions against the local machine registry and checks the keys they leave. These
 * are a main key whose hkey value parses as a GUID, and a calling-card key whose Version subkey
 * holds agree under Terms and Conditions. Run asserts a zero exit code and returns the text
 * output. Both tests create or delete keys under HKLM, so they need write access there.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	public class SetupAktionenTests
	{
		private const string MainKey = @"Software\282F9014-29A1-471D-849E-314878F79251";
		private const string CallingCards = @"Software\LogMeInRescueCallingCards";

		private static string Run()
		{
			var output = Installation.SetupAktionen(out var exitCode);
			Assert.Equal(0, exitCode);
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

			// A second run must keep the stored hkey value rather than write a new GUID.
			Run();
			using (var key = Registry.LocalMachine.OpenSubKey(MainKey))
				Assert.Equal(hkey, key.GetValue("hkey"));
		}

		[Fact]
		public void LegtDieCallingCardAnAuchWennEineAndereSchonDaIst()
		{
			// The expected card is removed and a different card is created first, so the setup
			// must add its own key next to an existing one. The extra key is removed again in
			// finally.
			Registry.LocalMachine.DeleteSubKeyTree(CallingCards + @"\YOUR_REFERRAL_ID", false);
			Registry.LocalMachine.CreateSubKey(CallingCards + @"\ANDERE_ID").Close();
			try
			{
				Run();
				using (var card = Registry.LocalMachine.OpenSubKey(CallingCards + @"\YOUR_REFERRAL_ID\Version"))
					Assert.Equal("agree", card?.GetValue("Terms and Conditions"));
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(CallingCards + @"\ANDERE_ID", false);
			}
		}
	}
}
