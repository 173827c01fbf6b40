// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a plain sign-in and social service that
// answers from a data file (Facebook/graph.json, or the file named by FB_GRAPH). Posts, requests and
// shares are kept in a list and printed. Answers arrive on a later frame. Not the SDK.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public delegate void InitDelegate();
    public enum HttpMethod { GET, POST }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }
    public interface IGraphResult : IResult { }
    public interface IAppLinkResult : IResult { string TargetUrl { get; } }
    public interface IAppRequestResult : IResult { IEnumerable<string> To { get; } }
    public interface IShareResult : IResult { }
    public interface ILoginResult : IResult { }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }
    }

    public static class Utilities
    {
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object found;
            bool has = dictionary.TryGetValue(key, out found) && found is T;
            value = has ? (T)found : default(T);
            return has;
        }
    }

    /// <summary>One answer type for every call; ResultDictionary holds the top-level members as text.</summary>
    internal class Result : IGraphResult, IAppLinkResult, IAppRequestResult, IShareResult, ILoginResult
    {
        public Result(string rawResult, bool failed = false)
        {
            RawResult = rawResult;
            Error = failed ? rawResult : null;
            ResultDictionary = new Dictionary<string, object>();
            // Nested objects and arrays are stored as their JSON text, and numbers and booleans as
            // that text too, unlike the SDK, whose ResultDictionary holds nested dictionaries,
            // lists and numbers.
            if (!failed && JsonNode.Parse(rawResult) is JsonObject members)
                foreach (KeyValuePair<string, JsonNode> m in members)
                    ResultDictionary[m.Key] = m.Value is JsonValue v && v.TryGetValue(out string text) ? text : m.Value?.ToJsonString();
        }

        public string Error { get; }
        /// <summary>
        /// No call in this stub ever reports a cancel, unlike the SDK, where Cancelled is true when
        /// the user closes the login or share dialog.
        /// </summary>
        public bool Cancelled { get { return false; } }
        public string RawResult { get; }
        public IDictionary<string, object> ResultDictionary { get; }
        public string TargetUrl { get; set; }
        public IEnumerable<string> To { get; set; }
    }

    public static class FB
    {
        /// <summary>Everything posted, requested or shared, as printed.</summary>
        public static readonly List<string> posts = new List<string>();
        public static readonly List<string> loggedEvents = new List<string>();
        static JsonNode data;
        static int nextId;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Reset()
        {
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
            posts.Clear();
            loggedEvents.Clear();
            data = null;
            nextId = 7001;
        }

        static JsonNode Data
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("FB_GRAPH");
                return data ?? (data = JsonNode.Parse(File.ReadAllText(string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Facebook", "graph.json") : path)));
            }
        }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            Later.Run(() => onInitComplete?.Invoke());
        }

        public static void ActivateApp()
        {
            Debug.Log("FB.ActivateApp");
        }

        /// <summary>The user of the data file logs in and grants what is asked.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (!IsInitialized)
            {
                Answer(callback, Failure("FB.Init() has not been called"));
                return;
            }
            // The requested permissions are ignored here and every one is taken as granted, unlike
            // the SDK, which asks the user for them.
            JsonNode login = Data["login"];
            AccessToken.CurrentAccessToken = new AccessToken { UserId = (string)login["user_id"], TokenString = (string)login["access_token"] };
            Answer(callback, new Result(login.ToJsonString()));
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogInWithReadPermissions(permissions, callback);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Graph(query, method, callback, formData == null ? "" : string.Join(" ", formData.Select(p => p.Key + "=" + p.Value)));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            Graph(query, method, callback, string.Join(" ", formData.entries));
        }

        /// <summary>Reads answer from the file's "graph" by path; posts are kept and answered with a new id.</summary>
        static void Graph(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, string fields)
        {
            if (!IsLoggedIn)
            {
                Answer(callback, Failure("An active access token must be used to query information about the current user."));
                return;
            }
            // The query string after '?' is dropped, so parameters such as fields or limit change
            // nothing here, unlike the Graph API, which honours them.
            string path = query.Replace("https://graph.facebook.com", "").TrimStart('/').Split('?')[0];
            if (method == HttpMethod.POST)
            {
                Post("POST " + path + " " + fields);
                Answer(callback, new Result("{\"id\":\"" + nextId++ + "\"}"));
                return;
            }
            JsonNode found = Data["graph"][path];
            Answer(callback, found == null ? Failure("Unsupported get request. Object with ID '" + path + "' does not exist") : new Result(found.ToJsonString()));
        }

        /// <summary>Answers with the ids it was sent to; with none, the dialog was closed with no one picked.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            List<string> ids = to == null ? new List<string>() : to.ToList();
            Post("REQUEST " + message + " to: " + string.Join(",", ids));
            Answer(callback, new Result(JsonSerializer.Serialize(new { request = (nextId++).ToString(), to = ids })) { To = ids });
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            string id = (nextId++).ToString();
            Post("SHARE " + contentURL + " " + contentTitle);
            Answer(callback, new Result("{\"id\":\"" + id + "\"}"));
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            string url = (string)Data["app_link"] ?? "";
            Answer(callback, new Result(JsonSerializer.Serialize(new { target_url = url })) { TargetUrl = url });
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            // The valueToSum argument is ignored here, unlike the SDK, which sends it with the
            // event.
            string entry = logEvent + (parameters == null ? "" : " " + string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value)));
            loggedEvents.Add(entry);
            Debug.Log("FB.LogAppEvent " + entry);
        }

        static void Post(string entry)
        {
            posts.Add(entry);
            Debug.Log("FB " + entry);
        }

        static Result Failure(string message)
        {
            return new Result(JsonSerializer.Serialize(new { error = new { message } }), true);
        }

        static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null)
                Later.Run(() => callback(result));
        }
    }
}
