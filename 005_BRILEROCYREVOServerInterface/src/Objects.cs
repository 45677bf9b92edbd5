/*
 * Holds the data types exchanged with the cloud server and the two queue item kinds built from
 * them. The Info classes, Location and Subscription are filled field by field from XML-RPC structs
 * by the reflection decoder, so their public field names must stay equal to the struct member
 * names. MovieQueueItem and ShowEpisodeQueueItem wrap those objects behind IVideoQueueItem. A
 * movie reads everything from one MovieInfo, while an episode takes its image, show name and show
 * id from ShowInfo and the rest from EpisodeInfo. Each can render itself as a five-element array
 * or as hand-built XML-RPC text in the same order.
 */
namespace BRILERO.CYREVOServerInterface
{
	// Client provides an auth structure for their requests
	public struct CYREVOAuth
	{
		public string user; // Client's identity
		public string token;// An auth code
		public string UDID;  // Client's UDID
		
		public CYREVOAuth(string userIn, string tokenIn, string uDIDIn)
		{
			user = userIn;
			token = tokenIn;
			UDID = uDIDIn;
		}
	}
	
	// the client will generate these and supply them to the server in logging calls.
	public struct CYREVOUsage
	{
		
		public string msg;  // usually the currently playing url
		public int length; // length of the item in seconds
		public int time;
		public string type;
		public string uuid; // UDID of the client

		public CYREVOUsage(string uuidIn, string timeIn, string typeIn, string msgIn, int lengthIn)
		{
			uuid = uuidIn;
			time = 1295975807;
			type = typeIn;
			msg = msgIn;
			length = 0;  // optional
		}
	}
	
	/// <summary>
	/// URL and type match the struct members of each locations entry, and both the decoder and
	/// AddLocations rely on these names.
	/// </summary>
	public class Location
	{
		public string URL;
		public string type;
		
		public Location()
		{
			// default constructor for initialization by xmlrpc
		}
	}
	
	public class MovieInfo
	{
	    public string type;
		public string name;
		public string uuid;
		public string icon;
		public Location [] locations;
		public string cast;
		/// <summary>
		/// Length in minutes; the queue items multiply it by 60 to get seconds.
		/// </summary>
		public int time;
		public string date;
		public string director;
		public string summary;
		public string genres;
		
		public MovieInfo()
		{
			// default constructor for initialization by xmlrpc
		}
	}
	
	public class ShowInfo
	{
	    public string type;
		public string name;
		public string uuid;
		public string icon;
		public string summary;
		public string genres;
		
		public ShowInfo()
		{
			// default constructor for initialization by xmlrpc
		}
	}
	
	public class EpisodeInfo
	{
	    public string type;
	    public string title;
	    public string uuid;
	    /// <summary>
	    /// ShowEpisodeQueueItem.GetShowUUID does not read this field and uses showInfo.uuid
	    /// instead; this value is only written back out in SerializeForIPhone.
	    /// </summary>
	    public string show_uuid;
	    public string summary;
	    public int season;
	    public int episode;
	    public string date;
	    public int time;
	    public Location [] locations;
		
		public EpisodeInfo()
		{
			// default constructor for initialization by xmlrpc
		}
	}
	
	/// <summary>
	/// The constructor fills in fixed values, so this type sends the same subscription content
	/// every time it is used with CYREVO1_QueuePutNoSub.
	/// </summary>
	public class SubscriptionStub
	{
		/// <summary>
		/// Kept as a string here, while Subscription.number is an int.
		/// </summary>
		public string number;
		public string last;
		public string showUUID;
		public string fred;
		
		public SubscriptionStub()
		{
			number = "4";
			last = "";
			showUUID = "S00293";
			fred = "";
		}
	}
	
	/// <summary>
	/// Filled from the second element of a queue reply. number is decoded as an int, so a
	/// differently typed value there makes decoding throw.
	/// </summary>
	public class Subscription
	{
	    public int number;
		public string last;
	    public string showUUID;
		
		public Subscription()
		{
			// default constructor for initialization by xmlrpc
		}
	}
	
