// Stand-in for the GameSparks core responses: typed views that read their GSData by key.
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class LogEventResponse : GSTypedResponse
    {
        public LogEventResponse(GSData data) : base(data)
        {
        }
    }

    public class LogChallengeEventResponse : GSTypedResponse
    {
        public LogChallengeEventResponse(GSData data) : base(data)
        {
        }
    }

    public class ChangeUserDetailsResponse : GSTypedResponse
    {
        public ChangeUserDetailsResponse(GSData data) : base(data)
        {
        }
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public LeaderboardDataResponse(GSData data) : base(data)
        {
        }

        public string LeaderboardShortCode => response.GetString("leaderboardShortCode");

        public GSEnumerable<_LeaderboardData> Data => new GSEnumerable<_LeaderboardData>(response.GetObjectList("data"), data => new _LeaderboardData(data));

        public class _LeaderboardData : GSTypedResponse
        {
            public _LeaderboardData(GSData data) : base(data)
            {
            }

            public string GetStringValue(string name) => response.GetString(name);
        }
    }

    public class AroundMeLeaderboardResponse : GSTypedResponse
    {
        public AroundMeLeaderboardResponse(GSData data) : base(data)
        {
        }
    }
}
