/*
 * Base for the editable row types; each new instance starts in EditState New.
 */
using Lib.Enums;
using Lib.Model;

namespace Lib.DB.Update._2016
{
    public abstract class EditableViewModel2016 : ViewModelBase2016, IModel2016
    {
        protected EditableViewModel2016()
        {
            EditState = EditState.New;
        }
    }
}
