// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a plain sign-in and social service that
// answers from a data file (Facebook/graph.json, or the file named by FB_GRAPH). Not the SDK.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public delegate void InitDelegate();

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppLinkResult : IResult
    {
        string TargetUrl { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = permissions;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }

        public string UserId { get; }

        public IEnumerable<string> Permissions { get; }
    }

    public static class Utilities
    {
        /// <summary>Gets the value converted to T when the key is present; false otherwise.</summary>
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object obj;
            if (dictionary != null && dictionary.TryGetValue(key, out obj) && obj != null)
            {
                if (obj is T)
                {
                    value = (T)obj;
                }
                else
                {
                    value = (T)Convert.ChangeType(obj, typeof(T), CultureInfo.InvariantCulture);
                }
                return true;
            }
            value = default(T);
            return false;
        }
    }

    /// <summary>One answer type for every call.</summary>
    internal class Result : IGraphResult, IAppLinkResult, IAppRequestResult, IShareResult, ILoginResult
    {
        public Result(string rawResult, string error)
        {
            RawResult = rawResult;
            Error = error;
            ResultDictionary = new Dictionary<string, object>();
            if (error == null)
            {
                JsonObject obj = JsonNode.Parse(rawResult) as JsonObject;
                if (obj != null)
                {
                    foreach (KeyValuePair<string, JsonNode> member in obj)
                    {
                        ResultDictionary[member.Key] = FB.Text(member.Value);
                    }
                }
            }
        }

        public string Error { get; }
        public bool Cancelled { get; internal set; }
        public string RawResult { get; }
        public IDictionary<string, object> ResultDictionary { get; }
        public string TargetUrl { get; internal set; }
        public string RequestID { get; internal set; }
        public IEnumerable<string> To { get; internal set; }
        public string PostId { get; internal set; }
        public AccessToken AccessToken { get; internal set; }
    }

    public static class FB
    {
        /// <summary>Everything posted, requested or shared: "POST path fields", "REQUEST message to: ids", "SHARE url title".</summary>
        public static List<string> posts = new List<string>();

        /// <summary>Logged app events: "name key=value ...".</summary>
        public static List<string> loggedEvents = new List<string>();

        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        static readonly List<string> granted = new List<string>();
        static JsonNode data;
        static int nextId = 7001;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                Later.Run(() => onInitComplete());
            }
        }

        public static void ActivateApp()
        {
            Debug.Log("FB.ActivateApp");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            List<string> fields = new List<string>();
            if (formData != null)
            {
                foreach (KeyValuePair<string, string> pair in formData)
                {
                    fields.Add(pair.Key + "=" + pair.Value);
                }
            }
            Graph(query, method, callback, fields);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            List<string> fields = new List<string>();
            if (formData != null)
            {
                fields.AddRange(formData.entries);
            }
            Graph(query, method, callback, fields);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            List<string> ids = to == null ? new List<string>() : new List<string>(to);
            Record("REQUEST " + message + " to: " + string.Join(",", ids));
            string id = NewId();
            JsonArray toJson = new JsonArray();
            foreach (string s in ids)
            {
                toJson.Add(s);
            }
            JsonObject raw = new JsonObject { ["request"] = id, ["to"] = toJson };
            Result result = new Result(raw.ToJsonString(options), null);
            result.RequestID = id;
            result.To = ids;
            Answer(callback, result);
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Record("SHARE " + contentURL + " " + contentTitle);
            string id = NewId();
            JsonObject raw = new JsonObject { ["id"] = id };
            Result result = new Result(raw.ToJsonString(options), null);
            result.PostId = id;
            Answer(callback, result);
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            string url = Text(Data["app_link"]) ?? "";
            JsonObject raw = new JsonObject { ["target_url"] = url, ["url"] = url };
            Result result = new Result(raw.ToJsonString(options), null);
            result.TargetUrl = url;
            Answer(callback, result);
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string entry = logEvent;
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> pair in parameters)
                {
                    entry += " " + pair.Key + "=" + pair.Value;
                }
            }
            loggedEvents.Add(entry);
            Debug.Log("FB.LogAppEvent " + entry);
        }

        /// <summary>Back to not initialised and logged out, nothing recorded; the data file is read again on next use.</summary>
        public static void Reset()
        {
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
            granted.Clear();
            posts.Clear();
            loggedEvents.Clear();
            data = null;
            nextId = 7001;
        }

        static JsonNode Data
        {
            get
            {
                if (data == null)
                {
                    string path = Environment.GetEnvironmentVariable("FB_GRAPH");
                    if (string.IsNullOrEmpty(path))
                    {
                        path = Path.Combine(AppContext.BaseDirectory, "Facebook", "graph.json");
                    }
                    data = JsonNode.Parse(File.ReadAllText(path));
                }
                return data;
            }
        }

        /// <summary>A JSON value as text: strings unquoted, numbers and bools as written, objects and arrays as JSON.</summary>
        internal static string Text(JsonNode node)
        {
            if (node == null)
            {
                return null;
            }
            string s;
            if (node is JsonValue && ((JsonValue)node).TryGetValue(out s))
            {
                return s;
            }
            return node.ToJsonString(options);
        }

        static string NewId()
        {
            return (nextId++).ToString(CultureInfo.InvariantCulture);
        }

        static void Record(string entry)
        {
            posts.Add(entry);
            Debug.Log("FB " + entry);
        }

        static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null)
            {
                Later.Run(() => callback(result));
            }
        }

        static Result Failure(string message)
        {
            JsonObject raw = new JsonObject { ["error"] = new JsonObject { ["message"] = message } };
            string text = raw.ToJsonString(options);
            return new Result(text, text);
        }

        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (!IsInitialized)
            {
                Answer(callback, Failure("FB.Init() has not been called"));
                return;
            }
            if (permissions != null)
            {
                foreach (string p in permissions)
                {
                    if (!granted.Contains(p))
                    {
                        granted.Add(p);
                    }
                }
            }
            string userId = Text(Data["login"]["user_id"]);
            string token = Text(Data["login"]["access_token"]);
            AccessToken.CurrentAccessToken = new AccessToken(token, userId, new List<string>(granted));
            JsonArray grantedJson = new JsonArray();
            foreach (string p in granted)
            {
                grantedJson.Add(p);
            }
            JsonObject raw = new JsonObject { ["user_id"] = userId, ["access_token"] = token, ["granted_permissions"] = grantedJson };
            Result result = new Result(raw.ToJsonString(options), null);
            result.AccessToken = AccessToken.CurrentAccessToken;
            Answer(callback, result);
        }

        static void Graph(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, List<string> formFields)
        {
            if (!IsLoggedIn)
            {
                Answer(callback, Failure("An active access token must be used to query information about the current user."));
                return;
            }

            string path = query ?? "";
            if (path.StartsWith("https://graph.facebook.com"))
            {
                path = path.Substring("https://graph.facebook.com".Length);
            }
            path = path.TrimStart('/');
            List<string> fields = null;
            int limit = -1;
            int mark = path.IndexOf('?');
            if (mark >= 0)
            {
                foreach (string part in path.Substring(mark + 1).Split('&'))
                {
                    if (part.StartsWith("fields="))
                    {
                        fields = new List<string>();
                        foreach (string f in part.Substring("fields=".Length).Split(','))
                        {
                            // "picture.width(100)" asks for the field "picture".
                            fields.Add(f.Split('.', '(', '{')[0]);
                        }
                    }
                    else if (part.StartsWith("limit="))
                    {
                        int.TryParse(part.Substring("limit=".Length), out limit);
                    }
                }
                path = path.Substring(0, mark);
            }

            if (method == HttpMethod.POST)
            {
                Record("POST " + path + (formFields.Count > 0 ? " " + string.Join(" ", formFields) : ""));
                JsonObject posted = path.EndsWith("/notifications")
                    ? new JsonObject { ["success"] = true }
                    : new JsonObject { ["id"] = NewId() };
                Answer(callback, new Result(posted.ToJsonString(options), null));
                return;
            }

            JsonObject graph = Data["graph"] as JsonObject;
            JsonNode found;
            if (graph == null || !graph.TryGetPropertyValue(path, out found) || found == null)
            {
                Answer(callback, Failure("Unsupported get request. Object with ID '" + path + "' does not exist"));
                return;
            }
            JsonNode answer = found.DeepClone();
            JsonArray list = answer is JsonObject ? answer["data"] as JsonArray : null;
            if (list != null)
            {
                while (limit >= 0 && list.Count > limit)
                {
                    list.RemoveAt(list.Count - 1);
                }
                if (fields != null)
                {
                    foreach (JsonNode entry in list)
                    {
                        Pick(entry as JsonObject, fields);
                    }
                }
            }
            else if (fields != null)
            {
                Pick(answer as JsonObject, fields);
            }
            Answer(callback, new Result(answer.ToJsonString(options), null));
        }

        /// <summary>Keeps only "id" and the given fields.</summary>
        static void Pick(JsonObject obj, List<string> fields)
        {
            if (obj == null)
            {
                return;
            }
            List<string> drop = new List<string>();
            foreach (KeyValuePair<string, JsonNode> member in obj)
            {
                if (member.Key != "id" && !fields.Contains(member.Key))
                {
                    drop.Add(member.Key);
                }
            }
            foreach (string key in drop)
            {
                obj.Remove(key);
            }
        }
    }
}
