/*
 * Typed around-me response for the global marathon board, exposing its data, first and last lists
 * as GSEnumerables that convert each GSData item into a global marathon entry.
 */
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	public class AroundMeLeaderboardResponse_ch_marathon_global : AroundMeLeaderboardResponse
	{
		public AroundMeLeaderboardResponse_ch_marathon_global (GSData data) : base(data){}

		/// <summary>
		/// Each read builds a new GSEnumerable over the response's data list rather than reusing an
		/// earlier one.
		/// </summary>
		public GSEnumerable<_LeaderboardEntry_ch_marathon_global> Data_ch_marathon_global{ 
			get{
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
