using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using Lib.Enums;
using Lib.Model;

namespace Lib.ViewModels
{
    /// <summary>
    /// Basisklasse für ein Business-Object
    /// </summary>
    [Serializable]
    public abstract class EditableViewModel : BaseViewModel, IDataErrorInfo, IModel
    {
        // Not serialized (Mono's Lazy<T> cannot be): a deserialized object gets a fresh tracker.
        [NonSerialized]
        private Lazy<ChangeTracker> _changeTracker;

        public int Id { get; set; }

        private bool _inConstruction = true;

        protected EditableViewModel()
        {
            // Lazy because the tracker subscribes to this object's events and may only be created
            // after construction.
            _changeTracker = new Lazy<ChangeTracker>(() => new ChangeTracker(this));
            EditState = EditState.New;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // During construction and loading, property sets neither mark the object Modified nor
            // start tracking.
            if (!_inConstruction)
            {
                if (EditState == EditState.Unchanged)
                {
                    // Wichtig: Änderungen am DataContext NACH der Initialisierung -> Objekt hat den Zustand 'Geändert'
                    EditState = EditState.Modified;
                }

                // Tracking starts on the first change after Constructed, so the snapshot is taken
                // at that point.
                if (ChangeTracker.Enabled == false)
                {
                    ChangeTracker.Enabled = true;
                }
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Merkt den Status des DataContext. Erst bei 'false' wird der ChangeTracker aktiv. 
        /// </summary>
        [Browsable(false)]
        public void Constructed()
        {
            _inConstruction = false;
        }

        public bool InConstruction => _inConstruction;

        /// <summary>
        /// Lazy-Instanz des ChangeTrackers -> Nach Initialisierung des DataContrext verfügbar.
        /// </summary>
        [Browsable(false)]
        public ChangeTracker ChangeTracker
        {
            get
            {
                if (_inConstruction)
                {
                    throw new ApplicationException("Bin noch in Konstruktion. Kann nicht ChangeTracker liefern!");
                }

                return (_changeTracker ??= new Lazy<ChangeTracker>(() => new ChangeTracker(this))).Value;
            }
        }

        /// <summary>
        /// Liefert den ursprünglichen Basiswert eines Propertys
        /// </summary>
        [Browsable(false)]
        public object OriginalValue(string propertyName)
        {
            // Throws KeyNotFoundException unless the property has changed since tracking began.
            return ChangeTracker.OriginalValues[propertyName];
        }

        /// <summary>
        /// Methode überschreiben, um eine individuelle Validierung vorzunehmen.
        /// Bei nicht erfüllten Kriterien werden Eigenschaften des Parameters result entsprechend befüllt.
        /// </summary>
        protected virtual void CustomValidate(EntityValidationResult result, string fieldName = null)
        {
        }

        public EntityValidationResult Validate(string fieldName = null)
        {
            var entityValidationResult = EntityValidator.Validate(this, fieldName);
            CustomValidate(entityValidationResult, fieldName);
            SetError(entityValidationResult);
            return entityValidationResult;
        }

        protected void SetError(EntityValidationResult result)
        {
            // Error holds only a general message; the detailed text comes from the indexer.
            Error = result.HasError 
                        ? "Der Datensatz enthält Fehler!" 
                        : string.Empty;
        }

        [Browsable(false)]
        public string this[string fieldName]
        {
            get
            {
                // The indexer validates the whole object on every call and sets Error as a side
                // effect; only the first message for the field is returned.
                EntityValidationResult entityValidationResult = Validate(fieldName);
                if (entityValidationResult.HasError)
                {
                    return entityValidationResult.Errors.First().ErrorMessage;
                }

                return null;
            }
        }

        [Browsable(false)]
        public string Error { get; private set; }
    }

    public class EntityValidationResult
    {
        public System.Collections.Generic.IList<ValidationResult> Errors { get; private set; }

        public bool HasError => Errors.Count > 0;

        public EntityValidationResult(System.Collections.Generic.IList<ValidationResult> errors = null)
        {
            Errors = errors ?? new System.Collections.Generic.List<ValidationResult>();
        }
    }
}
