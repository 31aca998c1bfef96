// Stand-in for the GameSparks upload-complete message: with no server none ever arrives, so Listener is never raised.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    public class UploadCompleteMessage
    {
        public static event Action<UploadCompleteMessage> Listener;

        private readonly GSData _data;

        public UploadCompleteMessage(GSData data)
        {
            _data = data;
        }

        public string UploadId => _data.GetString("uploadId");

        public _UploadData UploadData => new _UploadData(_data.GetGSData("uploadData"));

        public class _UploadData
        {
            private readonly GSData _data;

            public _UploadData(GSData data)
            {
                _data = data;
            }

            public string FileName => _data.GetString("fileName");
        }
    }
}