	/// <summary>
	/// Holds the four parts of a cyrevo1.queue.get reply in order; element3 and element4 are kept as
	/// raw arrays.
	/// </summary>
	public class UserQueueItems
	{
		public string [] UUID;
		public Subscription [] subscriptions; // show uuid and last episode id for calculation of new episode list
		public object [] element3;
		public object [] element4;
		
		public UserQueueItems()
		{
			// default constructor for initialization by xmlrpc
		}
	}

	public class MovieQueueItem : IVideoQueueItem
	{
		public MovieInfo movieInfo;
		
		
		/// <summary>
		/// DeserializeRecordNextResponse sets this to false; GetIsLocal only reports it.
		/// </summary>
		public bool IsLocal
		{
			get; set;
		}
		
		/// <summary>
		/// Rotates through the locations by attempt number: with three locations, attempts 0, 1, 2
		/// and 3 use indexes 0, 1, 2 and 0. Returns null when there are none. The attempt count
		/// must not be negative, since a negative remainder is not a valid index.
		/// </summary>
		public string GetUrl(int downloadAttemptFromZero)
		{
			if(movieInfo.locations != null && movieInfo.locations.Length > 0)
			{
				return movieInfo.locations[downloadAttemptFromZero % movieInfo.locations.Length].URL;
			}
			return null;
		}
				
		/// <summary>
		/// Replaces only the first location's URL and does nothing when the list is null or empty,
		/// so GetUrl on attempt 0 then returns the new URL.
		/// </summary>
		public void SetUrl(string url)
		{
			if(movieInfo.locations != null && movieInfo.locations.Length > 0)
			{
				movieInfo.locations[0].URL = url;
			}
		}
		
		/// <summary>
		/// Also true for an empty, non-null array, where GetUrl still returns null.
		/// </summary>
		public bool HasLocation()
		{
			if(movieInfo.locations == null)
				return false;
			return true;
		}
		
		/// <summary>
		/// time holds minutes, so 90 gives 5400 seconds.
		/// </summary>
		public int GetActualLengthInSeconds()
		{
			return movieInfo.time * 60;
		}
		
		public string GetDisplayTitle()
		{
			return (movieInfo.name);			
		}
		
		public string GetTitleSeasonEpisode()
		{
			return (movieInfo.name);
		}
		
		public string GetTitle()
		{
			return (movieInfo.name);			
		}
		
		/// <summary>
		/// Allows half again the actual length, and falls back to three hours when the length is
		/// unknown (0). Multiplying before dividing keeps the fraction: 5400 seconds gives 16200 /
		/// 2 = 8100.
		/// </summary>
		public int GetEstimatedLengthInSeconds()
		{
			if(GetActualLengthInSeconds() == 0)
				return 3 * 60 * 60; // 3 Hours
			return GetActualLengthInSeconds() * 3/2;
		}
		
		/// <summary>
		/// A fixed two minutes, the same for every item.
		/// </summary>
		public int GetMeasureRectangleLengthInSeconds()
		{
			return 2 * 60;
		}
		
		/// <summary>
		/// The movie's uuid doubles as the output file name.
		/// </summary>
		public string GetOutputFileName()
		{
			return movieInfo.uuid;
		}
		
		public string GetShowName()
		{
			return "";
		}
		
		public string GetSummary()
		{
			return movieInfo.summary;
		}
		
		public int GetSeason()
		{
			return 0;
		}
		
		public int GetEpisode()
		{
			return 0;
		}
		
		public string GetImage()
		{
			return movieInfo.icon;
		}
		
		public void SetImage(string imagePath)
		{
			movieInfo.icon = imagePath;
		}
		
		public string GetShowUUID()
		{
			return null;
		}
		
		public string GetAirDate()
		{
			return movieInfo.date;
		}
		
		public bool GetIsLocal()
		{
			return IsLocal;
		}
		
		/// <summary>
		/// The elements are the kind, an empty show slot, the movie, version 0 and the parent
		/// control. This matches ShowEpisodeQueueItem's layout, with the show slot left unused.
		/// </summary>
		public object CreateMetaData()
		{
			int version = 0;
			string parentControl = string.Empty;
			object[] metadataArray = {"movie", "", movieInfo, version, parentControl};
			return metadataArray;
		}

