/*
 * Contract to handle menu clicks and switch the menu on or off.
 */
using System.Windows;

namespace Lib.Interfaces
{
    public interface IClickSupport
    {
        void Menü_Click(object sender, RoutedEventArgs e);
        void AktivateMenü(bool aktivate);
    }
}
