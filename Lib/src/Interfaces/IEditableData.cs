using System.Windows;
namespace Lib.Interfaces
{
    /// <summary>
    /// Interface, das ermöglicht Dialoge zu beenden, in denen Daten geändert wurden, wenn DataChanged() true oder false zurückgibt.
    /// Wenn die änderung gespeichert werden sollen, dann wird zusätzlich SaveData() ausgeführt.
    /// </summary>
    public interface IEditableData
    {
        string Text { get; }

        //Gibt zurück, ob sich etwas geändert hat
        bool DataChanged();

        /// <summary>
        /// Callers can check CanClose before Close. If SaveData returned false, closing can drop
        /// unsaved changes.
        /// </summary>
        bool CanClose();

        /// <summary>
        /// Close may prompt the user, while CloseOhneFrage skips the prompt.
        /// </summary>
        void Close();

        //Speichert die Änderungen und gibt true zurück, wenn das Speichern erfolgreich war.
        //Es können nicht gespeicherte Änderungen übrig bleiben, wenn false zurückgeben wurde
        bool SaveData();

        //Schließt ohne zu fragen
        void CloseOhneFrage();


    }
}
