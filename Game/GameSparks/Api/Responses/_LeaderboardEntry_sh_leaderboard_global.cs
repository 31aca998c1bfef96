/*
 * Typed entry for the per-level global board, reading game version, level string, time taken and
 * upload record id from its GSData by key.
 */
using GameSparks.Core;

namespace GameSparks.Api.Responses
{ 
	public class _LeaderboardEntry_sh_leaderboard_global : LeaderboardDataResponse._LeaderboardData
	{
		public _LeaderboardEntry_sh_leaderboard_global(GSData data) : base(data){}
		public string game_version{ get{ return response.GetString("game_version");}}
		public string level_string{ get{ return response.GetString("level_string");}}
		public long? time_taken{ get{ return response.GetNumber("time_taken");}}
		public string upload_record_id{ get{ return response.GetString("upload_record_id");}}
	}
}
