// Stand-in for the PlayFab client SDK: a plain sign-in service and game back end that keeps accounts
// in memory, seeded with a few other players from accounts.json. Answers arrive on a later frame.
// Not the SDK.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission { Private, Public }
    public class UserDataRecord { public string Value; public UserDataPermission? Permission; }
    public class LoginWithCustomIDRequest { public string CustomId; public bool CreateAccount; }
    public class LoginWithFacebookRequest { public string AccessToken; public bool CreateAccount; }
    public class LoginResult { public string PlayFabId; public bool NewlyCreated; }
    public class LinkFacebookAccountRequest { public string AccessToken; }
    public class LinkFacebookAccountResult { }
    public class GetUserDataRequest { public string PlayFabId; public List<string> Keys; }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; public UserDataPermission? Permission; }
    public class UpdateUserDataResult { }
    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { public string DisplayName; }
    public class GetAccountInfoRequest { public string PlayFabId; }
    public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }
    public class UserAccountInfo { public UserTitleInfo TitleInfo; }
    public class UserTitleInfo { public string DisplayName; }
}

namespace PlayFab
{
    public class PlayFabError
    {
        public string ErrorMessage;
        public string GenerateErrorReport() { return ErrorMessage; }
    }

    public static class PlayFabClientAPI
    {
        class Account
        {
            public string PlayFabId, CustomId, FacebookToken, DisplayName;
            public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
        }

        class Seed { public List<Account> accounts; }

        const string NOT_LOGGED_IN = "Must be logged in to call this method";
        static List<Account> accounts;
        static Account current;

        static PlayFabClientAPI() { Reset(); }

        /// <summary>Only the seeded accounts again, and nobody logged in.</summary>
        public static void Reset()
        {
            JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
            accounts = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFab", "accounts.json")), options).accounts;
            current = null;
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("LoginWithCustomID", a => a.CustomId == request.CustomId, a => a.CustomId = request.CustomId, request.CreateAccount, resultCallback, errorCallback);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The access token is matched by its exact text, so a new token for the same Facebook
            // user finds no account here, unlike PlayFab, which checks the token with Facebook and
            // keys the account by that user.
            Login("LoginWithFacebook", a => a.FacebookToken == request.AccessToken, a => a.FacebookToken = request.AccessToken, request.CreateAccount, resultCallback, errorCallback);
        }

        static void Login(string api, Predicate<Account> match, Action<Account> setKey, bool createAccount, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Account account = accounts.Find(a => (a.CustomId ?? a.FacebookToken) != null && match(a));
            bool created = account == null && createAccount;
            if (created)
            {
                account = new Account { PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() };
                setKey(account);
                accounts.Add(account);
            }
            if (account != null)
                current = account;
            Answer(api, account == null ? "User not found" : null, () => resultCallback(new LoginResult { PlayFabId = account.PlayFabId, NewlyCreated = created }), errorCallback);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // Any token is taken as valid without asking Facebook, unlike PlayFab, which checks it
            // before linking.
            string error = current == null ? NOT_LOGGED_IN
                : accounts.Exists(a => a.FacebookToken == request.AccessToken && a != current) ? "LinkedAccountAlreadyClaimed" : null;
            if (error == null)
                current.FacebookToken = request.AccessToken;
            Answer("LinkFacebookAccount", error, () => resultCallback(new LinkFacebookAccountResult()), errorCallback);
        }

        /// <summary>All of the player's own records; of another player, only the public ones.</summary>
        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Account account = Find(request.PlayFabId);
            Dictionary<string, UserDataRecord> data = new Dictionary<string, UserDataRecord>();
            if (account != null)
                foreach (KeyValuePair<string, UserDataRecord> record in account.Data)
                    if ((account == current || record.Value.Permission == UserDataPermission.Public) && (request.Keys == null || request.Keys.Contains(record.Key)))
                        data[record.Key] = new UserDataRecord { Value = record.Value.Value, Permission = record.Value.Permission };
            Answer("GetUserData", Error(account), () => resultCallback(new GetUserDataResult { Data = data }), errorCallback);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (current != null)
                foreach (KeyValuePair<string, string> item in request.Data)
                    current.Data[item.Key] = new UserDataRecord { Value = item.Value, Permission = request.Permission ?? UserDataPermission.Private };
            Answer("UpdateUserData", Error(current), () => resultCallback(new UpdateUserDataResult()), errorCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // Only an empty name is rejected here, unlike PlayFab, which also rejects display
            // names outside 3 to 25 characters and names already taken.
            string error = Error(current) ?? (string.IsNullOrEmpty(request.DisplayName) ? "Invalid display name" : null);
            if (error == null)
                current.DisplayName = request.DisplayName;
            Answer("UpdateUserTitleDisplayName", error, () => resultCallback(new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName }), errorCallback);
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Account account = Find(request.PlayFabId);
            Answer("GetAccountInfo", Error(account), () => resultCallback(new GetAccountInfoResult
            {
                AccountInfo = new UserAccountInfo { TitleInfo = new UserTitleInfo { DisplayName = account.DisplayName } }
            }), errorCallback);
        }

        /// <summary>No id: the player logged in.</summary>
        static Account Find(string playFabId)
        {
            return current == null || string.IsNullOrEmpty(playFabId) ? current : accounts.Find(a => a.PlayFabId == playFabId);
        }

        static string Error(Account account)
        {
            return current == null ? NOT_LOGGED_IN : account == null ? "Account not found" : null;
        }

        static void Answer(string api, string error, Action answer, Action<PlayFabError> errorCallback)
        {
            Debug.Log("PlayFab " + api + (error == null ? " ok" : " error: " + error));
            Later.Run(() =>
            {
                if (error == null)
                    answer();
                else
                    errorCallback(new PlayFabError { ErrorMessage = error });
            });
        }
    }
}
