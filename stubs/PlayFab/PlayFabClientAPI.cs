// Stand-in for the PlayFab client SDK: a plain sign-in service and game back end that keeps accounts in memory. Not the SDK.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission { Private, Public }

    public class UserDataRecord
    {
        public string Value;
        public UserDataPermission? Permission;
    }

    public class LoginWithCustomIDRequest
    {
        public string CustomId;
        public bool CreateAccount;
    }

    public class LoginWithFacebookRequest
    {
        public string AccessToken;
        public bool CreateAccount;
    }

    public class LoginResult
    {
        public string PlayFabId;
        public bool NewlyCreated;
        public string SessionTicket;
    }

    public class LinkFacebookAccountRequest
    {
        public string AccessToken;
    }

    public class LinkFacebookAccountResult
    {
    }

    public class GetUserDataRequest
    {
        public string PlayFabId;
        public List<string> Keys;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult
    {
    }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
        public string DisplayName;
    }

    public class GetAccountInfoRequest
    {
        public string PlayFabId;
    }

    public class GetAccountInfoResult
    {
        public UserAccountInfo AccountInfo;
    }

    public class UserAccountInfo
    {
        public string PlayFabId;
        public UserTitleInfo TitleInfo;
        public UserFacebookInfo FacebookInfo;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
    }

    public class UserFacebookInfo
    {
        public string FacebookId;
    }
}

namespace PlayFab
{
    public class PlayFabError
    {
        public string ErrorMessage;

        public string GenerateErrorReport()
        {
            return ErrorMessage;
        }
    }

    public static class PlayFabClientAPI
    {
        const string NotLoggedIn = "Must be logged in to call this method";

        class Account
        {
            public string PlayFabId;
            public string CustomId;
            public string FacebookToken;
            public string DisplayName;
            public string FacebookId;
            public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
        }

        static List<Account> accounts = new List<Account>();
        static Account current;
        static System.Random random = new System.Random();

        static PlayFabClientAPI()
        {
            Reset();
        }

        public static void Reset()
        {
            accounts.Clear();
            current = null;
            string path = Path.Combine(AppContext.BaseDirectory, "PlayFab", "accounts.json");
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                foreach (JsonElement a in doc.RootElement.GetProperty("accounts").EnumerateArray())
                {
                    Account account = new Account();
                    account.PlayFabId = a.GetProperty("PlayFabId").GetString();
                    JsonElement e;
                    if (a.TryGetProperty("DisplayName", out e))
                        account.DisplayName = e.GetString();
                    if (a.TryGetProperty("FacebookId", out e))
                        account.FacebookId = e.GetString();
                    if (a.TryGetProperty("Data", out e))
                    {
                        foreach (JsonProperty p in e.EnumerateObject())
                        {
                            UserDataRecord record = new UserDataRecord();
                            record.Value = p.Value.GetProperty("Value").GetString();
                            record.Permission = Enum.Parse<UserDataPermission>(p.Value.GetProperty("Permission").GetString());
                            account.Data[p.Name] = record;
                        }
                    }
                    accounts.Add(account);
                }
            }
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Account account = accounts.Find(a => a.CustomId != null && a.CustomId == request.CustomId);
            Login("LoginWithCustomID", account, request.CreateAccount, a => a.CustomId = request.CustomId, resultCallback, errorCallback);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (string.IsNullOrEmpty(request.AccessToken))
            {
                Fail("LoginWithFacebook", "AccessToken is empty", errorCallback);
                return;
            }
            Account account = accounts.Find(a => a.FacebookToken == request.AccessToken);
            Login("LoginWithFacebook", account, request.CreateAccount, a => a.FacebookToken = request.AccessToken, resultCallback, errorCallback);
        }

