// Stand-in for SimpleJSON (namespace SimpleJSON): a small read-only JSON tree over System.Text.Json.Nodes.
// Not the library.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        internal static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>Parses JSON text; text that is not valid JSON gives a string node holding the text.</summary>
        public static JSONNode Parse(string aJSON)
        {
            if (aJSON == null)
            {
                return new JSONNode(null);
            }
            try
            {
                return JSONNode.Wrap(JsonNode.Parse(aJSON));
            }
            catch (JsonException)
            {
                return new JSONNode(JsonValue.Create(aJSON));
            }
        }
    }

    /// <summary>A node of the tree; a missing key or index gives an empty node, never null.</summary>
    public class JSONNode
    {
        internal readonly JsonNode node;

        internal JSONNode(JsonNode node)
        {
            this.node = node;
        }

        internal static JSONNode Wrap(JsonNode node)
        {
            if (node is JsonArray)
            {
                return new JSONArray(node);
            }
            return new JSONNode(node);
        }

        public virtual JSONNode this[string aKey]
        {
            get
            {
                JsonObject obj = node as JsonObject;
                JsonNode child;
                if (obj != null && aKey != null && obj.TryGetPropertyValue(aKey, out child))
                {
                    return Wrap(child);
                }
                return new JSONNode(null);
            }
        }

        public virtual JSONNode this[int aIndex]
        {
            get
            {
                JsonArray arr = node as JsonArray;
                if (arr != null && aIndex >= 0 && aIndex < arr.Count)
                {
                    return Wrap(arr[aIndex]);
                }
                return new JSONNode(null);
            }
        }

        public virtual JSONArray AsArray
        {
            get
            {
                return new JSONArray(node as JsonArray);
            }
        }

        public virtual int Count
        {
            get
            {
                if (node is JsonArray)
                {
                    return ((JsonArray)node).Count;
                }
                if (node is JsonObject)
                {
                    return ((JsonObject)node).Count;
                }
                return 0;
            }
        }

        /// <summary>A string unquoted, a number or bool as its text, "" for anything else.</summary>
        public virtual string Value
        {
            get
            {
                JsonValue value = node as JsonValue;
                if (value == null)
                {
                    return "";
                }
                string s;
                if (value.TryGetValue(out s))
                {
                    return s;
                }
                return value.ToJsonString(JSON.options);
            }
        }

        /// <summary>Compact JSON text of the node ("" for an empty node).</summary>
        public override string ToString()
        {
            if (node == null)
            {
                return "";
            }
            return node.ToJsonString(JSON.options);
        }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonNode node) : base(node)
        {
        }
    }
}
