namespace Lib.BingMaps
{
    /// <summary>
    /// Kartenansichten als Enumeration
    /// Achtung, Reihenfolge ist so gewählt, dass Umwandlung Index - Enum funktioniert
    /// </summary>
    public enum MapView
    {
        /// <summary>
        /// The numbers are set explicitly and are not contiguous. Converting from an index depends
        /// on them staying as they are.
        /// </summary>
        RoadView = 1,        
        Automatic = 5 
    }
}