        static void Login(string api, Account account, bool createAccount, Action<Account> setKey, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            bool created = false;
            if (account == null)
            {
                if (!createAccount)
                {
                    Fail(api, "User not found", errorCallback);
                    return;
                }
                account = new Account();
                account.PlayFabId = NewHex(8);
                setKey(account);
                accounts.Add(account);
                created = true;
            }
            current = account;
            LoginResult result = new LoginResult();
            result.PlayFabId = account.PlayFabId;
            result.NewlyCreated = created;
            result.SessionTicket = account.PlayFabId + "-" + NewHex(8);
            Ok(api, account.PlayFabId, result, resultCallback);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (current == null)
            {
                Fail("LinkFacebookAccount", NotLoggedIn, errorCallback);
                return;
            }
            Account owner = accounts.Find(a => a.FacebookToken == request.AccessToken);
            if (owner != null && owner != current)
            {
                Fail("LinkFacebookAccount", "LinkedAccountAlreadyClaimed", errorCallback);
                return;
            }
            current.FacebookToken = request.AccessToken;
            Ok("LinkFacebookAccount", current.PlayFabId, new LinkFacebookAccountResult(), resultCallback);
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (current == null)
            {
                Fail("GetUserData", NotLoggedIn, errorCallback);
                return;
            }
            Account account = Find(request.PlayFabId);
            if (account == null)
            {
                Fail("GetUserData", "Account not found", errorCallback);
                return;
            }
            GetUserDataResult result = new GetUserDataResult();
            result.Data = new Dictionary<string, UserDataRecord>();
            foreach (KeyValuePair<string, UserDataRecord> pair in account.Data)
            {
                if (account != current && pair.Value.Permission != UserDataPermission.Public)
                    continue;
                if (request.Keys != null && !request.Keys.Contains(pair.Key))
                    continue;
                UserDataRecord record = new UserDataRecord();
                record.Value = pair.Value.Value;
                record.Permission = pair.Value.Permission;
                result.Data[pair.Key] = record;
            }
            Ok("GetUserData", account.PlayFabId, result, resultCallback);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (current == null)
            {
                Fail("UpdateUserData", NotLoggedIn, errorCallback);
                return;
            }
            foreach (KeyValuePair<string, string> pair in request.Data)
            {
                UserDataRecord record = new UserDataRecord();
                record.Value = pair.Value;
                record.Permission = request.Permission ?? UserDataPermission.Private;
                current.Data[pair.Key] = record;
            }
            Ok("UpdateUserData", current.PlayFabId, new UpdateUserDataResult(), resultCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (current == null)
            {
                Fail("UpdateUserTitleDisplayName", NotLoggedIn, errorCallback);
                return;
            }
            if (string.IsNullOrEmpty(request.DisplayName))
            {
                Fail("UpdateUserTitleDisplayName", "DisplayName is empty", errorCallback);
                return;
            }
            current.DisplayName = request.DisplayName;
            UpdateUserTitleDisplayNameResult result = new UpdateUserTitleDisplayNameResult();
            result.DisplayName = request.DisplayName;
            Ok("UpdateUserTitleDisplayName", request.DisplayName, result, resultCallback);
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (current == null)
            {
                Fail("GetAccountInfo", NotLoggedIn, errorCallback);
                return;
            }
            Account account = Find(request.PlayFabId);
            if (account == null)
            {
                Fail("GetAccountInfo", "Account not found", errorCallback);
                return;
            }
            UserAccountInfo info = new UserAccountInfo();
            info.PlayFabId = account.PlayFabId;
            info.TitleInfo = new UserTitleInfo();
            info.TitleInfo.DisplayName = account.DisplayName;
            if (account.FacebookId != null)
            {
                info.FacebookInfo = new UserFacebookInfo();
                info.FacebookInfo.FacebookId = account.FacebookId;
            }
            GetAccountInfoResult result = new GetAccountInfoResult();
            result.AccountInfo = info;
            Ok("GetAccountInfo", account.PlayFabId, result, resultCallback);
        }

        // Null or empty id means the current player.
        static Account Find(string playFabId)
        {
            if (string.IsNullOrEmpty(playFabId))
                return current;
            return accounts.Find(a => a.PlayFabId == playFabId);
        }

        static string NewHex(int bytes)
        {
            byte[] buffer = new byte[bytes];
            random.NextBytes(buffer);
            return Convert.ToHexString(buffer);
        }

        static void Ok<T>(string api, string note, T result, Action<T> callback)
        {
            Debug.Log("PlayFab " + api + " ok " + note);
            Later.Run(() =>
            {
                if (callback != null)
                    callback(result);
            });
        }

        static void Fail(string api, string message, Action<PlayFabError> callback)
        {
            Debug.Log("PlayFab " + api + " error: " + message);
            PlayFabError error = new PlayFabError();
            error.ErrorMessage = message;
            Later.Run(() =>
            {
                if (callback != null)
                    callback(error);
            });
        }
    }
}
