/*
 * Exposes a leaderboard data response's data, first and last object lists as per-level board
 * entries; each getter wraps the named list in a new GSEnumerable whose lambda turns every GSData
 * item into an entry.
 */
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	public class LeaderboardDataResponse_sh_leaderboard_global : LeaderboardDataResponse
	{
		public LeaderboardDataResponse_sh_leaderboard_global (GSData data) : base(data){}

		/// <summary>
		/// Entries here carry level_string where the marathon entries carry marathon_seed.
		/// </summary>
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_global> Data_sh_leaderboard_global{ 
			get{
				return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_global>(response.GetObjectList("data"), 
					(data) => new _LeaderboardEntry_sh_leaderboard_global(data));}
		}
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_global> First_sh_leaderboard_global{ 
			get{
				return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_global>(response.GetObjectList("first"), 
					(data) => new _LeaderboardEntry_sh_leaderboard_global(data));}
		}
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_global> Last_sh_leaderboard_global{ 
			get{
				return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_global>(response.GetObjectList("last"), 
					(data) => new _LeaderboardEntry_sh_leaderboard_global(data));}
		}
	}
}
