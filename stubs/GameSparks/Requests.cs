// Stand-in for the GameSparks core requests the game builds by hand; they are sent as GSTypedRequest sends them.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest() : base("LogEventRequest")
        {
        }

        protected override GSTypedResponse BuildResponse(GSObject response) => new LogEventResponse(response);

        public LogEventRequest SetEventKey(string eventKey)
        {
            request.AddString("eventKey", eventKey);
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, string value)
        {
            request.AddString(key, value);
            return this;
        }
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest() : base("LeaderboardDataRequest")
        {
        }

        protected override GSTypedResponse BuildResponse(GSObject response) => new LeaderboardDataResponse(response);

        public LeaderboardDataRequest SetLeaderboardShortCode(string leaderboardShortCode)
        {
            request.AddString("leaderboardShortCode", leaderboardShortCode);
            return this;
        }

        public LeaderboardDataRequest SetEntryCount(long entryCount)
        {
            request.AddNumber("entryCount", entryCount);
            return this;
        }
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        public ChangeUserDetailsRequest() : base("ChangeUserDetailsRequest")
        {
        }

        protected override GSTypedResponse BuildResponse(GSObject response) => new ChangeUserDetailsResponse(response);

        public ChangeUserDetailsRequest SetDisplayName(string displayName)
        {
            request.AddString("displayName", displayName);
            return this;
        }
    }
}