		/// <summary>
		/// Writes the same five elements as CreateMetaData, as XML-RPC text. The builder calls must
		/// stay balanced and keep this nesting, since SerialDataForIPhone does no checking.
		/// locations is written even when it is null, as an empty array.
		/// </summary>
		public string SerializeForIPhone()
		{
			SerialDataForIPhone cookieSerializer = new SerialDataForIPhone();
			cookieSerializer.InitializeMetadata();
			
			cookieSerializer.AddValue();
			cookieSerializer.AddArray();
			cookieSerializer.AddData();
			cookieSerializer.AddArrayStringValue("movie");
			cookieSerializer.AddArrayStringValue("");
				cookieSerializer.AddValue();
					cookieSerializer.AddStruct();
						cookieSerializer.AddStringMember("icon", movieInfo.icon);
						cookieSerializer.AddLocations(movieInfo.locations);
						cookieSerializer.AddStringMember("cast", movieInfo.cast);
						cookieSerializer.AddStringMember("date", movieInfo.date);
						cookieSerializer.AddIntMember("time", movieInfo.time);
						cookieSerializer.AddStringMember("name", movieInfo.name);
						cookieSerializer.AddStringMember("uuid", movieInfo.uuid);
						cookieSerializer.AddStringMember("director", movieInfo.director);
						cookieSerializer.AddStringMember("summary", movieInfo.summary);
						cookieSerializer.AddStringMember("genres", movieInfo.genres);
						cookieSerializer.AddStringMember("type", movieInfo.type);
					cookieSerializer.EndStruct();
				cookieSerializer.EndValue();
				cookieSerializer.AddArrayIntValue(0); // zero is the version
				cookieSerializer.AddArrayStringValue(""); // empty string is the parent control
			cookieSerializer.EndData();
		cookieSerializer.EndArray();
		cookieSerializer.EndValue();
		cookieSerializer.FinalizeMetadata();
			return cookieSerializer.GetSerialData();			
		}		
	}
	
	public class ShowEpisodeQueueItem : IVideoQueueItem
	{
		public ShowInfo showInfo;
		public EpisodeInfo episodeInfo;
		
		
		public bool IsLocal
		{
			get; set;
		}
		
		/// <summary>
		/// Same rotation as MovieQueueItem.GetUrl, over the episode's locations: attempt 5 with two
		/// locations uses index 1.
		/// </summary>
		public string GetUrl(int downloadAttemptFromZero)
		{
			if(episodeInfo.locations != null && episodeInfo.locations.Length > 0)
			{
				return episodeInfo.locations[downloadAttemptFromZero % episodeInfo.locations.Length].URL;
			}
			return null;
		}
		
		public void SetUrl(string url)
		{
			if(episodeInfo.locations != null && episodeInfo.locations.Length > 0)
			{
				episodeInfo.locations[0].URL = url;
			}
		}
		
		public bool HasLocation()
		{
			if(episodeInfo.locations == null)
				return false;
			return true;
		}
		
		/// <summary>
		/// Example: show Foo, title Pilot, season 1, episode 2 gives "Foo : Pilot. Season 1,
		/// Episode 2".
		/// </summary>
		public string GetDisplayTitle()
		{
			return string.Format ("{0} : {1}. Season {2}, Episode {3}", showInfo.name, episodeInfo.title, episodeInfo.season, episodeInfo.episode);
		}
		
		public string GetTitleSeasonEpisode()
		{
			return string.Format("{0}. Season {1}, Episode {2}", episodeInfo.title, episodeInfo.season, episodeInfo.episode);  
		}
		
		public string GetTitle()
		{
			return (episodeInfo.title);
		}
		
