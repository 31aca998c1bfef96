/*
 * Typed wrappers around GameSparks requests and responses for one game's custom leaderboard and
 * event traffic. The response classes read a GSData payload that has already been received. Each
 * list property takes the "data", "first" or "last" object list and maps every raw item into an
 * entry class, whose properties read single fields by key. The request classes build outgoing
 * messages: each constructor fixes the request type and an "eventKey" string, and fluent setters
 * add named attributes and return the same instance, so calls can be chained before sending. Each
 * BuildResponse override decides which typed response class wraps the raw reply GSObject.
 */
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Responses{
	/// <summary>
	/// Extends the around-me leaderboard response with views that read its entries in the
	/// sh_leaderboard_global shape, while every inherited member stays available.
	/// </summary>
	public class AroundMeLeaderboardResponse_sh_leaderboard_global : AroundMeLeaderboardResponse
	{
		/// <summary>
		/// Passes the payload straight to the base class. The properties below read from the
		/// inherited response member, so nothing is parsed in this constructor.
		/// </summary>
		public AroundMeLeaderboardResponse_sh_leaderboard_global(GSData data) : base(data){}
		/// <summary>
		/// A new GSEnumerable is constructed on each read, so repeated reads create fresh wrappers
		/// instead of reusing a cached one. The lambda maps one raw list item to one entry object.
		/// The explicit cast requires GetObjectList("data") to return a List&lt;object&gt;; any
		/// other list type makes the cast throw InvalidCastException.
		/// </summary>
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_global> Data_sh_leaderboard_global{
			get{return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_global>((System.Collections.Generic.List<object>)response.GetObjectList("data"), (data) => new _LeaderboardEntry_sh_leaderboard_global(data));}
		}
		/// <summary>
		/// Same mapping as the data view, but over the "first" list. The key passed to
		/// GetObjectList is the only difference between the three views.
		/// </summary>
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_global> First_sh_leaderboard_global{
			get{return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_global>((System.Collections.Generic.List<object>)response.GetObjectList("first"), (data) => new _LeaderboardEntry_sh_leaderboard_global(data));}
		}
		/// <summary>
		/// Reads the "last" list the same way. A new view only needs a different key with the same
		/// entry type and lambda.
		/// </summary>
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_global> Last_sh_leaderboard_global{
			get{return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_global>((System.Collections.Generic.List<object>)response.GetObjectList("last"), (data) => new _LeaderboardEntry_sh_leaderboard_global(data));}
		}
	}

	/// <summary>
	/// One leaderboard row for sh_leaderboard_country, adding typed accessors on top of the fields
	/// inherited from LeaderboardDataResponse._LeaderboardData. Each accessor looks up its key on
	/// every read, so the object stores no copy of the values.
	/// </summary>
	public class _LeaderboardEntry_sh_leaderboard_country : LeaderboardDataResponse._LeaderboardData
	{
		public _LeaderboardEntry_sh_leaderboard_country(GSData data) : base(data){}
		/// <summary>
		/// Key strings must match the payload's field names exactly. This one uses game_version
		/// with an underscore, unlike the gameVersion key that some requests below send.
		/// </summary>
		public string game_version{
			get{return response.GetString("game_version");}
		}
		public string country{
			get{return response.GetString("country");}
		}
		public string level_string{
			get{return response.GetString("level_string");}
		}
		/// <summary>
		/// Read with GetNumber rather than GetString, so the value comes back as a nullable long.
		/// It pairs with the requests that write time_taken through AddNumber.
		/// </summary>
		public long? time_taken{
			get{return response.GetNumber("time_taken");}
		}
		/// <summary>
		/// This is the same upload_record_id key that delete_previous_pb and the pb requests send
		/// as a string, so a value read here can be handed to their setters unchanged.
		/// </summary>
		public string upload_record_id{
			get{return response.GetString("upload_record_id");}
		}
	}

	/// <summary>
	/// Country-leaderboard view over the plain leaderboard-data response, mapping its lists into
	/// _LeaderboardEntry_sh_leaderboard_country rows. It mirrors the around-me class below except
	/// for the base type.
	/// </summary>
	public class LeaderboardDataResponse_sh_leaderboard_country : LeaderboardDataResponse
	{
		public LeaderboardDataResponse_sh_leaderboard_country(GSData data) : base(data){}
		/// <summary>
		/// Each read wraps the "data" list anew; iterating yields one country entry per raw item,
		/// built by the lambda.
		/// </summary>
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_country> Data_sh_leaderboard_country{
			get{return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_country>((System.Collections.Generic.List<object>)response.GetObjectList("data"), (data) => new _LeaderboardEntry_sh_leaderboard_country(data));}
		}
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_country> First_sh_leaderboard_country{
			get{return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_country>((System.Collections.Generic.List<object>)response.GetObjectList("first"), (data) => new _LeaderboardEntry_sh_leaderboard_country(data));}
		}
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_country> Last_sh_leaderboard_country{
			get{return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_country>((System.Collections.Generic.List<object>)response.GetObjectList("last"), (data) => new _LeaderboardEntry_sh_leaderboard_country(data));}
		}
	}

	/// <summary>
	/// Same three views as LeaderboardDataResponse_sh_leaderboard_country, but on the around-me
	/// response. Both kinds of country leaderboard reply therefore share one entry type and the
	/// same field accessors.
	/// </summary>
	public class AroundMeLeaderboardResponse_sh_leaderboard_country : AroundMeLeaderboardResponse
	{
		public AroundMeLeaderboardResponse_sh_leaderboard_country(GSData data) : base(data){}
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_country> Data_sh_leaderboard_country{
			get{return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_country>((System.Collections.Generic.List<object>)response.GetObjectList("data"), (data) => new _LeaderboardEntry_sh_leaderboard_country(data));}
		}
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_country> First_sh_leaderboard_country{
			get{return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_country>((System.Collections.Generic.List<object>)response.GetObjectList("first"), (data) => new _LeaderboardEntry_sh_leaderboard_country(data));}
		}
		public GSEnumerable<_LeaderboardEntry_sh_leaderboard_country> Last_sh_leaderboard_country{
			get{return new GSEnumerable<_LeaderboardEntry_sh_leaderboard_country>((System.Collections.Generic.List<object>)response.GetObjectList("last"), (data) => new _LeaderboardEntry_sh_leaderboard_country(data));}
		}
	}
}


