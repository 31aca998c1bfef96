#pragma warning disable 0108
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	using GameSparks.Api.Requests;
	using GameSparks.Api.Responses;
	using GameSparks.Api.Messages;
	using System.Collections.Generic;

	/// <summary>
	/// Logs a challenge event whose eventKey is fixed to send_new_marathon_list. All three payload
	/// fields are strings, so any structured value such as the level list must already be encoded
	/// into one string by the caller.
	/// </summary>
	public class LogChallengeEventRequest_send_new_marathon_list : GSTypedRequest<LogChallengeEventRequest_send_new_marathon_list,LogChallengeEventResponse>
	{
		/// <summary>
		/// The base gets the request type name, and eventKey is written here so that every instance
		/// carries it before any setter runs. No setter in this class touches it.
		/// </summary>
		public LogChallengeEventRequest_send_new_marathon_list() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "send_new_marathon_list");
		}

		/// <summary>
		/// Casts the raw GSObject to GSData before wrapping it. The leaderboard classes further
		/// down pass the GSObject to their response constructors unchanged.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		/// <summary>
		/// Adds the challenge instance the event is logged against. This setter exists only on the
		/// LogChallengeEvent classes, never on the LogEvent ones.
		/// </summary>
		public LogChallengeEventRequest_send_new_marathon_list SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}		
		/// <summary>
		/// Each setter writes one named field and returns this, so calls chain. For example,
		/// Set_levelList(a).Set_gameVersion(b) leaves the request holding eventKey, levelList and
		/// gameVersion.
		/// </summary>
		public LogChallengeEventRequest_send_new_marathon_list Set_levelList( string value )
		{
			request.AddString("levelList", value);
			return this;
		}
		public LogChallengeEventRequest_send_new_marathon_list Set_gameVersion( string value )
		{
			request.AddString("gameVersion", value);
			return this;
		}
		/// <summary>
		/// A field whose setter is never called is simply absent from the request, because nothing
		/// here writes defaults.
		/// </summary>
		public LogChallengeEventRequest_send_new_marathon_list Set_marathonType( string value )
		{
			request.AddString("marathonType", value);
			return this;
		}
	}

}
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	using GameSparks.Api.Requests;
	using GameSparks.Api.Responses;
	using GameSparks.Api.Messages;
	using System.Collections.Generic;

	/// <summary>
	/// LogEvent twin of the challenge class further down. It has the same eventKey and the same
	/// five fields, but no challenge instance id, and it builds a plain LogEventResponse.
	/// </summary>
	public class LogEventRequest_discord_ping_normal : GSTypedRequest<LogEventRequest_discord_ping_normal,LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}

		/// <summary>
		/// Because eventKey is fixed here, two instances differ only in the fields their setters
		/// add.
		/// </summary>
		public LogEventRequest_discord_ping_normal() : base("LogEventRequest")
		{
			request.AddString("eventKey", "discord_ping_normal");
		}
		/// <summary>
		/// userID, rank and time are longs sent through AddNumber, while levelName and playerName
		/// go through AddString. Nothing here checks key names or values before they are added.
		/// </summary>
		public LogEventRequest_discord_ping_normal Set_userID( long value )
		{
			request.AddNumber("userID", value);
			return this;
		}
		public LogEventRequest_discord_ping_normal Set_rank( long value )
		{
			request.AddNumber("rank", value);
			return this;
		}
		public LogEventRequest_discord_ping_normal Set_levelName( string value )
		{
			request.AddString("levelName", value);
			return this;
		}
		public LogEventRequest_discord_ping_normal Set_playerName( string value )
		{
			request.AddString("playerName", value);
			return this;
		}
		/// <summary>
		/// Example: Set_rank(3).Set_time(61500) adds rank=3 and time=61500 as numbers. This code
		/// does not define any unit for time.
		/// </summary>
		public LogEventRequest_discord_ping_normal Set_time( long value )
		{
			request.AddNumber("time", value);
			return this;
		}
	}

}
#pragma warning restore 0108
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	using GameSparks.Api.Requests;
	using GameSparks.Api.Responses;
	using GameSparks.Api.Messages;
	using System.Collections.Generic;

	/// <summary>
	/// Challenge-scoped counterpart of LogEventRequest_discord_ping_normal. It has the identical
	/// eventKey and fields plus SetChallengeInstanceId, and its reply is wrapped as
	/// LogChallengeEventResponse.
	/// </summary>
	public class LogChallengeEventRequest_discord_ping_normal : GSTypedRequest<LogChallengeEventRequest_discord_ping_normal,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_discord_ping_normal() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "discord_ping_normal");
		}

		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		/// <summary>
		/// Without this call the request has no challengeInstanceId field at all, because nothing
		/// here supplies a default.
		/// </summary>
		public LogChallengeEventRequest_discord_ping_normal SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}		
		/// <summary>
		/// Numeric fields take a long, so an int argument widens implicitly and keeps its value.
		/// </summary>
		public LogChallengeEventRequest_discord_ping_normal Set_userID( long value )
		{
			request.AddNumber("userID", value);
			return this;
		}
		public LogChallengeEventRequest_discord_ping_normal Set_rank( long value )
		{
			request.AddNumber("rank", value);
			return this;
		}
		public LogChallengeEventRequest_discord_ping_normal Set_levelName( string value )
		{
			request.AddString("levelName", value);
			return this;
		}
		public LogChallengeEventRequest_discord_ping_normal Set_playerName( string value )
		{
			request.AddString("playerName", value);
			return this;
		}
		public LogChallengeEventRequest_discord_ping_normal Set_time( long value )
		{
			request.AddNumber("time", value);
			return this;
		}
	}

}
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	using GameSparks.Api.Requests;
	using GameSparks.Api.Responses;
	using GameSparks.Api.Messages;
	using System.Collections.Generic;

	/// <summary>
	/// Logs the update_player_PDP event with a single string field, upload_id.
	/// </summary>
	public class LogEventRequest_update_player_PDP : GSTypedRequest<LogEventRequest_update_player_PDP,LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}

		public LogEventRequest_update_player_PDP() : base("LogEventRequest")
		{
			request.AddString("eventKey", "update_player_PDP");
		}
		/// <summary>
		/// The id is added as given. A null or empty string reaches AddString with no check here.
		/// </summary>
		public LogEventRequest_update_player_PDP Set_upload_id( string value )
		{
			request.AddString("upload_id", value);
			return this;
		}
	}

}
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	using GameSparks.Api.Requests;
	using GameSparks.Api.Responses;
	using GameSparks.Api.Messages;
	using System.Collections.Generic;

	/// <summary>
	/// Same event and field as LogEventRequest_update_player_PDP, but sent as a
	/// LogChallengeEventRequest with an optional challenge instance id.
	/// </summary>
	public class LogChallengeEventRequest_update_player_PDP : GSTypedRequest<LogChallengeEventRequest_update_player_PDP,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_update_player_PDP() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "update_player_PDP");
		}

		/// <summary>
		/// Same cast-to-GSData wrap as the other challenge event classes.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		public LogChallengeEventRequest_update_player_PDP SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}		
		public LogChallengeEventRequest_update_player_PDP Set_upload_id( string value )
		{
			request.AddString("upload_id", value);
			return this;
		}
	}

}
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	using GameSparks.Api.Requests;
	using GameSparks.Api.Responses;
	using GameSparks.Api.Messages;
	using System.Collections.Generic;

	/// <summary>
	/// Logs validate_time with one numeric field. For example, Set_time_stamp(12345) leaves the
	/// request holding eventKey=validate_time and time_stamp=12345.
	/// </summary>
	public class LogEventRequest_validate_time : GSTypedRequest<LogEventRequest_validate_time,LogEventResponse>
	{
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}

		public LogEventRequest_validate_time() : base("LogEventRequest")
		{
			request.AddString("eventKey", "validate_time");
		}
		/// <summary>
		/// time_stamp is a long handed to AddNumber unchanged. No clock, unit or range conversion
		/// happens in this class.
		/// </summary>
		public LogEventRequest_validate_time Set_time_stamp( long value )
		{
			request.AddNumber("time_stamp", value);
			return this;
		}
	}

}
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	using GameSparks.Api.Requests;
	using GameSparks.Api.Responses;
	using GameSparks.Api.Messages;
	using System.Collections.Generic;

	/// <summary>
	/// Challenge form of validate_time. Its payload is identical apart from the optional
	/// challengeInstanceId.
	/// </summary>
	public class LogChallengeEventRequest_validate_time : GSTypedRequest<LogChallengeEventRequest_validate_time,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_validate_time() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "validate_time");
		}

		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		public LogChallengeEventRequest_validate_time SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}		
		public LogChallengeEventRequest_validate_time Set_time_stamp( long value )
		{
			request.AddNumber("time_stamp", value);
			return this;
		}
	}

}
namespace GameSparks.Api.Requests{
		using GameSparks.Core;
		using GameSparks.Api.Requests;
		using GameSparks.Api.Responses;
		using GameSparks.Api.Messages;
		using System.Collections.Generic;
		
