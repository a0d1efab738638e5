/*
 * Loads a list of video entries as JSON from a URL and exposes it with change notification, along
 * with a selected entry. The constructor calls GetInfos without a URL, so the default address from
 * OnlineHelper is used. GetInhalt fetches the text, and DataContractJsonSerializer turns it into a
 * VideoInfos object.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using Lib.Annotations;
using Lib.Helpers;

namespace Lib.ViewModels.dlgVideos
{
	public class DlgVideosViewModel : BaseViewModel
	{
		private List<VideoInfo> _videos;
		private VideoInfo       _video;

		public DlgVideosViewModel()
		{
			var infos = GetInfos();
			// A null here means GetInhalt returned no text, so the constructor throws rather than
			// leave Videos unset.
			if( infos == null )
				throw new System.NullReferenceException( "infos" );

			Videos = infos.Infos;
		}

		public List<VideoInfo> Videos
		{
			get => _videos;
			set
			{
				if( Equals( value, _videos ) )
					return;
				_videos = value;
				OnPropertyChanged( nameof( Videos ) );
			}
		}

		public VideoInfo Video
		{
			get => _video;
			set
			{
				if( Equals( value, _video ) )
					return;
				_video = value;
				OnPropertyChanged( nameof( Video ) );
			}
		}


		public static VideoInfos GetInfos( string url = null )
		{
			VideoInfos infos = null;

			var inhalt = GetInhalt( url ?? GetUrl() );
			if( inhalt != null )
			{
				var requestReader = JsonReaderWriterFactory.CreateJsonReader( Encoding.UTF8.GetBytes( inhalt ), new XmlDictionaryReaderQuotas() );
				var serializer    = new DataContractJsonSerializer( typeof(VideoInfos) );

				infos = (VideoInfos) serializer.ReadObject( requestReader, true );
			}

			return infos;
		}
		
		[NotNull]
		public string GetVideoUrl( [NotNull] VideoInfo info )
		{
			// The address is the fixed base with PlayoutId appended; a null PlayoutId yields just
			// the base.
			return "https://playout.3qsdn.com/" + info.PlayoutId;
		}

		public static string GetInhalt( string url )
		{
			return WebHelper.GetInhalt( url, true );
		}

		private static string GetUrl()
		{
			return OnlineHelper.GetUrl( "Videos.txt", true );
		}
	}
}
