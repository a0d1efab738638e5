/*
 * Stores one named setting as a key and value pair, raising a change notification when either one
 * is changed.
 */
using Lib.ViewModels;

namespace Lib.Model;

public class Option : EditableViewModel
{
    private string _key;

    private string _value;

    public string Key
    {
        get
        {
            return _key;
        }
        set
        {
            // An ordinal string compare, so a change in case alone counts as a change and is
            // notified.
            if (!(value == _key))
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }
    }

    public string Value
    {
        get
        {
            return _value;
        }
        set
        {
            if (!(value == _value))
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }
    }
}
