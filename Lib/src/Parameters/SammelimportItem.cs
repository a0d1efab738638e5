/*
 * Represents one bank account row of a collective import with date range, error message and import
 * choice, raising PropertyChanged for each value that changes. FehlerMessage drives the state:
 * SetImport marks the row red and unselected when a message is present, green and selected when it
 * is empty.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Parameters
{
    public class SammelimportItem : INotifyPropertyChanged
    {
        private DateTime _von;
        private DateTime _bis;
        private string? _fehlerMessage;
        private bool _istRot;
        private bool _import;
        private bool _istGrün;

        public SammelimportItem()
        {
            // With no message yet this selects the row and marks it green, so a new item starts
            // set to import.
            SetImport();
        }

        public Bankkonto Bankkonto { get; set; } = null!;

        public DDBAC.Net.BACAccount? BacAccount { get; set; }

        /// <summary>
        /// Empty string when no account or no contact is set.
        /// </summary>
        public string KontaktId => BacAccount?.Contact != null ? BacAccount.Contact.CustomerSystemID : "";

        public DateTime Von
        {
            get { return _von; }
            set
            {
                // Returns early on an unchanged value so no notification fires.
                if (value.Equals(_von))
                {
                    return;
                }

                _von = value;
                OnPropertyChanged();
            }
        }

        public DateTime Bis
        {
            get { return _bis; }
            set
            {
                if (value.Equals(_bis))
                {
                    return;
                }

                _bis = value;
                OnPropertyChanged();
            }
        }

        public string? FehlerMessage
        {
            get { return _fehlerMessage; }
            set
            {
                if (value == _fehlerMessage)
                {
                    return;
                }

                _fehlerMessage = value;
                OnPropertyChanged();
                // Runs after the message notification; clearing the message re-selects the row
                // even if Import was turned off by hand.
                SetImport();
            }
        }

        private void SetImport()
        {
            // Null and empty both count as no error.
            var import = string.IsNullOrEmpty(_fehlerMessage);

            IstRot = !import;
            IstGrün = import;
            Import = import;
        }


        public bool IstRot
        {
            get { return _istRot; }
            private set
            {
                if (value == _istRot)
                {
                    return;
                }

                _istRot = value;
                OnPropertyChanged();
            }
        }

        public bool IstGrün
        {
            get { return _istGrün; }
            private set
            {
                if (value == _istGrün)
                {
                    return;
                }

                _istGrün = value;
                OnPropertyChanged();
            }
        }

        public bool Import
        {
            get { return _import; }
            set
            {
                if (value == _import)
                {
                    return;
                }

                _import = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built anew from both dates on every read, so it always reflects the current Von and Bis.
        /// </summary>
        public Periode Periode => new Periode(_von, _bis);

        public string? Bezeichnung => Bankkonto?.DisplayText;

        public event PropertyChangedEventHandler? PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // CallerMemberName supplies the calling property's name, so setters pass nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
