/*
 * Base for models: the constructor marks each new instance as EditState.New, and Id starts at 0.
 */
using Lib.Enums;

namespace Lib.Model {
    public class BaseModel : IModel {
        protected BaseModel() => EditState = EditState.New;

        public int Id { get; set; }
        public EditState EditState { get; set; }

        public void Constructed() {
        }
    }
}
