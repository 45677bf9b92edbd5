/*
 * Converts XML-RPC replies from the cloud server into queue item and subscription objects, and
 * converts an object back into XML-RPC text. Both decoders pass each returned struct to
 * DecodeMovieShow, which fills same-named public fields by reflection and recurses into location
 * lists.
 */
using System;
using System.Collections;
using System.Xml;
using System.Text;
using System.IO;
using System.Reflection;
using System.Xml.Schema;
using System.Security.Cryptography;
using CookComputing.XmlRpc;


namespace BRILERO.CYREVOServerInterface
{
	public static class CYREVODeserializeCloudResponse
	{
		/// <summary>
		/// Returns null when the status in response[0] is 0, when response[1] is not an array, or
		/// when that array holds anything other than one or two structs. Any cast or index failure
		/// is rethrown as an ArgumentException that wraps the cause.
		/// </summary>
		public static object DeserializeRecordNextResponse(object[] response)
		{
			try
			{
				object returnObject = null;
				Int32 status = (Int32)response[0];
				if(status != 0 && response[1] is object[])
				{
					// we got something back!! 
					object [] responseMedia = response[1] as object[];
					// Two structs are the show and then the episode; one struct is a movie.
					if (responseMedia.Length == 2)
					{
						// we have a show episode.
						ShowEpisodeQueueItem itemTemp = new ShowEpisodeQueueItem();
						itemTemp.showInfo = new ShowInfo();
						itemTemp.episodeInfo= new EpisodeInfo();
						itemTemp.IsLocal = false;

						DecodeMovieShow((XmlRpcStruct)((object [])response[1])[0], itemTemp.showInfo);
						DecodeMovieShow((XmlRpcStruct)((object [])response[1])[1], itemTemp.episodeInfo);
						returnObject = itemTemp;
					}
					else if(responseMedia.Length == 1)
					{	// we have a movie.
						MovieQueueItem itemTemp = new MovieQueueItem();
						itemTemp.IsLocal = false;
						itemTemp.movieInfo = new MovieInfo();
						DecodeMovieShow((XmlRpcStruct)responseMedia[0], itemTemp.movieInfo);
						returnObject = itemTemp;
					}
				}
				return returnObject;
			}
			catch(Exception e)
			{
				throw new ArgumentException("DeserializeRecordNextResponse", e);
			}
		}

		/// <summary>
		/// Keys are matched case-sensitively to public fields of output's runtime type, and keys
		/// with no matching field are skipped. If a value's type differs from the field's type,
		/// SetValue throws.
		/// </summary>
		static void DecodeMovieShow(XmlRpcStruct xmlRpc, object output)
		{
			Type objType = output.GetType();
			IDictionaryEnumerator enumerator = xmlRpc.GetEnumerator();
        
			while (enumerator.MoveNext()) 
			{
				FieldInfo fiSet = objType.GetField(enumerator.Key.ToString());
				if(fiSet != null)
				{
					// A locations array must hold only structs; each one becomes a new Location
					// decoded by this same method.
					if((enumerator.Key is string && enumerator.Value is object [])
					   && ((string)enumerator.Key == "locations"))
					{
						object [] locations = enumerator.Value as object [];
						
						Location [] items = new Location [locations.Length];
						for(int i = 0; i < locations.Length; i++)
						{
							
							items[i] = new Location();
							DecodeMovieShow((XmlRpcStruct)locations[i], items[i]);
						}
						fiSet.SetValue(output, items);
					}
					else
					{
						fiSet.SetValue(output, enumerator.Value);
					}
				}
			}
		}
		
		
		public static string SerializeItems(Object data)
		{
			string dataString = string.Empty;
			
			XmlRpcSerializer serializer;
			MemoryStream ms;
			XmlTextWriter xtw;
			
			serializer = new XmlRpcSerializer();
			serializer.UseIntTag = true;
			
			ms = new MemoryStream();
			xtw = new XmlTextWriter(ms, System.Text.Encoding.GetEncoding(28591));
			
			xtw.WriteStartDocument();
			serializer.Serialize(xtw, data, MappingAction.Ignore);
			xtw.WriteEndDocument();
			
			xtw.Flush();
			byte[] data8 = new byte[ms.Length];
			ms.Seek(0, SeekOrigin.Begin);
			ms.Read(data8, 0, data8.Length);
			// The same code page writes and reads the bytes, so the text round-trips. The part
			// after the XML declaration is then wrapped in a methodResponse envelope under a
			// single declaration.
			dataString = Encoding.GetEncoding(28591).GetString(data8, 0, data8.Length);
			
			// hack to remove cloud circuit messed up character encoding
			string [] splitSpecifier = {"<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>"};
			string [] split = dataString.Split(splitSpecifier, StringSplitOptions.RemoveEmptyEntries);
			dataString = string.Format("{0}<methodResponse><params><param>{1}</param></params></methodResponse>",splitSpecifier[0], split[0]);
			
			return dataString;
		}
		
		/// <summary>
		/// Needs at least four response elements and throws otherwise. If the first element is not
		/// a string array, UUID stays null; if the second array is empty or missing, subscriptions
		/// stays null.
		/// </summary>
		public static UserQueueItems DeserialiseUserQueue(object[] response)
		{
			UserQueueItems items = new UserQueueItems();
			string [] arrayUUID = response[0] as string[];
			if(arrayUUID != null && arrayUUID.Length > 0)
			{
				items.UUID = new string[arrayUUID.Length];
				Array.Copy(arrayUUID, items.UUID, arrayUUID.Length);
			}
			
			object [] arraySub = response[1] as object[];
			if(arraySub != null && arraySub.Length > 0)
			{
				Subscription [] subs = new Subscription[arraySub.Length];
				for(int i = 0; i < arraySub.Length; i++)
				{	
					subs[i] = new Subscription();
					DecodeMovieShow((XmlRpcStruct)arraySub[i], subs[i]);
				}
				items.subscriptions = subs;
			}
	
			items.element3 = response[2] as object[];
			items.element4 = response[3] as object[];
			return items;
		}
	}
}
