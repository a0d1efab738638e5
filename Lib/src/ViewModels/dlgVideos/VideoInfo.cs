/*
 * Defines the data shape for one video entry and the wrapper list that the JSON serializer fills.
 * Datum is derived from DatumString each time it is read, never stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Lib.Annotations;

namespace Lib.ViewModels.dlgVideos
{
    public class VideoInfo
    {
        public string    PlayoutId { [CanBeNull] get; set; }
        public string    Titel { [CanBeNull] get; set; }
        public string    Beschreibung { [CanBeNull] get; set; }
        public string    DatumString { [CanBeNull] get; set; }
        public string    Länge { [CanBeNull] get; set; }
        public DateTime? Datum => GetDatumAusString( DatumString );

        /// <summary>
        /// Parses with the German culture settings; null, empty or unparseable text gives null
        /// instead of throwing.
        /// </summary>
        private static DateTime? GetDatumAusString( [CanBeNull] string str )
        {
            if( DateTime.TryParse( str, Settings.CultureDe, DateTimeStyles.None, out DateTime result ) )
                return result;
            return null;
        }
    }


    [DataContract]
    public class VideoInfos
    {
        [DataMember]
        public List<VideoInfo> Infos { get; set; }
    }
}