namespace GameSparks.Api.Requests{
			
	/// <summary>
	/// Sends the banPlayerName event as a LogEventRequest, and its reply is wrapped as a plain
	/// LogEventResponse.
	/// </summary>
	public class LogEventRequest_banPlayerName : GSTypedRequest<LogEventRequest_banPlayerName, LogEventResponse>
	{
		/// <summary>
		/// Chooses LogEventResponse as the typed wrapper for the raw reply. It is kept in step with
		/// the second generic argument of the base class, which names the same type.
		/// </summary>
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		/// <summary>
		/// The base constructor receives the request type name, and the eventKey added next selects
		/// the custom event. Both values are fixed, so every instance targets the same event.
		/// </summary>
		public LogEventRequest_banPlayerName() : base("LogEventRequest"){
			request.AddString("eventKey", "banPlayerName");
		}

		/// <summary>
		/// Adds the name attribute and returns this, so calls chain as new
		/// LogEventRequest_banPlayerName().Set_name(x). The value is passed to AddString without
		/// any check.
		/// </summary>
		public LogEventRequest_banPlayerName Set_name( string value )
		{
			request.AddString("name", value );
			return this;
		}
	}

	/// <summary>
	/// Challenge-scoped twin of the banPlayerName request. It has the same eventKey and name
	/// attribute, but is sent as a LogChallengeEventRequest that can also carry a
	/// challengeInstanceId.
	/// </summary>
	public class LogChallengeEventRequest_banPlayerName : GSTypedRequest<LogChallengeEventRequest_banPlayerName, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_banPlayerName() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "banPlayerName");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		/// <summary>
		/// Every challenge request class here has this setter. It only adds the challengeInstanceId
		/// attribute and does not check that the id is non-empty.
		/// </summary>
		public LogChallengeEventRequest_banPlayerName SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_banPlayerName Set_name( string value )
		{
			request.AddString("name", value );
			return this;
		}
	}
			
	/// <summary>
	/// Sends the ban_mail_player event with two string attributes, playerID and ban_reason. The
	/// setters may be called in either order, since each adds its own key.
	/// </summary>
	public class LogEventRequest_ban_mail_player : GSTypedRequest<LogEventRequest_ban_mail_player, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_ban_mail_player() : base("LogEventRequest"){
			request.AddString("eventKey", "ban_mail_player");
		}

		/// <summary>
		/// playerID is taken as a string, so a numeric id must be formatted by the caller before
		/// this call.
		/// </summary>
		public LogEventRequest_ban_mail_player Set_playerID( string value )
		{
			request.AddString("playerID", value );
			return this;
		}

		public LogEventRequest_ban_mail_player Set_ban_reason( string value )
		{
			request.AddString("ban_reason", value );
			return this;
		}
	}

	/// <summary>
	/// Challenge form of ban_mail_player, with the same two attributes plus challengeInstanceId.
	/// </summary>
	public class LogChallengeEventRequest_ban_mail_player : GSTypedRequest<LogChallengeEventRequest_ban_mail_player, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_ban_mail_player() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "ban_mail_player");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		public LogChallengeEventRequest_ban_mail_player SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_ban_mail_player Set_playerID( string value )
		{
			request.AddString("playerID", value );
			return this;
		}

		public LogChallengeEventRequest_ban_mail_player Set_ban_reason( string value )
		{
			request.AddString("ban_reason", value );
			return this;
		}
	}
			
	/// <summary>
	/// Sends debug_delete_marathon_data with the gameVersion and marathonType pair that
	/// get_marathon_data and send_new_marathon_list also take, so callers can pass the same two
	/// strings to each event.
	/// </summary>
	public class LogEventRequest_debug_delete_marathon_data : GSTypedRequest<LogEventRequest_debug_delete_marathon_data, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_debug_delete_marathon_data() : base("LogEventRequest"){
			request.AddString("eventKey", "debug_delete_marathon_data");
		}

		/// <summary>
		/// Uses the camel-case key gameVersion. leaderboard_pb and leaderboard_marathon_pb send
		/// game_version instead, and the two spellings are separate attributes.
		/// </summary>
		public LogEventRequest_debug_delete_marathon_data Set_gameVersion( string value )
		{
			request.AddString("gameVersion", value );
			return this;
		}

		public LogEventRequest_debug_delete_marathon_data Set_marathonType( string value )
		{
			request.AddString("marathonType", value );
			return this;
		}
	}

	/// <summary>
	/// Challenge form of debug_delete_marathon_data. The constructor runs before any setter, so
	/// eventKey is present whatever order the setters are called in.
	/// </summary>
	public class LogChallengeEventRequest_debug_delete_marathon_data : GSTypedRequest<LogChallengeEventRequest_debug_delete_marathon_data, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_debug_delete_marathon_data() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "debug_delete_marathon_data");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		public LogChallengeEventRequest_debug_delete_marathon_data SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_debug_delete_marathon_data Set_gameVersion( string value )
		{
			request.AddString("gameVersion", value );
			return this;
		}

		public LogChallengeEventRequest_debug_delete_marathon_data Set_marathonType( string value )
		{
			request.AddString("marathonType", value );
			return this;
		}
	}
			
	/// <summary>
	/// Sends delete_previous_pb, carrying only an upload_record_id string besides the eventKey.
	/// </summary>
	public class LogEventRequest_delete_previous_pb : GSTypedRequest<LogEventRequest_delete_previous_pb, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_delete_previous_pb() : base("LogEventRequest"){
			request.AddString("eventKey", "delete_previous_pb");
		}

		/// <summary>
		/// The id is sent as text, the same form in which the country leaderboard entry exposes it.
		/// </summary>
		public LogEventRequest_delete_previous_pb Set_upload_record_id( string value )
		{
			request.AddString("upload_record_id", value );
			return this;
		}
	}

	/// <summary>
	/// Challenge form of delete_previous_pb, with challengeInstanceId added.
	/// </summary>
	public class LogChallengeEventRequest_delete_previous_pb : GSTypedRequest<LogChallengeEventRequest_delete_previous_pb, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_delete_previous_pb() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "delete_previous_pb");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		public LogChallengeEventRequest_delete_previous_pb SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_delete_previous_pb Set_upload_record_id( string value )
		{
			request.AddString("upload_record_id", value );
			return this;
		}
	}
			
	/// <summary>
	/// Sends get_leaderboard_ranks with a numeric time_taken and the leaderboard short code as a
	/// string.
	/// </summary>
	public class LogEventRequest_get_leaderboard_ranks : GSTypedRequest<LogEventRequest_get_leaderboard_ranks, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_get_leaderboard_ranks() : base("LogEventRequest"){
			request.AddString("eventKey", "get_leaderboard_ranks");
		}

		/// <summary>
		/// AddNumber keeps time_taken numeric in the request, matching the nullable long read back
		/// through GetNumber. Using AddString instead would send the value as text.
		/// </summary>
		public LogEventRequest_get_leaderboard_ranks Set_time_taken( long value )
		{
			request.AddNumber("time_taken", value );
			return this;
		}

		/// <summary>
		/// The key leaderboard_shortCode has a capital C, unlike country_shortcode and
		/// global_shortcode in get_marathon_ranks. Each key must keep its exact spelling.
		/// </summary>
		public LogEventRequest_get_leaderboard_ranks Set_leaderboard_shortCode( string value )
		{
			request.AddString("leaderboard_shortCode", value );
			return this;
		}
	}

	/// <summary>
	/// Challenge form of get_leaderboard_ranks; its setters match the plain version one for one.
	/// </summary>
	public class LogChallengeEventRequest_get_leaderboard_ranks : GSTypedRequest<LogChallengeEventRequest_get_leaderboard_ranks, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_get_leaderboard_ranks() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "get_leaderboard_ranks");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		public LogChallengeEventRequest_get_leaderboard_ranks SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_get_leaderboard_ranks Set_time_taken( long value )
		{
			request.AddNumber("time_taken", value );
			return this;
		}

		public LogChallengeEventRequest_get_leaderboard_ranks Set_leaderboard_shortCode( string value )
		{
			request.AddString("leaderboard_shortCode", value );
			return this;
		}
	}
			
	/// <summary>
	/// Sends get_marathon_data keyed by the gameVersion and marathonType strings.
	/// </summary>
	public class LogEventRequest_get_marathon_data : GSTypedRequest<LogEventRequest_get_marathon_data, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_get_marathon_data() : base("LogEventRequest"){
			request.AddString("eventKey", "get_marathon_data");
		}

		public LogEventRequest_get_marathon_data Set_gameVersion( string value )
		{
			request.AddString("gameVersion", value );
			return this;
		}

		public LogEventRequest_get_marathon_data Set_marathonType( string value )
		{
			request.AddString("marathonType", value );
			return this;
		}
	}

	/// <summary>
	/// Challenge form of get_marathon_data, with the same two keys plus challengeInstanceId.
	/// </summary>
	public class LogChallengeEventRequest_get_marathon_data : GSTypedRequest<LogChallengeEventRequest_get_marathon_data, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_get_marathon_data() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "get_marathon_data");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		public LogChallengeEventRequest_get_marathon_data SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_get_marathon_data Set_gameVersion( string value )
		{
			request.AddString("gameVersion", value );
			return this;
		}

		public LogChallengeEventRequest_get_marathon_data Set_marathonType( string value )
		{
			request.AddString("marathonType", value );
			return this;
		}
	}
			
	/// <summary>
	/// Sends get_marathon_ranks with two separate short-code strings, one under country_shortcode
	/// and one under global_shortcode.
	/// </summary>
	public class LogEventRequest_get_marathon_ranks : GSTypedRequest<LogEventRequest_get_marathon_ranks, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_get_marathon_ranks() : base("LogEventRequest"){
			request.AddString("eventKey", "get_marathon_ranks");
		}

		/// <summary>
		/// The key uses lower-case shortcode and must stay as written, because the key text is what
		/// gets sent.
		/// </summary>
		public LogEventRequest_get_marathon_ranks Set_country_shortcode( string value )
		{
			request.AddString("country_shortcode", value );
			return this;
		}

		public LogEventRequest_get_marathon_ranks Set_global_shortcode( string value )
		{
			request.AddString("global_shortcode", value );
			return this;
		}
	}

	/// <summary>
	/// Challenge form of get_marathon_ranks.
	/// </summary>
	public class LogChallengeEventRequest_get_marathon_ranks : GSTypedRequest<LogChallengeEventRequest_get_marathon_ranks, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_get_marathon_ranks() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "get_marathon_ranks");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		public LogChallengeEventRequest_get_marathon_ranks SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_get_marathon_ranks Set_country_shortcode( string value )
		{
			request.AddString("country_shortcode", value );
			return this;
		}

		public LogChallengeEventRequest_get_marathon_ranks Set_global_shortcode( string value )
		{
			request.AddString("global_shortcode", value );
			return this;
		}
	}
			
	/// <summary>
	/// Sends leaderboard_marathon_pb with five attributes: game_version, marathon_seed, time_taken,
	/// upload_record_id and country. Only time_taken is added as a number.
	/// </summary>
	public class LogEventRequest_leaderboard_marathon_pb : GSTypedRequest<LogEventRequest_leaderboard_marathon_pb, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_leaderboard_marathon_pb() : base("LogEventRequest"){
			request.AddString("eventKey", "leaderboard_marathon_pb");
		}

		public LogEventRequest_leaderboard_marathon_pb Set_game_version( string value )
		{
			request.AddString("game_version", value );
			return this;
		}

		/// <summary>
		/// marathon_seed is a string, so a numeric seed must be converted to text by the caller.
		/// </summary>
		public LogEventRequest_leaderboard_marathon_pb Set_marathon_seed( string value )
		{
			request.AddString("marathon_seed", value );
			return this;
		}

		/// <summary>
		/// For example, Set_time_taken(61500) adds the number 61500 under time_taken. This code
		/// attaches no unit to the value.
		/// </summary>
		public LogEventRequest_leaderboard_marathon_pb Set_time_taken( long value )
		{
			request.AddNumber("time_taken", value );
			return this;
		}

		/// <summary>
		/// This is the same key that delete_previous_pb sends, and the country entry reads back.
		/// </summary>
		public LogEventRequest_leaderboard_marathon_pb Set_upload_record_id( string value )
		{
			request.AddString("upload_record_id", value );
			return this;
		}

		public LogEventRequest_leaderboard_marathon_pb Set_country( string value )
		{
			request.AddString("country", value );
			return this;
		}
	}

	/// <summary>
	/// Challenge form of leaderboard_marathon_pb, with the same five setters plus
	/// challengeInstanceId.
	/// </summary>
	public class LogChallengeEventRequest_leaderboard_marathon_pb : GSTypedRequest<LogChallengeEventRequest_leaderboard_marathon_pb, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_leaderboard_marathon_pb() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "leaderboard_marathon_pb");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		public LogChallengeEventRequest_leaderboard_marathon_pb SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_leaderboard_marathon_pb Set_game_version( string value )
		{
			request.AddString("game_version", value );
			return this;
		}

		public LogChallengeEventRequest_leaderboard_marathon_pb Set_marathon_seed( string value )
		{
			request.AddString("marathon_seed", value );
			return this;
		}

		public LogChallengeEventRequest_leaderboard_marathon_pb Set_time_taken( long value )
		{
			request.AddNumber("time_taken", value );
			return this;
		}

		public LogChallengeEventRequest_leaderboard_marathon_pb Set_upload_record_id( string value )
		{
			request.AddString("upload_record_id", value );
			return this;
		}

		public LogChallengeEventRequest_leaderboard_marathon_pb Set_country( string value )
		{
			request.AddString("country", value );
			return this;
		}
	}
			
	/// <summary>
	/// Sends leaderboard_pb with time_taken, level_string, country, upload_record_id and
	/// game_version. These are exactly the five keys that _LeaderboardEntry_sh_leaderboard_country
	/// reads, so a posted record and a read entry use the same field names.
	/// </summary>
	public class LogEventRequest_leaderboard_pb : GSTypedRequest<LogEventRequest_leaderboard_pb, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_leaderboard_pb() : base("LogEventRequest"){
			request.AddString("eventKey", "leaderboard_pb");
		}

		/// <summary>
		/// Numeric, like the other time_taken setters, to match the GetNumber read on the entry.
		/// </summary>
		public LogEventRequest_leaderboard_pb Set_time_taken( long value )
		{
			request.AddNumber("time_taken", value );
			return this;
		}

		/// <summary>
		/// level_string is read back as a string from the country leaderboard entry.
		/// </summary>
		public LogEventRequest_leaderboard_pb Set_level_string( string value )
		{
			request.AddString("level_string", value );
			return this;
		}

		public LogEventRequest_leaderboard_pb Set_country( string value )
		{
			request.AddString("country", value );
			return this;
		}

		public LogEventRequest_leaderboard_pb Set_upload_record_id( string value )
		{
			request.AddString("upload_record_id", value );
			return this;
		}

		public LogEventRequest_leaderboard_pb Set_game_version( string value )
		{
			request.AddString("game_version", value );
			return this;
		}
	}

	/// <summary>
	/// Challenge form of leaderboard_pb; its setters match the plain version key for key.
	/// </summary>
	public class LogChallengeEventRequest_leaderboard_pb : GSTypedRequest<LogChallengeEventRequest_leaderboard_pb, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_leaderboard_pb() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "leaderboard_pb");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		public LogChallengeEventRequest_leaderboard_pb SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_leaderboard_pb Set_time_taken( long value )
		{
			request.AddNumber("time_taken", value );
			return this;
		}

		public LogChallengeEventRequest_leaderboard_pb Set_level_string( string value )
		{
			request.AddString("level_string", value );
			return this;
		}

		public LogChallengeEventRequest_leaderboard_pb Set_country( string value )
		{
			request.AddString("country", value );
			return this;
		}

		public LogChallengeEventRequest_leaderboard_pb Set_upload_record_id( string value )
		{
			request.AddString("upload_record_id", value );
			return this;
		}

		public LogChallengeEventRequest_leaderboard_pb Set_game_version( string value )
		{
			request.AddString("game_version", value );
			return this;
		}
	}
			
	/// <summary>
	/// Sends retrieve_all_PDP with no attributes beyond eventKey, so a freshly constructed instance
	/// needs no setter calls.
	/// </summary>
	public class LogEventRequest_retrieve_all_PDP : GSTypedRequest<LogEventRequest_retrieve_all_PDP, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_retrieve_all_PDP() : base("LogEventRequest"){
			request.AddString("eventKey", "retrieve_all_PDP");
		}
	}

	/// <summary>
	/// Challenge form of retrieve_all_PDP; challengeInstanceId is its only extra attribute.
	/// </summary>
	public class LogChallengeEventRequest_retrieve_all_PDP : GSTypedRequest<LogChallengeEventRequest_retrieve_all_PDP, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_retrieve_all_PDP() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "retrieve_all_PDP");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		public LogChallengeEventRequest_retrieve_all_PDP SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}
	}
			
	/// <summary>
	/// Sends send_discordId with a single string attribute, discordId.
	/// </summary>
	public class LogEventRequest_send_discordId : GSTypedRequest<LogEventRequest_send_discordId, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_send_discordId() : base("LogEventRequest"){
			request.AddString("eventKey", "send_discordId");
		}

		public LogEventRequest_send_discordId Set_discordId( string value )
		{
			request.AddString("discordId", value );
			return this;
		}
	}

	/// <summary>
	/// Challenge form of send_discordId.
	/// </summary>
	public class LogChallengeEventRequest_send_discordId : GSTypedRequest<LogChallengeEventRequest_send_discordId, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_send_discordId() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "send_discordId");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		public LogChallengeEventRequest_send_discordId SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_send_discordId Set_discordId( string value )
		{
			request.AddString("discordId", value );
			return this;
		}
	}
			
	/// <summary>
	/// Sends send_mail with mail_from, mail_type and mail_body strings. If a setter is never
	/// called, its key is simply absent from the request.
	/// </summary>
	public class LogEventRequest_send_mail : GSTypedRequest<LogEventRequest_send_mail, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_send_mail() : base("LogEventRequest"){
			request.AddString("eventKey", "send_mail");
		}

		public LogEventRequest_send_mail Set_mail_from( string value )
		{
			request.AddString("mail_from", value );
			return this;
		}

		public LogEventRequest_send_mail Set_mail_type( string value )
		{
			request.AddString("mail_type", value );
			return this;
		}

		/// <summary>
		/// The body goes as one string attribute, with no length check or encoding in this code.
		/// </summary>
		public LogEventRequest_send_mail Set_mail_body( string value )
		{
			request.AddString("mail_body", value );
			return this;
		}
	}

	/// <summary>
	/// Challenge form of send_mail, with the same three setters plus challengeInstanceId.
	/// </summary>
	public class LogChallengeEventRequest_send_mail : GSTypedRequest<LogChallengeEventRequest_send_mail, LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_send_mail() : base("LogChallengeEventRequest"){
			request.AddString("eventKey", "send_mail");
		}

		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogChallengeEventResponse (response);
		}

		public LogChallengeEventRequest_send_mail SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_send_mail Set_mail_from( string value )
		{
			request.AddString("mail_from", value );
			return this;
		}

		public LogChallengeEventRequest_send_mail Set_mail_type( string value )
		{
			request.AddString("mail_type", value );
			return this;
		}

		public LogChallengeEventRequest_send_mail Set_mail_body( string value )
		{
			request.AddString("mail_body", value );
			return this;
		}
	}
			
	/// <summary>
	/// Sends send_new_marathon_list with three string attributes: levelList, gameVersion and
	/// marathonType.
	/// </summary>
	public class LogEventRequest_send_new_marathon_list : GSTypedRequest<LogEventRequest_send_new_marathon_list, LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse (GSObject response){
			return new LogEventResponse (response);
		}

		public LogEventRequest_send_new_marathon_list() : base("LogEventRequest"){
			request.AddString("eventKey", "send_new_marathon_list");
		}

		/// <summary>
		/// levelList is one string, so the caller must turn a list of levels into text before
		/// adding it.
		/// </summary>
		public LogEventRequest_send_new_marathon_list Set_levelList( string value )
		{
			request.AddString("levelList", value );
			return this;
		}

		public LogEventRequest_send_new_marathon_list Set_gameVersion( string value )
		{
			request.AddString("gameVersion", value );
			return this;
		}

		public LogEventRequest_send_new_marathon_list Set_marathonType( string value )
		{
			request.AddString("marathonType", value );
			return this;
		}
	}
}
