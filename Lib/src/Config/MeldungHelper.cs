using System;

namespace Lib.Config
{
	/// <summary>
	/// Stand-in for the online licence registration on the maker's server, which cannot be reached
	/// from here: every message is refused, so no licence is registered or released through it.
	/// </summary>
	public static class MeldungHelper
	{
		public static Exception Registrieren(string lizenz)
		{
			return Melden(MeldungTyp.Registrieren);
		}

		public static Exception Deregistrieren()
		{
			return Melden(MeldungTyp.Deregistrieren);
		}

		private static Exception Melden(MeldungTyp typ)
		{
			Logger.Log($"MeldungHelper.Melden({typ}): Lizenzserver nicht erreichbar");
			return new ApplicationException("Der Lizenzserver ist nicht erreichbar. Die Lizenz kann nicht "
			                                + (typ == MeldungTyp.Registrieren ? "registriert" : "abgemeldet") + " werden.");
		}
	}
}
