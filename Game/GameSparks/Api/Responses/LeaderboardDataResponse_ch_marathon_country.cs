/*
 * Wraps a leaderboard data response so that its data, first and last lists come back as country
 * marathon entries; each getter builds a fresh GSEnumerable over the named object list and
 * converts every GSData item through the entry constructor.
 */
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	public class LeaderboardDataResponse_ch_marathon_country : LeaderboardDataResponse
	{
		public LeaderboardDataResponse_ch_marathon_country (GSData data) : base(data){}

		/// <summary>
		/// A new wrapper is built on every read of this property.
		/// </summary>
		public GSEnumerable<_LeaderboardEntry_ch_marathon_country> Data_ch_marathon_country{ 
			get{
				return new GSEnumerable<_LeaderboardEntry_ch_marathon_country>(response.GetObjectList("data"), 
					(data) => new _LeaderboardEntry_ch_marathon_country(data));}
		}
		public GSEnumerable<_LeaderboardEntry_ch_marathon_country> First_ch_marathon_country{ 
			get{
				return new GSEnumerable<_LeaderboardEntry_ch_marathon_country>(response.GetObjectList("first"), 
					(data) => new _LeaderboardEntry_ch_marathon_country(data));}
		}
		public GSEnumerable<_LeaderboardEntry_ch_marathon_country> Last_ch_marathon_country{ 
			get{
				return new GSEnumerable<_LeaderboardEntry_ch_marathon_country>(response.GetObjectList("last"), 
					(data) => new _LeaderboardEntry_ch_marathon_country(data));}
		}
	}
}
