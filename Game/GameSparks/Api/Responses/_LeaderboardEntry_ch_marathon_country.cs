/*
 * Typed view of one entry on the country marathon board, reading game version, country, marathon
 * seed, time taken and upload record id from the entry's GSData by key.
 */
using GameSparks.Core;

namespace GameSparks.Api.Responses
{ 
	public class _LeaderboardEntry_ch_marathon_country : LeaderboardDataResponse._LeaderboardData
	{
		public _LeaderboardEntry_ch_marathon_country(GSData data) : base(data){}
		public string game_version{ get{ return response.GetString("game_version");}}
		public string country{ get{ return response.GetString("country");}}
		public string marathon_seed{ get{ return response.GetString("marathon_seed");}}
		public long? time_taken{ get{ return response.GetNumber("time_taken");}}
		public string upload_record_id{ get{ return response.GetString("upload_record_id");}}
	}
}
