/*
 * Menu click contract taking StringsEventArgs instead of RoutedEventArgs.
 */
using Lib.Events;

namespace Lib.Interfaces
{
    public interface IStringMenüSupport
    {
        void Menü_Click(object sender, StringsEventArgs e);
    }
}
