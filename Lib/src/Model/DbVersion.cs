/*
 * Holds a version string under a string Id. Only Version notifies, and only when the text actually
 * changes; Id is a plain auto-property.
 */
namespace Lib.Model
{
    public class DbVersion : ViewModels.EditableViewModel
    {
        #region Backend Member
        private string _dbVersion;
        #endregion

        #region Properties

        public string Id { get; set; }

        public string Version
        {
            get
            {
                return _dbVersion;
            }
            set
            {
                if (value == _dbVersion) return;
                _dbVersion = value;
                OnPropertyChanged("Version");
            }
        }
        #endregion
    }
}
