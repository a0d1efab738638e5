using System;
using System.Collections.Generic;

namespace Lib.Extensions
{
    public class VersionString : IComparable<VersionString>
    {
        /// <summary>
        /// Always exactly four entries, with the first dotted part at index 0.
        /// </summary>
        private readonly List<int> _numbers;

        public VersionString(string version)
        {
            _numbers = new List<int> {0, 0, 0, 0};

            // A null or empty string leaves the version at 0.0.0.0.
            if (String.IsNullOrEmpty(version))
            {
                return;
            }

            string[] numbers = version.Split('.');

            if (numbers.Length > 0)
            {
                _numbers[0] = StringToInt(numbers[0]);
            }

            if (numbers.Length > 1)
            {
                _numbers[1] = StringToInt(numbers[1]);
            }

            if (numbers.Length > 2)
            {
                _numbers[2] = StringToInt(numbers[2]);
            }

            if (numbers.Length > 3)
            {
                _numbers[3] = StringToInt(numbers[3]);
            }
        }

        public List<int> Numbers => _numbers;

        private int StringToInt(string str)
        {
            // A failed parse, such as "beta" or the empty part in "1..2", yields 0 instead of
            // throwing.
            if (!Int32.TryParse(str, out int i))
            {
                i = 0;
            }

            return i;
        }

        public static bool ErsteGrößer(string str1,
                                       string str2)
        {
            return new VersionString(str1)
                  .IstGrößerThen(new VersionString(str2));
        }

        public static bool ErsteIstKleiner(string str1,
                                           string str2)
        {
            return new VersionString(str1)
                  .IstKleinerThen(new VersionString(str2));
        }

        public static bool SindGleich(string str1,
                                      string str2)
        {
            return new VersionString(str1)
                  .IstGleich(new VersionString(str2));
        }

        public bool IstGrößerThen(VersionString other)
        {
            return CompareTo(other) > 0;
        }

        public bool IstKleinerThen(VersionString other)
        {
            return CompareTo(other) < 0;
        }

        public bool IstGleich(VersionString other)
        {
            return CompareTo(other) == 0;
        }

        /// <returns>1: this &gt; other; -1: this &lt; other; 0: this == other</returns>
        public int CompareTo(VersionString other)
        {
            int result = Numbers[0].CompareTo(other.Numbers[0]);
            if (result == 0)
            {
                result = Numbers[1].CompareTo(other.Numbers[1]);
            }

            if (result == 0)
            {
                result = Numbers[2].CompareTo(other.Numbers[2]);
            }

            if (result == 0)
            {
                result = Numbers[3].CompareTo(other.Numbers[3]);
            }

            return result;
        }
    }
}
