// Stand-in for the brainCloud client and its wrapper component. No server here: the client keeps in memory what the game sends in this run (sign-ins, names, the times posted to the levels' and marathons' boards, each type's marathon of the month with the level list created for it, uploaded files, written under the user-data folder) and answers the game's reads from it, or fails with the server's reason code when it has nothing; each answer comes through its callback on the wrapper's next Update, as the client runs its callbacks. The player's country is BRAINCLOUD_COUNTRY ("US" when unset). With BRAINCLOUD_OFFLINE set, every call fails as when offline (status 900, reason 90001, a network timeout).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BrainCloud
{
    public delegate void SuccessCallback(string jsonResponse, object cbObject);
    public delegate void FailureCallback(int status, int reasonCode, string jsonError, object cbObject);
    public delegate void FileUploadSuccessCallback(string fileUploadId, string jsonResponse);
    public delegate void FileUploadFailedCallback(string fileUploadId, int statusCode, int reasonCode, string jsonResponse);

    public class BrainCloudWrapper : MonoBehaviour
    {
        public BrainCloudClient Client { get; } = new BrainCloudClient();
        public BrainCloudScript ScriptService => Client.ScriptService;
        public BrainCloudPlayerState PlayerStateService => Client.PlayerStateService;
        public BrainCloudSocialLeaderboard LeaderboardService => Client.LeaderboardService;
        public BrainCloudFile FileService => Client.FileService;

        public void Init()
        {
        }

        // The user id's profile, made on its first sign-in.
        public void AuthenticateUniversal(string userId, string password, bool forceCreate, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            Client.Answer(success, failure, cbObject, () =>
            {
                if (!Client.Profiles.TryGetValue(userId, out string profileId))
                    Client.Profiles[userId] = profileId = Guid.NewGuid().ToString();
                Client.ProfileId = profileId;
                Client.Names.TryGetValue(profileId, out string playerName);
                return new { profileId, countryCode = BrainCloudClient.Country, server_time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), playerName = playerName ?? "" };
            });
        }

        // No profile id is stored here.
        public void ResetStoredProfileId()
        {
        }

        void Update()
        {
            Client.RunCallbacks();
        }
    }

    public class BrainCloudClient
    {
        public const int NetworkErrorStatus = 900, NetworkTimeoutReason = 90001, BadRequestStatus = 400;

        private readonly Queue<Action> _callbacks = new Queue<Action>();
        private FileUploadSuccessCallback _uploadSuccess;
        private FileUploadFailedCallback _uploadFailed;

        // What the server holds: profiles by user id, names by profile, boards by id with their scores from the lowest time, marathons by type and seed.
        internal readonly Dictionary<string, string> Profiles = new Dictionary<string, string>(), Names = new Dictionary<string, string>();
        internal readonly Dictionary<string, List<Score>> Boards = new Dictionary<string, List<Score>>();
        internal readonly Dictionary<string, JObject> Marathons = new Dictionary<string, JObject>();
        internal string ProfileId;

        internal static string Country => Environment.GetEnvironmentVariable("BRAINCLOUD_COUNTRY") ?? "US";
        static bool Offline => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BRAINCLOUD_OFFLINE"));

        public BrainCloudClient()
        {
            ScriptService = new BrainCloudScript(this);
            PlayerStateService = new BrainCloudPlayerState(this);
            LeaderboardService = new BrainCloudSocialLeaderboard(this);
            FileService = new BrainCloudFile(this);
        }

        public BrainCloudScript ScriptService { get; }
        public BrainCloudPlayerState PlayerStateService { get; }
        public BrainCloudSocialLeaderboard LeaderboardService { get; }
        public BrainCloudFile FileService { get; }

        public void RegisterFileUploadCallback(FileUploadSuccessCallback success, FileUploadFailedCallback failure)
        {
            _uploadSuccess = success;
            _uploadFailed = failure;
        }

        public void DeregisterFileUploadCallback()
        {
            _uploadSuccess = null;
            _uploadFailed = null;
        }

        // Handles the request now and queues its answer: the data that the handler gives, or the failure it refuses with.
        internal void Answer(SuccessCallback success, FailureCallback failure, object cbObject, Func<object> handle)
        {
            int status = NetworkErrorStatus, reason = NetworkTimeoutReason;
            if (!Offline)
            {
                try
                {
                    string json = JsonConvert.SerializeObject(new { data = handle(), status = 200 });
                    if (success != null) _callbacks.Enqueue(() => success(json, cbObject));
                    return;
                }
                catch (Refusal refusal)
                {
                    status = BadRequestStatus;
                    reason = refusal.Reason;
                }
            }
            string error = JsonConvert.SerializeObject(new { status, reason_code = reason, status_message = status == NetworkErrorStatus ? "Network error" : "Refused" });
            if (failure != null) _callbacks.Enqueue(() => failure(status, reason, error, cbObject));
        }

        internal void Uploaded(string fileUploadId, string json) => _callbacks.Enqueue(() => _uploadSuccess?.Invoke(fileUploadId, json));

        public void RunCallbacks()
        {
            for (int i = _callbacks.Count; i > 0; i--)
                _callbacks.Dequeue()();
        }
    }

    internal class Refusal : Exception
    {
        // The reason codes the game tells apart: no such board, no score of the player there; and a script the server does not have.
        public const int NoBoard = 40499, NoScore = 40528, NoScript = 40400;
        public readonly int Reason;

        public Refusal(int reason) => Reason = reason;
    }

    // A player's time (ms) on a board, and its rank in an answer.
    internal class Score
    {
        public string playerId;
        public long score;
        public int rank;
        public JObject data;
    }

    public abstract class BrainCloudService
    {
        protected readonly BrainCloudClient _client;

        protected BrainCloudService(BrainCloudClient client)
        {
            _client = client;
        }

        // The board (null when nobody posted to it) and the player's place on it, from 0; -1 when they have no score there.
        private protected int Place(string leaderboardId, out List<Score> board)
        {
            _client.Boards.TryGetValue(leaderboardId, out board);
            return board == null ? -1 : board.FindIndex(s => s.playerId == _client.ProfileId);
        }
    }

    // The game's server scripts: a posted time goes on the global board and the country's of its level, or of its marathon's seed (with '-' as '_', as the game's board codes have it), each keeping a player's lowest time;
    // a marathon's entry has the player's name. Each marathon type has one marathon a month, its seed the year and month, its level list empty until the game creates it.
    public class BrainCloudScript : BrainCloudService
    {
        public BrainCloudScript(BrainCloudClient client) : base(client)
        {
        }

        public void RunScript(string scriptName, string jsonScriptData, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Answer(success, failure, cbObject, () =>
            {
                JObject args = JObject.Parse(jsonScriptData);
                string levelID = (string)args["levelID"], country = (string)args["countryCode"], seed = (string)args["marathonSeed"];
                string global = (string)args["lb_code_global"] ?? (seed == null ? "CH_Global_" + levelID : ("CH_Marathon_" + seed).Replace('-', '_'));
                string local = (string)args["lb_code_country"] ?? (seed == null ? "CH_Country_" + levelID : ("CH_Marathon_Country_" + seed).Replace('-', '_')) + "_" + country;
                switch (scriptName)
                {
                    case "Custom_Post_Score":
                        var data = new JObject { ["playerName"] = args["playerName"] ?? _client.Names.GetValueOrDefault(_client.ProfileId), ["replayUrl"] = args["replayUrl"], ["country"] = country };
                        Post(global, (long)args["time"], data);
                        Post(local, (long)args["time"], data);
                        return new { response = new { rankData = Ranks(levelID, global, local) } };
                    case "GetLBRanks":
                        return new { response = Ranks(levelID, global, local) };
                    case "GetMarathonData":
                        return new { response = Marathon((string)args["marathonType"]) };
                    case "Create_new_marathon":
                        JObject marathon = Marathon((string)args["type"]);
                        marathon["levelList"] = args["levelList"];
                        return new { response = marathon };
                    case "SendMail":
                        return new { response = new { } };
                    default:
                        throw new Refusal(Refusal.NoScript);
                }
            });
        }

        void Post(string leaderboardId, long time, JObject data)
        {
            int place = Place(leaderboardId, out List<Score> board);
            if (board == null)
                _client.Boards[leaderboardId] = board = new List<Score>();
            if (place >= 0 && board[place].score <= time) return;
            if (place >= 0) board.RemoveAt(place);
            int at = board.FindIndex(s => s.score > time);
            board.Insert(at < 0 ? board.Count : at, new Score { playerId = _client.ProfileId, score = time, data = data });
        }

        object Ranks(string levelID, string global, string local) => new { levelID, global = Rank(global), country = Rank(local) };

        JObject Marathon(string type)
        {
            string seed = DateTime.Now.ToString("yyyyMM");
            if (!_client.Marathons.TryGetValue(type + seed, out JObject marathon))
                _client.Marathons[type + seed] = marathon = new JObject { ["date"] = DateTime.Now.ToString("yyyy-MM"), ["seed"] = seed, ["levelList"] = "", ["type"] = type };
            return marathon;
        }

        object Rank(string leaderboardId)
        {
            int place = Place(leaderboardId, out List<Score> board);
            return place < 0 ? null : new { rank = place + 1, max_rank = board.Count, score = board[place].score };
        }
    }

    public class BrainCloudPlayerState : BrainCloudService
    {
        public BrainCloudPlayerState(BrainCloudClient client) : base(client)
        {
        }

        public void UpdateName(string userName, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Answer(success, failure, cbObject, () => new { playerName = _client.Names[_client.ProfileId] = userName });
        }

        // Nothing reads the attributes back.
        public void UpdateAttributes(string jsonAttributes, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Answer(success, failure, cbObject, () => new { });
        }
    }

    public class BrainCloudSocialLeaderboard : BrainCloudService
    {
        public enum SortOrder
        {
            HIGH_TO_LOW,
            LOW_TO_HIGH
        }

        public BrainCloudSocialLeaderboard(BrainCloudClient client) : base(client)
        {
        }

        // The player's entry with the given count of entries ranked before and after it.
        public void GetGlobalLeaderboardView(string leaderboardId, SortOrder sort, int beforeCount, int afterCount, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Answer(success, failure, cbObject, () =>
            {
                int place = Place(leaderboardId, out List<Score> board);
                if (place < 0) throw new Refusal(board == null ? Refusal.NoBoard : Refusal.NoScore);
                return new { leaderboard = Entries(board, sort).Where(e => e.rank >= place + 1 - beforeCount && e.rank <= place + 1 + afterCount) };
            });
        }

        // The entries from the start index to the end index, in the order asked.
        public void GetGlobalLeaderboardPage(string leaderboardId, SortOrder sort, int startIndex, int endIndex, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Answer(success, failure, cbObject, () =>
            {
                Place(leaderboardId, out List<Score> board);
                if (board == null) throw new Refusal(Refusal.NoBoard);
                return new { leaderboard = Entries(board, sort).Skip(startIndex).Take(endIndex - startIndex + 1) };
            });
        }

        public void GetPlayerScore(string leaderboardId, int versionId, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Answer(success, failure, cbObject, () =>
            {
                int place = Place(leaderboardId, out List<Score> board);
                if (place < 0) throw new Refusal(Refusal.NoScore);
                return new { score = Entries(board, SortOrder.LOW_TO_HIGH).ElementAt(place) };
            });
        }

        static IEnumerable<Score> Entries(List<Score> board, SortOrder sort)
        {
            var entries = board.Select((s, i) => new Score { playerId = s.playerId, score = s.score, rank = i + 1, data = s.data });
            return sort == SortOrder.LOW_TO_HIGH ? entries : entries.Reverse();
        }
    }

    public class BrainCloudFile : BrainCloudService
    {
        public BrainCloudFile(BrainCloudClient client) : base(client)
        {
        }

        // The file is kept under the user-data folder; its download address is that file's.
        public void UploadFileFromMemory(string cloudPath, string cloudFilename, bool shareable, bool replaceIfExists, byte[] fileData, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Answer(success, failure, cbObject, () =>
            {
                string folder = Path.Combine(Application.persistentDataPath, "BrainCloud", _client.ProfileId, cloudPath);
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, cloudFilename), uploadId = Guid.NewGuid().ToString();
                File.WriteAllBytes(path, fileData);
                var fileDetails = new { cloudPath, cloudFilename, fileSize = fileData.Length, downloadUrl = new Uri(path).AbsoluteUri };
                _client.Uploaded(uploadId, JsonConvert.SerializeObject(new { data = new { fileDetails }, status = 200 }));
                return new { fileDetails = new { uploadId, cloudPath, cloudFilename } };
            });
        }
    }
}
