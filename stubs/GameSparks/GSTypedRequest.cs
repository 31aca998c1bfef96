// Stand-in for the GameSparks request and response base types. No server is reachable: every request is answered, at once, with an error response whose Errors hold "error": "timeout".
using System;
using System.Collections;
using System.Collections.Generic;

namespace GameSparks.Core
{
    public abstract class GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse
    {
        protected readonly GSRequestData request = new GSRequestData();

        protected GSTypedRequest(string requestType)
        {
            request.AddString("@class", "." + requestType);
        }

        protected abstract GSTypedResponse BuildResponse(GSObject response);

        // The one callback takes the answer, error or not.
        public void Send(Action<TResponse> callback) => Send(callback, callback);

        public void Send(Action<TResponse> success, Action<TResponse> error)
        {
            Dictionary<string, object> timeout = new Dictionary<string, object> { ["error"] = "timeout" };
            error?.Invoke((TResponse)BuildResponse(new GSObject(new Dictionary<string, object> { ["error"] = timeout })));
        }
    }

    public class GSTypedResponse
    {
        protected readonly GSData response;

        public GSTypedResponse(GSData response)
        {
            this.response = response;
        }

        public bool HasErrors => response.BaseData.ContainsKey("error");

        public GSData Errors => response.GetGSData("error");

        public GSData ScriptData => response.GetGSData("scriptData");

        public string JSONString => response.JSON;
    }

    // A typed view over a list of GSData items; a missing list reads as empty.
    public class GSEnumerable<T> : IEnumerable<T>
    {
        private readonly IEnumerable<object> _data;
        private readonly Func<GSData, T> _creator;

        public GSEnumerable(IEnumerable<object> data, Func<GSData, T> creator)
        {
            _data = data ?? new object[0];
            _creator = creator;
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (object item in _data)
                yield return _creator((GSData)item);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
