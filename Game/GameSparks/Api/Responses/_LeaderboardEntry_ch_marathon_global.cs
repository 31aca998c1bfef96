/*
 * Typed global marathon entry that reads game version, marathon seed, time taken and upload record
 * id from its GSData by key, with no country field.
 */
using GameSparks.Core;

namespace GameSparks.Api.Responses
{ 
	public class _LeaderboardEntry_ch_marathon_global : LeaderboardDataResponse._LeaderboardData
	{
		public _LeaderboardEntry_ch_marathon_global(GSData data) : base(data){}
		public string game_version{ get{ return response.GetString("game_version");}}
		public string marathon_seed{ get{ return response.GetString("marathon_seed");}}
		public long? time_taken{ get{ return response.GetNumber("time_taken");}}
		public string upload_record_id{ get{ return response.GetString("upload_record_id");}}
	}
}
