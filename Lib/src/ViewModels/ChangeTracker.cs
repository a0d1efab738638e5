/*
 * Records which properties of an INotifyPropertyChanged object change while tracking is on,
 * together with their earlier values. Switching Enabled on snapshots the readable public
 * properties by reflection; after that each PropertyChanged event adds its property name to the
 * changed set. OriginalValues pairs each changed name with its snapshot value, and Changes reads
 * the current value by reflection, so both report the same names. Clear empties the changed set
 * and then either takes a fresh snapshot or drops it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Lib.ViewModels
{
    /// <summary>
    /// Mit Hilfe dieser Klasse kann leicht nachvollzogen werden, welche Werte eines Objektes geändert wurden.
    /// Sobald der ChangeTracker aktiv ist (Trackingwert = true), werden Änderungen an Feldern vermerkt. Eine Änderung ist als solche gekennzeichnet, 
    /// sobald der Set-Block einer Dateneigenschaft ausgeführt wird.
    /// Beim Aktivieren werden die ursprünglichen Werte des Objektes im ChangeTracker gespeichert.
    /// </summary>
    [Serializable]
    public class ChangeTracker
    {
        private readonly object _objectToTrack;
        private bool _enabled;
        private readonly Dictionary<string, object> _originalValues = new Dictionary<string, object>();
        private readonly HashSet<string> _changedProperties = new HashSet<string>();

        public ChangeTracker(object objectToTrack)
        {
            _objectToTrack = objectToTrack;

            // A null object also fails this test and gets the ArgumentException.
            if (objectToTrack is INotifyPropertyChanged model)
            {
                model.PropertyChanged += TrackChange;
            }
            else throw new ArgumentException("Object to track does not support INotifyPropertyChanged", nameof(objectToTrack));
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Only the false-to-true switch takes a snapshot: setting true again keeps the old
                // baseline, and setting false keeps both the baseline and the changes.
                if (_enabled == false && value)
                {
                    CopyOriginalValues();
                }
                _enabled = value;
            }
        }

        public void Clear()
        {
            _changedProperties.Clear();
            if (_enabled)
            {
                CopyOriginalValues();
            }
            else
            {
                _originalValues.Clear();
            }
        }

        public Dictionary<string, object> OriginalValues
        {
            get
            {
                Dictionary<string, object> localOriginalValues = new Dictionary<string, object>();
                foreach (string changedProperty in _changedProperties)
                {
                    // Example: Name was "A" when tracking was enabled and is then set to "B"; this
                    // yields {Name: "A"} and Changes yields {Name: "B"}.
                    localOriginalValues.Add(changedProperty, _originalValues[changedProperty]);
                }

                return localOriginalValues;
            }
        }

        public Dictionary<string, object> Changes
        {
            get
            {
                Type trackedType = _objectToTrack.GetType();
                Dictionary<string, object> changedValues = new Dictionary<string, object>();

                foreach (string propName in _changedProperties)
                {
                    changedValues.Add(propName, trackedType.GetProperty(propName).GetValue(_objectToTrack, null));
                }

                return changedValues;
            }
        }

        private void TrackChange(object sender, PropertyChangedEventArgs args)
        {
            if (Enabled == false)
            {
                return;
            }
            // A null or empty name means all properties may have changed, so every snapshot name
            // is marked.
            if (string.IsNullOrEmpty(args.PropertyName))
            {
                _changedProperties.UnionWith(_originalValues.Keys);
                return;
            }
            _changedProperties.Add(args.PropertyName);
        }

        private void CopyOriginalValues()
        {
            _originalValues.Clear();

            List<PropertyInfo> properties = _objectToTrack.GetType().GetProperties().ToList();

            foreach (PropertyInfo prop in properties)
            {
                // The name Item is skipped, which covers the default indexer, because an indexer
                // cannot be read with a null index; the ChangeTracker property is left out of its
                // own snapshot.
                if (prop.CanRead && prop.Name != "Item" && prop.Name != nameof(ChangeTracker))
                {
                    _originalValues.Add(prop.Name, prop.GetValue(_objectToTrack, null));
                }
            }
        }
    }
}
