// Stand-in for the networking client library's base types (ExitGames.Client.Photon): the property
// Hashtable (a missing key reads as null) and the debug levels of the chat listener.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return key != null && TryGetValue(key, out object v) ? v : null; }
            set { base[key] = value; }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var kv in this) parts.Add("(" + kv.Key?.GetType().Name + ")" + kv.Key + "=(" + kv.Value?.GetType().Name + ")" + kv.Value);
            return "{" + string.Join(", ", parts) + "}";
        }
    }

    public enum DebugLevel : byte
    {
        ERROR = 1,
        WARNING = 2,
        INFO = 3
    }
}
