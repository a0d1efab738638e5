/*
 * Plain settable pair of a minimum and a maximum number of bank days.
 */
namespace Lib.Parameters
{
    public class MinMaxBanktage
    {
        public int MinTage { get; set; }

        public int MaxTage { get; set; }
    }
}
