// Stand-in for the brainCloud client and its wrapper component. No server is reachable: every call fails as when offline (status 900, reason 90001, a network timeout), through its failure callback on the wrapper's next Update, as the client runs its callbacks.
using System;
using System.Collections.Generic;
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

        public void AuthenticateUniversal(string userId, string password, bool forceCreate, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            Client.Fail(failure, cbObject);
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
        public const int NetworkErrorStatus = 900, NetworkTimeoutReason = 90001;

        private readonly Queue<Action> _callbacks = new Queue<Action>();
        private FileUploadSuccessCallback _uploadSuccess;
        private FileUploadFailedCallback _uploadFailed;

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

        // Kept, but never called: no upload ever starts.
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

        internal void Fail(FailureCallback failure, object cbObject)
        {
            if (failure != null)
                _callbacks.Enqueue(() => failure(NetworkErrorStatus, NetworkTimeoutReason, "{\"status\":900,\"reason_code\":90001,\"status_message\":\"Network error\"}", cbObject));
        }

        public void RunCallbacks()
        {
            for (int i = _callbacks.Count; i > 0; i--)
                _callbacks.Dequeue()();
        }
    }

    public abstract class BrainCloudService
    {
        protected readonly BrainCloudClient _client;

        protected BrainCloudService(BrainCloudClient client)
        {
            _client = client;
        }
    }

    public class BrainCloudScript : BrainCloudService
    {
        public BrainCloudScript(BrainCloudClient client) : base(client)
        {
        }

        public void RunScript(string scriptName, string jsonScriptData, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Fail(failure, cbObject);
        }
    }

    public class BrainCloudPlayerState : BrainCloudService
    {
        public BrainCloudPlayerState(BrainCloudClient client) : base(client)
        {
        }

        public void UpdateName(string userName, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Fail(failure, cbObject);
        }

        public void UpdateAttributes(string jsonAttributes, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Fail(failure, cbObject);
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

        public void GetGlobalLeaderboardView(string leaderboardId, SortOrder sort, int beforeCount, int afterCount, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Fail(failure, cbObject);
        }

        public void GetGlobalLeaderboardPage(string leaderboardId, SortOrder sort, int startIndex, int endIndex, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Fail(failure, cbObject);
        }

        public void GetPlayerScore(string leaderboardId, int versionId, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Fail(failure, cbObject);
        }
    }

    public class BrainCloudFile : BrainCloudService
    {
        public BrainCloudFile(BrainCloudClient client) : base(client)
        {
        }

        // The upload is refused before it starts, so the file-upload callbacks are not called.
        public void UploadFileFromMemory(string cloudPath, string cloudFilename, bool shareable, bool replaceIfExists, byte[] fileData, SuccessCallback success = null, FailureCallback failure = null, object cbObject = null)
        {
            _client.Fail(failure, cbObject);
        }
    }
}
