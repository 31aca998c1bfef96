/*
 * Exposes a leaderboard data response's data, first and last object lists as global marathon
 * entries; each property builds a new GSEnumerable that maps every GSData item through the entry
 * constructor.
 */
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	public class LeaderboardDataResponse_ch_marathon_global : LeaderboardDataResponse
	{
		public LeaderboardDataResponse_ch_marathon_global (GSData data) : base(data){}

		public GSEnumerable<_LeaderboardEntry_ch_marathon_global> Data_ch_marathon_global{ 
			get{
				// The data, first and last keys are the same ones the country views use; only the
				// entry type differs.
				return new GSEnumerable<_LeaderboardEntry_ch_marathon_global>(response.GetObjectList("data"), 
					(data) => new _LeaderboardEntry_ch_marathon_global(data));}
		}
		public GSEnumerable<_LeaderboardEntry_ch_marathon_global> First_ch_marathon_global{ 
			get{
				return new GSEnumerable<_LeaderboardEntry_ch_marathon_global>(response.GetObjectList("first"), 
					(data) => new _LeaderboardEntry_ch_marathon_global(data));}
		}
		public GSEnumerable<_LeaderboardEntry_ch_marathon_global> Last_ch_marathon_global{ 
			get{
				return new GSEnumerable<_LeaderboardEntry_ch_marathon_global>(response.GetObjectList("last"), 
					(data) => new _LeaderboardEntry_ch_marathon_global(data));}
		}
	}
}
