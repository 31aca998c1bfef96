/*
 * Gives an around-me leaderboard response typed access to its data, first and last lists as
 * country marathon entries; each getter wraps the matching object list in a new GSEnumerable that
 * turns every GSData item into an entry.
 */
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	public class AroundMeLeaderboardResponse_ch_marathon_country : AroundMeLeaderboardResponse
	{
		public AroundMeLeaderboardResponse_ch_marathon_country (GSData data) : base(data){}

		/// <summary>
		/// These keys match the plain leaderboard data view, so both kinds of response yield the
		/// same entry type.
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
