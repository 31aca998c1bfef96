// Stand-in for the GameSparks core data types: real dictionaries, as the generated requests and responses and the game fill and read them.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameSparks.Core
{
    public class GSData
    {
        protected readonly IDictionary<string, object> _data;

        public GSData() : this(new Dictionary<string, object>())
        {
        }

        public GSData(IDictionary<string, object> data)
        {
            _data = data;
        }

        public IDictionary<string, object> BaseData => _data;

        public string JSON => JsonConvert.SerializeObject(_data);

        public override string ToString() => JSON;

        public string GetString(string name) => _data.TryGetValue(name, out object v) ? v as string : null;

        public long? GetNumber(string name) => _data.TryGetValue(name, out object v) && v != null ? System.Convert.ToInt64(v) : (long?)null;

        public GSData GetGSData(string name) => _data.TryGetValue(name, out object v) && v is IDictionary<string, object> d ? new GSData(d) : null;

        public List<string> GetStringList(string name) => _data.TryGetValue(name, out object v) ? v as List<string> : null;

        // The items are the list's objects, each a GSData; null when there is no such list.
        public List<object> GetObjectList(string name)
        {
            if (!_data.TryGetValue(name, out object v) || !(v is IList<object> list))
                return null;
            List<object> result = new List<object>();
            foreach (object item in list)
                result.Add(item is IDictionary<string, object> d ? new GSData(d) : item);
            return result;
        }
    }

    public class GSObject : GSData
    {
        public GSObject(IDictionary<string, object> data) : base(data)
        {
        }
    }

    public class GSRequestData : GSData
    {
        public GSRequestData AddString(string name, string value)
        {
            _data[name] = value;
            return this;
        }

        public GSRequestData AddNumber(string name, long value)
        {
            _data[name] = value;
            return this;
        }

        public GSRequestData AddBoolean(string name, bool value)
        {
            _data[name] = value;
            return this;
        }

        public GSRequestData AddStringList(string name, List<string> value)
        {
            _data[name] = value == null ? null : new List<string>(value);
            return this;
        }
    }
}
