// Stand-in for the sev.DTA component (class sevSoft.DTA): payment files. This stand-in has no
// licensing of its own: the serial number handed to the constructor is kept and checked by nothing.
namespace sevSoft
{
    public partial class DTA
    {
        private static string _seriennummer;

        public DTA(string seriennummer)
        {
            _seriennummer = seriennummer;
        }
    }
}
