/*
 * Reads the application name from Global.AppSettings once at construction, turning null into an
 * empty string. It exposes both the full name and a shortened name cut at the marker "SP".
 */
using Lib.Annotations;

namespace Lib.ViewModels
{
    public class DlgUmfrageViewModel : BaseViewModel
    {
        public DlgUmfrageViewModel()
        {
            AppNameWithSp = Global.AppSettings.AppName ?? "";
            AppName = GetStringOhneSp(AppNameWithSp);
        }

        private string _appNameWithSp;
        public string AppNameWithSp
        {
            get => _appNameWithSp;
            set
            {
                if (value == _appNameWithSp) return;
                _appNameWithSp = value;
                OnPropertyChanged();
            }
        }

        private string _appName;
        public string AppName
        {
            get => _appName;
            set
            {
                if (value == _appName) return;
                _appName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Cuts at the first case-sensitive "SP" and trims the rest, so "Abc 5 SP2" becomes "Abc
        /// 5". A string with no "SP", or with "SP" at position 0, is returned unchanged.
        /// </summary>
        private string GetStringOhneSp([NotNull] string appBezeichnung)
        {
            var name = appBezeichnung;

            var pos = appBezeichnung.IndexOf("SP", System.StringComparison.Ordinal);
            if (pos > 0)
            {
                name = name.Substring(0, pos).Trim();
            }
            
            return name;
        }
    }
}