		/// <summary>
		/// Reads the ch_marathon_country leaderboard. The constructor fixes leaderboardShortCode
		/// rather than an eventKey, and the setters add optional selection fields.
		/// </summary>
		public class LeaderboardDataRequest_ch_marathon_country : GSTypedRequest<LeaderboardDataRequest_ch_marathon_country,LeaderboardDataResponse_ch_marathon_country>
		{
			public LeaderboardDataRequest_ch_marathon_country() : base("LeaderboardDataRequest"){
				request.AddString("leaderboardShortCode", "ch_marathon_country");
			}
			
			/// <summary>
			/// Passes the GSObject straight to the board-specific response type, with no cast to
			/// GSData as the event classes do.
			/// </summary>
			protected override GSTypedResponse BuildResponse(GSObject response)
			{
				return new LeaderboardDataResponse_ch_marathon_country(response);
			}				
			/// <summary>
			/// Adds challengeInstanceId for a challenge-scoped read. The AroundMe classes have no
			/// such setter.
			/// </summary>
			public LeaderboardDataRequest_ch_marathon_country SetChallengeInstanceId(string challengeInstanceId)
			{
				request.AddString("challengeInstanceId", challengeInstanceId);
				return this;
			}
			/// <summary>
			/// entryCount, includeFirst, includeLast and offset are all longs sent through
			/// AddNumber. Nothing checks their range, so zero or negative values are added as
			/// given.
			/// </summary>
			public LeaderboardDataRequest_ch_marathon_country SetEntryCount(long entryCount)
			{
				request.AddNumber("entryCount", entryCount);
				return this;
			}
			/// <summary>
			/// String lists go through AddStringList. A null or empty list is passed on with no
			/// check here.
			/// </summary>
			public LeaderboardDataRequest_ch_marathon_country SetFriendIds(List<string> friendIds)
			{
				request.AddStringList("friendIds", friendIds);
				return this;
			}
			public LeaderboardDataRequest_ch_marathon_country SetIncludeFirst(long includeFirst)
			{
				request.AddNumber("includeFirst", includeFirst);
				return this;
			}
			public LeaderboardDataRequest_ch_marathon_country SetIncludeLast(long includeLast)
			{
				request.AddNumber("includeLast", includeLast);
				return this;
			}
			/// <summary>
			/// offset exists only on the LeaderboardData classes; none of the AroundMe classes can
			/// set it.
			/// </summary>
			public LeaderboardDataRequest_ch_marathon_country SetOffset(long offset)
			{
				request.AddNumber("offset", offset);
				return this;
			}
			/// <summary>
			/// social is the only boolean field and is written with AddBoolean.
			/// </summary>
			public LeaderboardDataRequest_ch_marathon_country SetSocial(bool social)
			{
				request.AddBoolean("social", social);
				return this;
			}
			/// <summary>
			/// teamIds and teamTypes are separate lists, and this class does not relate one to the
			/// other.
			/// </summary>
			public LeaderboardDataRequest_ch_marathon_country SetTeamIds(List<string> teamIds)
			{
				request.AddStringList("teamIds", teamIds);
				return this;
			}
			public LeaderboardDataRequest_ch_marathon_country SetTeamTypes(List<string> teamTypes)
			{
				request.AddStringList("teamTypes", teamTypes);
				return this;
			}
		}

}
namespace GameSparks.Api.Requests{
		using GameSparks.Core;
		using GameSparks.Api.Requests;
		using GameSparks.Api.Responses;
		using GameSparks.Api.Messages;
		using System.Collections.Generic;
		
