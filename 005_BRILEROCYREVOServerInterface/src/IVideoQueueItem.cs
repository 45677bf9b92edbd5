/*
 * A common view of a movie or a show episode in the download queue, so callers can fetch URLs,
 * lengths, titles and metadata without knowing which kind they hold.
 */
using System;
namespace BRILERO.CYREVOServerInterface
{
	public interface IVideoQueueItem
	{
		/// <summary>
		/// Implementations cycle through locations by attempt number and return null when none
		/// exist.
		/// </summary>
		string GetUrl(Int32 downloadAttemptFromZero);
		void SetUrl(string url);
		bool HasLocation();
		
		// times in seconds.
		int GetActualLengthInSeconds();
		int GetEstimatedLengthInSeconds();
		int GetMeasureRectangleLengthInSeconds();
		
		string GetOutputFileName();  // getUUID

		string GetDisplayTitle();  // show and episode all one string
		string GetTitleSeasonEpisode();
		string GetShowName();
		string GetSummary();
		string GetTitle();
		int GetSeason();
		int GetEpisode();
		string GetImage();
		void SetImage(string imagePath);
		
		object CreateMetaData();
		string SerializeForIPhone();
		
		string GetShowUUID();
		string GetAirDate();
		bool GetIsLocal();
	}
}
