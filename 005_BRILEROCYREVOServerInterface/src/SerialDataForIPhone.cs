/*
 * Builds XML-RPC methodResponse text by appending tags to a single StringBuilder, for the queue
 * items' SerializeForIPhone. Callers start with InitializeMetadata, open and close value, array,
 * data, struct and member tags in matching order, end with FinalizeMetadata and then read
 * GetSerialData. Nothing checks that the tags balance. Values are escaped, while member names are
 * written exactly as given.
 */
using System;
using System.Text;
using System.Security;

namespace BRILERO.CYREVOServerInterface
{
	internal class SerialDataForIPhone
	{
		private StringBuilder _builder;
		
		internal void InitializeMetadata()
		{
			// The header declares iso-8859-1, the code page the metadata is stored in; escaped text
			// is not re-encoded here, so non-ASCII characters in values pass through unchanged.
			_builder.Append("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><methodResponse><params><param>");
		}
		internal void FinalizeMetadata()
		{
			_builder.Append("</param></params></methodResponse>");
		}
		
		internal string GetSerialData()
		{
			return _builder.ToString();
		}
		internal SerialDataForIPhone()
		{
			_builder = new StringBuilder();
		}
		
		internal void AddValue()
		{
			_builder.Append("<value>");			
		}
		
		internal void EndValue()
		{
			_builder.Append("</value>");			
		}
		internal void AddMember()
		{
			_builder.Append("<member>");			
		}
		
		internal void EndMember()
		{
			_builder.Append("</member>");			
		}
		
		internal void AddArray()
		{
			_builder.Append("<array>");			
		}
		
		internal void EndArray()
		{
			_builder.Append("</array>");			
		}
		
		internal void AddData()
		{
			_builder.Append("<data>");			
		}
		
		internal void EndData()
		{
			_builder.Append("</data>");			
		}
		
		internal void AddStruct()
		{
			_builder.Append("<struct>");			
		}
		
		internal void EndStruct()
		{
			_builder.Append("</struct>");			
		}
		
		/// <summary>
		/// SecurityElement.Escape replaces the five XML special characters with entities. A null
		/// value escapes to null, which Format writes as an empty string element.
		/// </summary>
		internal void AddArrayStringValue(string value)
		{
			_builder.Append(string.Format("<value><string>{0}</string></value>", SecurityElement.Escape(value)));
		}
		
		internal void AddArrayIntValue(Int32 value)
		{
			_builder.Append(string.Format("<value><int>{0}</int></value>", value));
		}
		
		internal void AddStringMember(string name, string value)
		{
			_builder.Append(string.Format("<member><name>{0}</name><value><string>{1}</string></value></member>", name, SecurityElement.Escape(value)));
		}
		
		internal void AddIntMember(string name, Int32 value)
		{
			_builder.Append(string.Format("<member><name>{0}</name><value><int>{1}</int></value></member>", name, value));
		}
		
		/// <summary>
		/// Always writes a locations member; a null array yields an empty data element, so the
		/// member is present with no entries.
		/// </summary>
		internal void AddLocations(Location [] locations)
		{
			AddMember();
			_builder.Append("<name>locations</name>");
				AddValue();
					AddArray();
						AddData();
						if(locations != null)
						{
							foreach(Location location in locations)
							{ 
								AddValue();
									AddStruct();
										AddStringMember("URL", location.URL);
										AddStringMember("type", location.type);
									EndStruct();
								EndValue();
							}
						}
						EndData();
					EndArray();
				EndValue();
			EndMember();
		}
	}
	
	
}
