/*
 * Event payload carrying one boolean, which handlers may still change after construction.
 */
namespace Lib.Events
{
    public class BoolEventArgs : System.EventArgs
    {
        public bool Value { get; set; }
        public BoolEventArgs(bool value)
        {
            this.Value = value;
        }
    }
}
