/*
 * Reads and writes settings as string values keyed by name through OptionenManager. Typed
 * properties convert to and from those strings, and a missing key or an unparsable value yields
 * the property's default. Writes go to the store at once when the option's EditState is not
 * Unchanged.
 */
using System;
using System.Globalization;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
    public class Optionen
    {
        [NotNull]
        private readonly OptionenManager _manager;

        public Optionen(Database database)
        {
            _manager = new OptionenManager(database);
        }

        public Rundungstyp Rundungstyp
        {
            // The enum is stored as its integer value, with 0 when nothing is stored.
            get => (Rundungstyp)GetValue("Wirtschaftsplan_Rundungstyp", 0);
            set => SetValue("Wirtschaftsplan_Rundungstyp", (int)value);
        }

        public int Rundungszahl
        {
            get => GetValue("Wirtschaftsplan_Rundungszahl", 1);
            set => SetValue("Wirtschaftsplan_Rundungszahl", value);
        }

        public bool AlleKontoauszügeAnzeigen
        {
            get => GetValue("AlleKontoauszügeAnzeigen", true);
            set => SetValue("AlleKontoauszügeAnzeigen", value);
        }

        public bool NurOnlineBankkontenAnzeigen
        {
            get => GetValue("NurOnlineBankkontenAnzeigen", false);
            set => SetValue("NurOnlineBankkontenAnzeigen", value);
        }

        /// <summary>
        /// bool.TryParse accepts "True" or "False" in any letter case; anything else yields
        /// defaultValue.
        /// </summary>
        private bool GetValue(string key, bool defaultValue)
        {
            if (bool.TryParse(GetValue(key, defaultValue.ToString()), out var result))
            {
                return result;
            }

            return defaultValue;
        }

        private void SetValue(string key, bool value)
        {
            // The invariant culture makes the stored text "True" or "False".
            SetValue(key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The stored text must be a whole number; any other text yields defaultValue.
        /// </summary>
        private int GetValue(string key, int defaultValue)
        {
            if (int.TryParse(GetValue(key, defaultValue.ToString()), out var result))
            {
                return result;
            }

            return defaultValue;
        }

        private void SetValue(string key, int value)
        {
            SetValue(key, value.ToString());
        }

        /// <summary>
        /// Each property read queries the store again, since nothing is cached here.
        /// </summary>
        private string GetValue(string key, string defaultValue)
        {
            var option = _manager.SelectByKey(key, false);
            if (option != null)
            {
                return option.Value;
            }

            return defaultValue;
        }

        /// <summary>
        /// An existing option is changed in place, otherwise a new one is built. Update runs only
        /// when its EditState is not Unchanged.
        /// </summary>
        private void SetValue(string key, string value)
        {
            var option = _manager.SelectByKey(key, false);
            if (option != null)
            {
                option.Value = value;
            }
            else
            {
                option = new Option
                         {
                             Key = key,
                             Value = value
                         };
            }

            if (option.EditState != EditState.Unchanged)
            {
                _manager.Update(option);
            }
        }
    }
}
