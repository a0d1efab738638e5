/*
 * Base model contract: settable Id and EditState, plus a Constructed method.
 */
using Lib.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Lib.Model
{
    public interface IModel
    {
        int Id { get; set; }

        EditState EditState { get; set; }

        void Constructed();
    }
}