		/// <summary>
		/// Around-me read of the ch_marathon_country board. It shares the fixed short code and most
		/// setters with the LeaderboardData class, but lacks SetChallengeInstanceId and SetOffset.
		/// It builds an AroundMeLeaderboardResponse_ch_marathon_country.
		/// </summary>
		public class AroundMeLeaderboardRequest_ch_marathon_country : GSTypedRequest<AroundMeLeaderboardRequest_ch_marathon_country,AroundMeLeaderboardResponse_ch_marathon_country>
		{
			public AroundMeLeaderboardRequest_ch_marathon_country() : base("AroundMeLeaderboardRequest"){
				request.AddString("leaderboardShortCode", "ch_marathon_country");
			}
			
			protected override GSTypedResponse BuildResponse(GSObject response)
			{
				return new AroundMeLeaderboardResponse_ch_marathon_country(response);
			}				
			/// <summary>
			/// Numeric handling matches the data request. For example, SetEntryCount(10) adds
			/// entryCount=10.
			/// </summary>
			public AroundMeLeaderboardRequest_ch_marathon_country SetEntryCount(long entryCount)
			{
				request.AddNumber("entryCount", entryCount);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_country SetFriendIds(List<string> friendIds)
			{
				request.AddStringList("friendIds", friendIds);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_country SetIncludeFirst(long includeFirst)
			{
				request.AddNumber("includeFirst", includeFirst);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_country SetIncludeLast(long includeLast)
			{
				request.AddNumber("includeLast", includeLast);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_country SetSocial(bool social)
			{
				request.AddBoolean("social", social);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_country SetTeamIds(List<string> teamIds)
			{
				request.AddStringList("teamIds", teamIds);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_country SetTeamTypes(List<string> teamTypes)
			{
				request.AddStringList("teamTypes", teamTypes);
				return this;
			}
		}

}
namespace GameSparks.Api.Requests{
		using GameSparks.Core;
		using GameSparks.Api.Requests;
		using GameSparks.Api.Responses;
		using GameSparks.Api.Messages;
		using System.Collections.Generic;
		
		/// <summary>
		/// LeaderboardData builder for ch_marathon_global. Only the short code and the response
		/// type differ from the ch_marathon_country class.
		/// </summary>
		public class LeaderboardDataRequest_ch_marathon_global : GSTypedRequest<LeaderboardDataRequest_ch_marathon_global,LeaderboardDataResponse_ch_marathon_global>
		{
			public LeaderboardDataRequest_ch_marathon_global() : base("LeaderboardDataRequest"){
				// The short code string selects the board. Changing it here without changing the
				// response type would pair one board's data with another board's response class.
				request.AddString("leaderboardShortCode", "ch_marathon_global");
			}
			
			protected override GSTypedResponse BuildResponse(GSObject response)
			{
				return new LeaderboardDataResponse_ch_marathon_global(response);
			}				
			public LeaderboardDataRequest_ch_marathon_global SetChallengeInstanceId(string challengeInstanceId)
			{
				request.AddString("challengeInstanceId", challengeInstanceId);
				return this;
			}
			public LeaderboardDataRequest_ch_marathon_global SetEntryCount(long entryCount)
			{
				request.AddNumber("entryCount", entryCount);
				return this;
			}
			public LeaderboardDataRequest_ch_marathon_global SetFriendIds(List<string> friendIds)
			{
				request.AddStringList("friendIds", friendIds);
				return this;
			}
			public LeaderboardDataRequest_ch_marathon_global SetIncludeFirst(long includeFirst)
			{
				request.AddNumber("includeFirst", includeFirst);
				return this;
			}
			public LeaderboardDataRequest_ch_marathon_global SetIncludeLast(long includeLast)
			{
				request.AddNumber("includeLast", includeLast);
				return this;
			}
			/// <summary>
			/// Added only when called; if this is never called, offset is absent rather than zero.
			/// </summary>
			public LeaderboardDataRequest_ch_marathon_global SetOffset(long offset)
			{
				request.AddNumber("offset", offset);
				return this;
			}
			public LeaderboardDataRequest_ch_marathon_global SetSocial(bool social)
			{
				request.AddBoolean("social", social);
				return this;
			}
			public LeaderboardDataRequest_ch_marathon_global SetTeamIds(List<string> teamIds)
			{
				request.AddStringList("teamIds", teamIds);
				return this;
			}
			public LeaderboardDataRequest_ch_marathon_global SetTeamTypes(List<string> teamTypes)
			{
				request.AddStringList("teamTypes", teamTypes);
				return this;
			}
		}

}
namespace GameSparks.Api.Requests{
		using GameSparks.Core;
		using GameSparks.Api.Requests;
		using GameSparks.Api.Responses;
		using GameSparks.Api.Messages;
		using System.Collections.Generic;
		
		/// <summary>
		/// Around-me counterpart for ch_marathon_global, with the same reduced set of setters as
		/// the other AroundMe classes.
		/// </summary>
		public class AroundMeLeaderboardRequest_ch_marathon_global : GSTypedRequest<AroundMeLeaderboardRequest_ch_marathon_global,AroundMeLeaderboardResponse_ch_marathon_global>
		{
			public AroundMeLeaderboardRequest_ch_marathon_global() : base("AroundMeLeaderboardRequest"){
				request.AddString("leaderboardShortCode", "ch_marathon_global");
			}
			
			protected override GSTypedResponse BuildResponse(GSObject response)
			{
				return new AroundMeLeaderboardResponse_ch_marathon_global(response);
			}				
			public AroundMeLeaderboardRequest_ch_marathon_global SetEntryCount(long entryCount)
			{
				request.AddNumber("entryCount", entryCount);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_global SetFriendIds(List<string> friendIds)
			{
				request.AddStringList("friendIds", friendIds);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_global SetIncludeFirst(long includeFirst)
			{
				request.AddNumber("includeFirst", includeFirst);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_global SetIncludeLast(long includeLast)
			{
				request.AddNumber("includeLast", includeLast);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_global SetSocial(bool social)
			{
				request.AddBoolean("social", social);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_global SetTeamIds(List<string> teamIds)
			{
				request.AddStringList("teamIds", teamIds);
				return this;
			}
			public AroundMeLeaderboardRequest_ch_marathon_global SetTeamTypes(List<string> teamTypes)
			{
				request.AddStringList("teamTypes", teamTypes);
				return this;
			}
		}

}
namespace GameSparks.Api.Requests{
		using GameSparks.Core;
		using GameSparks.Api.Requests;
		using GameSparks.Api.Responses;
		using GameSparks.Api.Messages;
		using System.Collections.Generic;
		
		/// <summary>
		/// LeaderboardData builder for sh_leaderboard_global. It has the same setter set as the two
		/// ch_marathon data classes.
		/// </summary>
		public class LeaderboardDataRequest_sh_leaderboard_global : GSTypedRequest<LeaderboardDataRequest_sh_leaderboard_global,LeaderboardDataResponse_sh_leaderboard_global>
		{
			public LeaderboardDataRequest_sh_leaderboard_global() : base("LeaderboardDataRequest"){
				request.AddString("leaderboardShortCode", "sh_leaderboard_global");
			}
			
			protected override GSTypedResponse BuildResponse(GSObject response)
			{
				return new LeaderboardDataResponse_sh_leaderboard_global(response);
			}				
			public LeaderboardDataRequest_sh_leaderboard_global SetChallengeInstanceId(string challengeInstanceId)
			{
				request.AddString("challengeInstanceId", challengeInstanceId);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_global SetEntryCount(long entryCount)
			{
				request.AddNumber("entryCount", entryCount);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_global SetFriendIds(List<string> friendIds)
			{
				request.AddStringList("friendIds", friendIds);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_global SetIncludeFirst(long includeFirst)
			{
				request.AddNumber("includeFirst", includeFirst);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_global SetIncludeLast(long includeLast)
			{
				request.AddNumber("includeLast", includeLast);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_global SetOffset(long offset)
			{
				request.AddNumber("offset", offset);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_global SetSocial(bool social)
			{
				request.AddBoolean("social", social);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_global SetTeamIds(List<string> teamIds)
			{
				request.AddStringList("teamIds", teamIds);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_global SetTeamTypes(List<string> teamTypes)
			{
				request.AddStringList("teamTypes", teamTypes);
				return this;
			}
		}

}
namespace GameSparks.Api.Requests{
		using GameSparks.Core;
		using GameSparks.Api.Requests;
		using GameSparks.Api.Responses;
		using GameSparks.Api.Messages;
		using System.Collections.Generic;
		
		/// <summary>
		/// Around-me builder for sh_leaderboard_global, again without offset or challenge instance
		/// id.
		/// </summary>
		public class AroundMeLeaderboardRequest_sh_leaderboard_global : GSTypedRequest<AroundMeLeaderboardRequest_sh_leaderboard_global,AroundMeLeaderboardResponse_sh_leaderboard_global>
		{
			public AroundMeLeaderboardRequest_sh_leaderboard_global() : base("AroundMeLeaderboardRequest"){
				request.AddString("leaderboardShortCode", "sh_leaderboard_global");
			}
			
			protected override GSTypedResponse BuildResponse(GSObject response)
			{
				return new AroundMeLeaderboardResponse_sh_leaderboard_global(response);
			}				
			public AroundMeLeaderboardRequest_sh_leaderboard_global SetEntryCount(long entryCount)
			{
				request.AddNumber("entryCount", entryCount);
				return this;
			}
			public AroundMeLeaderboardRequest_sh_leaderboard_global SetFriendIds(List<string> friendIds)
			{
				request.AddStringList("friendIds", friendIds);
				return this;
			}
			public AroundMeLeaderboardRequest_sh_leaderboard_global SetIncludeFirst(long includeFirst)
			{
				request.AddNumber("includeFirst", includeFirst);
				return this;
			}
			public AroundMeLeaderboardRequest_sh_leaderboard_global SetIncludeLast(long includeLast)
			{
				request.AddNumber("includeLast", includeLast);
				return this;
			}
			public AroundMeLeaderboardRequest_sh_leaderboard_global SetSocial(bool social)
			{
				request.AddBoolean("social", social);
				return this;
			}
			public AroundMeLeaderboardRequest_sh_leaderboard_global SetTeamIds(List<string> teamIds)
			{
				request.AddStringList("teamIds", teamIds);
				return this;
			}
			public AroundMeLeaderboardRequest_sh_leaderboard_global SetTeamTypes(List<string> teamTypes)
			{
				request.AddStringList("teamTypes", teamTypes);
				return this;
			}
		}

}
namespace GameSparks.Api.Requests{
		using GameSparks.Core;
		using GameSparks.Api.Requests;
		using GameSparks.Api.Responses;
		using GameSparks.Api.Messages;
		using System.Collections.Generic;
		
		/// <summary>
		/// LeaderboardData builder for sh_leaderboard_country.
		/// </summary>
		public class LeaderboardDataRequest_sh_leaderboard_country : GSTypedRequest<LeaderboardDataRequest_sh_leaderboard_country,LeaderboardDataResponse_sh_leaderboard_country>
		{
			public LeaderboardDataRequest_sh_leaderboard_country() : base("LeaderboardDataRequest"){
				request.AddString("leaderboardShortCode", "sh_leaderboard_country");
			}
			
			protected override GSTypedResponse BuildResponse(GSObject response)
			{
				return new LeaderboardDataResponse_sh_leaderboard_country(response);
			}				
			public LeaderboardDataRequest_sh_leaderboard_country SetChallengeInstanceId(string challengeInstanceId)
			{
				request.AddString("challengeInstanceId", challengeInstanceId);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_country SetEntryCount(long entryCount)
			{
				request.AddNumber("entryCount", entryCount);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_country SetFriendIds(List<string> friendIds)
			{
				request.AddStringList("friendIds", friendIds);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_country SetIncludeFirst(long includeFirst)
			{
				request.AddNumber("includeFirst", includeFirst);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_country SetIncludeLast(long includeLast)
			{
				request.AddNumber("includeLast", includeLast);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_country SetOffset(long offset)
			{
				request.AddNumber("offset", offset);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_country SetSocial(bool social)
			{
				request.AddBoolean("social", social);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_country SetTeamIds(List<string> teamIds)
			{
				request.AddStringList("teamIds", teamIds);
				return this;
			}
			public LeaderboardDataRequest_sh_leaderboard_country SetTeamTypes(List<string> teamTypes)
			{
				request.AddStringList("teamTypes", teamTypes);
				return this;
			}
		}

}
namespace GameSparks.Api.Requests{
		using GameSparks.Core;
		using GameSparks.Api.Requests;
		using GameSparks.Api.Responses;
		using GameSparks.Api.Messages;
		using System.Collections.Generic;
		
		/// <summary>
		/// Around-me builder for sh_leaderboard_country, the last of the four board pairs.
		/// </summary>
		public class AroundMeLeaderboardRequest_sh_leaderboard_country : GSTypedRequest<AroundMeLeaderboardRequest_sh_leaderboard_country,AroundMeLeaderboardResponse_sh_leaderboard_country>
		{
			public AroundMeLeaderboardRequest_sh_leaderboard_country() : base("AroundMeLeaderboardRequest"){
				request.AddString("leaderboardShortCode", "sh_leaderboard_country");
			}
			
			protected override GSTypedResponse BuildResponse(GSObject response)
			{
				return new AroundMeLeaderboardResponse_sh_leaderboard_country(response);
			}				
			public AroundMeLeaderboardRequest_sh_leaderboard_country SetEntryCount(long entryCount)
			{
				request.AddNumber("entryCount", entryCount);
				return this;
			}
			public AroundMeLeaderboardRequest_sh_leaderboard_country SetFriendIds(List<string> friendIds)
			{
				request.AddStringList("friendIds", friendIds);
				return this;
			}
			public AroundMeLeaderboardRequest_sh_leaderboard_country SetIncludeFirst(long includeFirst)
			{
				request.AddNumber("includeFirst", includeFirst);
				return this;
			}
			public AroundMeLeaderboardRequest_sh_leaderboard_country SetIncludeLast(long includeLast)
			{
				request.AddNumber("includeLast", includeLast);
				return this;
			}
			public AroundMeLeaderboardRequest_sh_leaderboard_country SetSocial(bool social)
			{
				request.AddBoolean("social", social);
				return this;
			}
			public AroundMeLeaderboardRequest_sh_leaderboard_country SetTeamIds(List<string> teamIds)
			{
				request.AddStringList("teamIds", teamIds);
				return this;
			}
			/// <summary>
			/// Like every setter here, this returns this so calls chain; none of the setters sends
			/// the request.
			/// </summary>
			public AroundMeLeaderboardRequest_sh_leaderboard_country SetTeamTypes(List<string> teamTypes)
			{
				request.AddStringList("teamTypes", teamTypes);
				return this;
			}
		}

}
