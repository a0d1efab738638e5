/*
 * Stores one FaqId as a plain string property without change notification.
 */
using Lib.ViewModels;

namespace Lib.Model;
public class FaqReaded:EditableViewModel
{
    public string? FaqId { get; set; }
}
