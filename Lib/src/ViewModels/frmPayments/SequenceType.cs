namespace Lib.ViewModels.frmPayments
{
    /// <summary>
    /// Sequenztyp einer Lastschrift (TransferInfo.SequenzTyp): 0 für die erste Lastschrift eines
    /// Mandats, 1 für die folgenden; so trennt die Dateierzeugung beide Typen.
    /// </summary>
    public static class SequenceType
    {
        public const int Basislastschrift = 0;
        public const int Lastschrift = 1;
    }
}