		public int GetActualLengthInSeconds()
		{
			return episodeInfo.time * 60;
		}
		/// <summary>
		/// Same rule as the movie: 0 minutes gives 10800 seconds, and 40 minutes gives 2400 * 3 / 2
		/// = 3600.
		/// </summary>
		public int GetEstimatedLengthInSeconds()
		{
			if(GetActualLengthInSeconds() == 0)
				return 3 * 60 * 60; // 3 Hours
			return GetActualLengthInSeconds() * 3/2;
		}
		public int GetMeasureRectangleLengthInSeconds()
		{
			return 2 * 60;
		}
		
		public string GetOutputFileName()
		{
			return episodeInfo.uuid;
		}
		
		public string GetShowName()
		{
			return showInfo.name;
		}
		
		public string GetSummary()
		{
			return episodeInfo.summary;
		}
		
		public int GetSeason()
		{
			return episodeInfo.season;
		}
		
		public int GetEpisode()
		{
			return episodeInfo.episode;
		}
		
		/// <summary>
		/// The image is the show's icon, not one per episode.
		/// </summary>
		public string GetImage()
		{
			return showInfo.icon;
		}
		
		public void SetImage(string imagePath)
		{
			showInfo.icon = imagePath;
		}
		
		public string GetShowUUID()
		{
			return showInfo.uuid;
		}
		
		public string GetAirDate()
		{
			return episodeInfo.date;
		}
		
		public bool GetIsLocal()
		{
			return IsLocal;
		}
		
		/// <summary>
		/// The second and third slots hold the show and the episode; otherwise the layout matches
		/// MovieQueueItem.CreateMetaData.
		/// </summary>
		public object CreateMetaData()
		{
			int version = 0;
			string parentControl = string.Empty;
			object[] metadataArray = {"episode", showInfo, episodeInfo, version, parentControl};
			return metadataArray;
		}
		
		/// <summary>
		/// Element order mirrors CreateMetaData: kind, show struct, episode struct, version, parent
		/// control. Member order inside each struct differs from the field order, but XML-RPC
		/// structs are keyed by member name.
		/// </summary>
		public string SerializeForIPhone()
		{
			SerialDataForIPhone cookieSerializer = new SerialDataForIPhone();
			cookieSerializer.InitializeMetadata();
			
			cookieSerializer.AddValue();
			cookieSerializer.AddArray();
			cookieSerializer.AddData();
			cookieSerializer.AddArrayStringValue("episode");
				cookieSerializer.AddValue();
					cookieSerializer.AddStruct();
						cookieSerializer.AddStringMember("icon", showInfo.icon);
						cookieSerializer.AddStringMember("summary", showInfo.summary);
						cookieSerializer.AddStringMember("genres", showInfo.genres);
						cookieSerializer.AddStringMember("name", showInfo.name);
						cookieSerializer.AddStringMember("type", showInfo.type);
						cookieSerializer.AddStringMember("uuid", showInfo.uuid);
					cookieSerializer.EndStruct();
				cookieSerializer.EndValue();
				cookieSerializer.AddValue();
					cookieSerializer.AddStruct();
						cookieSerializer.AddLocations(episodeInfo.locations);
						cookieSerializer.AddStringMember("date", episodeInfo.date);
						cookieSerializer.AddIntMember("time", episodeInfo.time);
						cookieSerializer.AddStringMember("uuid", episodeInfo.uuid);
						cookieSerializer.AddStringMember("summary", episodeInfo.summary);
						cookieSerializer.AddStringMember("type", episodeInfo.type);
						cookieSerializer.AddStringMember("title", episodeInfo.title);
						cookieSerializer.AddIntMember("episode", episodeInfo.episode);
						cookieSerializer.AddIntMember("season", episodeInfo.season);
						cookieSerializer.AddStringMember("show_uuid", episodeInfo.show_uuid);

					cookieSerializer.EndStruct();
				cookieSerializer.EndValue();
				cookieSerializer.AddArrayIntValue(0); // zero is the version
				cookieSerializer.AddArrayStringValue(""); // empty string is the parent control
			cookieSerializer.EndData();
		cookieSerializer.EndArray();
		cookieSerializer.EndValue();
		cookieSerializer.FinalizeMetadata();
			return cookieSerializer.GetSerialData();
			
		}
	}
}
