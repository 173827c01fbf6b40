/*
 * Connects the game to Facebook for login follow-ups, profile data, friend invites, link and
 * screenshot sharing, app events and opponent notifications. A single persistent instance listens
 * to PlayFabManager login and opponent events. Most methods start a Facebook SDK call and finish
 * in a callback that updates the public fields, opens a DialogBox or tells GameManager's invite
 * panel to refresh. Invite selections live in friendsToInvite between GetInvitableFriendsCallback,
 * OnPlayerSelected and InviteNow. Credit rewards are granted once per raised Game flag, by
 * RewardNow after the player closes the dialog.
 */
using System;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Facebook.Unity;
using System.Linq;

public class FacebookManager : MonoBehaviour 
{
	public static FacebookManager instance=null;

	[HideInInspector]
	public Texture2D profilePic;
	[HideInInspector]
	public string facebookID;
	[HideInInspector]
	public string fbFullName;
	/// <summary>
	/// Reads back only the first whitespace-separated word of fbFullName, so a two-word name stored
	/// here returns just its first word.
	/// </summary>
	public string facebookName{
		get{
			string[] splittedNames=fbFullName.Split();
			return splittedNames[0];
		}
		set{
			fbFullName=value;
		}
	}
	public string facebookAppURL;
	public string gameName;
	[HideInInspector]
	public List<JSONNode> invitableFriendsList=new List<JSONNode>();
	private List<string> friendsToInvite = new List<string>();
	[Tooltip("Refer https://developers.facebook.com/tools/access_token/")]
	public string appAccessToken;

	protected FacebookManager(){
	}

	/// <summary>
	/// Subscriptions are paired with the removals in OnDisable so a disabled or destroyed manager
	/// gets no PlayFab events.
	/// </summary>
	private void OnEnable () {
		PlayFabManager.OnLoginFail += HandleOnLoginFail;	
		PlayFabManager.OnLoginSuccess += HandleOnLoginSuccess;	
		PlayFabManager.OnFetchedOpponentFacebookIDEvent +=OnFetchedOpponentFacebookData;
	}

	private void OnDisable(){
		PlayFabManager.OnLoginFail -= HandleOnLoginFail;	
		PlayFabManager.OnLoginSuccess -= HandleOnLoginSuccess;	
		PlayFabManager.OnFetchedOpponentFacebookIDEvent-=OnFetchedOpponentFacebookData;
	}
	/// <summary>
	/// When the opponent's Facebook data is found, sends them a notification; failures are ignored.
	/// </summary>
	private void OnFetchedOpponentFacebookData(bool success, string facebookID,string  displayName, string playFabID){
		if(success){
			SendNotification(facebookID,displayName);
		}
	}


	// Use this for initialization
	void Awake()
	{    
		// Making this script Singleton
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		// Destroying other instance of object those might be in project already

		else if (instance != this)
		{
			Destroy(gameObject);
		}
	}


	/// <summary>
	/// Only Facebook logins check for a pending deep link, since resolving request ids needs the
	/// Facebook access token.
	/// </summary>
	private void HandleOnLoginSuccess(string path, LoginType type, bool isNewAccount)
	{
		if (type==LoginType.Facebook) {
			GetDeepLink();
		}
	}

	private void HandleOnLoginFail(string message)
	{
	}	


	private void GetDeepLink(){
		FB.GetAppLink (GetDeepLinkCallback);
	}
	private void GetDeepLinkCallback(IAppLinkResult result)
	{
		// Acting on the cached AppLink
		if (String.IsNullOrEmpty(result.Error) )
		{
			Debug.Log("On FB Deep Link Success: " + result.RawResult);
			ParseDeepLink(result.TargetUrl);
		}
	}
	/// <summary>
	/// Resolves invite request ids in the link target. With a query of request_ids=11,22,33,44 and
	/// ref=x, IDS becomes four ids and requests go out for 44, 33 and 22, from last to first,
	/// stopping after three.
	/// </summary>
	private void ParseDeepLink(string url){



		try{
			if(string.IsNullOrEmpty(url)){
				return;
			}
			Debug.Log("url: "+url);
			// The URL is unescaped once. The %2C split below covers values that are still encoded,
			// and the comma split covers decoded ones; only the first %2C segment is split
			// further.
			string decodedUrl=WWW.UnEscapeURL(url);
			Debug.Log("On FB Deep Link Success: " +decodedUrl);
			Uri fullURI = new Uri(decodedUrl);
			int indexID = fullURI.Query.IndexOf ("request_ids");
			if(indexID!=-1){
				Debug.Log("First Index: " +indexID);
				string queryString = fullURI.Query.TrimStart('?');
				string requestValue = string.Empty;
				string[] REQIDS = new string[0];
				string[] arr = queryString.Split (new string[] { @"&" }, StringSplitOptions.None);
				Debug.Log("arr: " +arr.Length);
				for (int i = 0; i < arr.Length; i++) {
					string expr = arr [i];
					if (expr.Contains ("request_ids")) {
						expr = expr.Replace ("request_ids=", string.Empty);
						requestValue = expr.ToString ();
						REQIDS = requestValue.Split (new string[] {
							@"%2C"
						}, StringSplitOptions.None);
						break;
					}
				}
				Debug.Log("REQIDS: " +REQIDS[0]);
				string[] IDS = REQIDS [0].Split (new string[] { @"," }, StringSplitOptions.None);

				if (IDS.Length > 0) {
					int arrCount = IDS.Length;
					int cnt = 0;
					for (int counter = arrCount-1; counter >=0; counter--) {
						// The Graph path joins the request id and the current user id with an
						// underscore and authenticates with the user's token, so a logged-in
						// session is required here.
						FB.API ("/" + IDS [counter] + "_" + AccessToken.CurrentAccessToken.UserId + "?access_token=" + AccessToken.CurrentAccessToken.TokenString,HttpMethod.GET, invitationCallback);
						cnt++;
						if (cnt == 3) {
							break;
						}
					}
				} else {
					Debug.Log("Index not found!!!!!");
					return;
				}
			}
		}catch(UriFormatException exp){
			Debug.Log("UriFormatException: " +exp.Message);
		}
	}

	void invitationCallback(IResult result) {
		Debug.Log ("invitationCallback " + result.RawResult);
	}
	private int GetDiffInTimeFromNow(string t1){
		DateTime dt1=DateTime.Now;
		DateTime dt2 = DateTime.Parse(t1);
		int hours = dt1.Subtract(dt2).Minutes;
		return hours;
	}
	/// <summary>
	/// Needs facebookID, which ProfileInfoCallback sets just before calling this; the picture is
	/// requested at 300 by 300.
	/// </summary>
	public void GetProfilePic()
	{
		if (FB.IsLoggedIn)
		{
			string url="https://graph.facebook.com/"+facebookID+"/picture?width="+300+"&height="+300;
			StartCoroutine(FetchProfilePic(url));
		}
	}

	public void GetProfileInfo()
	{
		if (FB.IsLoggedIn)
		{
			string graphPath="/me?fields=first_name";
			FB.API(graphPath, HttpMethod.GET, ProfileInfoCallback);
		}
	}



	/// <summary>
	/// Order matters: the id must be read before GetProfilePic builds its URL, and
	/// PlayFabManager.instance must exist to receive the name and id.
	/// </summary>
	private void ProfileInfoCallback(IGraphResult result)
	{
		if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
		{
			string fbFirstName;
			result.ResultDictionary.TryGetValue("first_name", out fbFirstName);
			// Only the first name is requested, so fbFullName holds a single word here.
			facebookName = fbFirstName;
			result.ResultDictionary.TryGetValue("id", out facebookID);
			PlayFabManager.instance.UpdateUserTitleDisplayName(facebookName);
			PlayFabManager.instance.UpdateFacebookUserID (facebookID);
			GetProfilePic();
		}
	}

	/// <summary>
	/// Waits for the download to finish before taking the texture; the using block disposes the
	/// request afterwards.
	/// </summary>
	private IEnumerator FetchProfilePic(string url)
	{
		using (WWW www = new WWW(url)) {
			yield return www;
			profilePic = www.texture;
		}
	}
	public void GetInvitableFriends(FacebookDelegate<IGraphResult> callback){
		FB.API("/me/invitable_friends", Facebook.Unity.HttpMethod.GET, callback);
	}

	public void GetAppUsers(FacebookDelegate<IGraphResult> callback) {
		FB.API("/me/friends?app_user",HttpMethod.GET, callback);
	}

	public void GetUserNameFromID(string facebookID, FacebookDelegate<IGraphResult> callback) {
		string url="https://graph.facebook.com/"+facebookID;
		FB.API(url, HttpMethod.GET, callback);
	}

	/// <summary>
	/// The panel is shown immediately; its contents are filled later by
	/// GetInvitableFriendsCallback, and only when the stored login type is Facebook.
	/// </summary>
	public void Invite(){
		GameManager.instance.ShowInvitePanel();
		if (Game.GetLoginTypeFromString(PreferenceManager.loginType)==LoginType.Facebook) {
			GetInvitableFriends();
		}
	}
	public void InviteWithFacebookDialog(){
		List<object> filters=new List<object>(){"non_app_users","all"};
		// No recipients are passed, so the player picks friends in the Facebook dialog, at most
		// 1000.
		FB.AppRequest("Come Play "+gameName+" with me",null,null,null, 1000 , null, gameName, (result) => {
			Debug.Log("InviteWithFacebookDialog "+result.RawResult);
		});
	}

	private void InviteFrindsToGameCallback(IAppRequestResult result) {
		Debug.Log ("InviteFrindsToGameCallback " + result.Error);
		// Rewards need at least one invitee and a raised flag. Both flags are cleared before the
		// dialog, so one invite round grants 5 credits once. The panel closes only when there was
		// no error.
		if (String.IsNullOrEmpty(result.Error) && result != null && result.To !=null) {
			List<string> fbInviteesIDs = new List<string> ();
			fbInviteesIDs = result.To.ToList();


			Debug.Log ("Invite Success " + fbInviteesIDs.Count);
			int amountToReward=5;
			if (fbInviteesIDs.Count > 0) {
				int reward = amountToReward;
				if (Game.giveRewardCredits || Game.WildCardInviteAndEarnCredit) {
					Game.giveRewardCredits = false;
					Game.WildCardInviteAndEarnCredit = false;

					DialogBox.Show (gameName, "You got " + reward + " free Credits", "OK", (bool boolen) => {
						// Credits are added 0.2 seconds after the player closes the dialog.
						StartCoroutine (RewardNow (.2f, reward));
					});
				}
			}
			GameManager.instance.HideInvitePanel ();
		}
	}
	public void GetInvitableFriends(){
		// Asks for id, first name and a 100 by 100 picture of up to 12 friends.
		string requestURI="/me/invitable_friends?fields=id,first_name,picture.width(100).height(100)&limit=12";
		FB.API(requestURI, HttpMethod.GET, GetInvitableFriendsCallback);
	}

	/// <summary>
	/// Lists up to 12 friends anew, none of them ticked yet.
	/// </summary>
	private void GetInvitableFriendsCallback(IGraphResult result) {
		Debug.Log ("GetInvitableFriendsCallback");
		if (!string.IsNullOrEmpty(result.Error) ) {
			Debug.LogError("GetInvitableFriendsCallback Error : "+result.Error);
			return;
		}
		// Data for the callback
		var deserializedData = JSON.Parse(result.RawResult);

		var friends = deserializedData["data"].AsArray;
		invitableFriendsList.Clear();
		// Clearing the selections keeps ids ticked in an earlier list from being invited.
		friendsToInvite.Clear();

		for (var i = 0; i < friends.Count; i++)
		{
			// Each entry is re-parsed from its text, so the list keeps separate nodes rather than
			// parts of the response tree.
			invitableFriendsList.Add(JSON.Parse(friends[i].ToString()));

		}

		// Init runs after the list is rebuilt so the panel reads the new entries.
		GameManager.instance.uiInvitePanel.Init();
	}

	/// <summary>
	/// Keeps friendsToInvite free of duplicates; unticking an id that is not listed changes
	/// nothing.
	/// </summary>
	public void OnPlayerSelected(bool selected,string id){
		if (selected) {
			if (!friendsToInvite.Contains (id)) {
				friendsToInvite.Add (id);
			}
		} else {
			if (friendsToInvite.Contains (id)) {
				friendsToInvite.Remove (id);
			}
		}
		Debug.Log("OnPlayerSelected "+friendsToInvite.Count);


	}

	public void InviteNow(){
		if (friendsToInvite.Count > 0) {
			Debug.Log ("InviteNow " + friendsToInvite.Count);
			FB.AppRequest ("Come Play " + gameName + " with me", friendsToInvite, null, null, 1000, null, gameName, InviteFrindsToGameCallback);
		} else {
			DialogBox.Show("Alert","Select at least one friend","OK");
		}
	}

	public void Share()
	{
		// facebookAppURL must be an absolute URI, or the Uri constructor throws.
		Uri uri=new Uri(facebookAppURL);
		FB.ShareLink(uri,gameName,"Hey Check this new "+gameName+" game out. Its addictive",null,ShareCallback);

	}
	private void ShareCallback(IShareResult result){
		Debug.Log("ShareCallback "+result.RawResult);
		// Grants 5 credits once per raised flag, and only when the share was not cancelled.
		if (Game.giveRewardCredits || Game.WildCardShareAndEarnCredit) {
			if (!result.Cancelled) {
				Game.giveRewardCredits=false;
				Game.WildCardShareAndEarnCredit=false;
				DialogBox.Show (gameName, "You got " + 5 + " free Credits", "OK", (bool boolen) => {
					StartCoroutine(RewardNow(0.2f,5));
				});
			}
		}	
	}

	public void ShareScreenshot(){
		LogInWithPublishPermissions ();
	}

	/// <summary>
	/// Runs as a chain: when logged out it ensures init, OnInitComplete logs in with read
	/// permissions and calls back here, and this time the logged-in branch asks for
	/// publish_actions. A failed read login ends the chain.
	/// </summary>
	public void LogInWithPublishPermissions(){
		Debug.Log("LogInWithPublishPermissions "+FB.IsLoggedIn);
		if (!FB.IsLoggedIn) {
			if (FB.IsInitialized) {
				OnInitComplete ();
			} else {
				FB.Init (OnInitComplete);	
			}
		} else {
			List<string> permissions = new List<string>();
			permissions.Add("publish_actions");
			FB.LogInWithPublishPermissions(permissions, LogInWithPublishPermissionsCallback);
		}
	}

	public void OnInitComplete()
	{
		Facebook.Unity.FB.ActivateApp ();
		Debug.Log("FB.Init completed: Is user logged in? " + Facebook.Unity.FB.IsLoggedIn);

		if (!FB.IsLoggedIn) {
			List<string> permissions = new List<string> ();
			permissions.Add ("public_profile");
			permissions.Add ("email");
			permissions.Add ("user_friends");
			FB.LogInWithReadPermissions (permissions,result => {
				if (FB.IsLoggedIn) {
					LogInWithPublishPermissions ();
				}
			});
		}else{
			LogInWithPublishPermissions();
		}
	}

	private void LogInWithPublishPermissionsCallback(ILoginResult result) {
		Debug.Log ("LogInWithPublishPermissionsCallback " + result.RawResult);
		if (String.IsNullOrEmpty(result.Error)) {
			// Android reads the frame buffer directly, once the frame has finished rendering.
			if (Game.currentPlantform == CurrentPlantform.Android) {
				StartCoroutine (ShareScreenAtEndOfFrame ());
			} else if (Game.currentPlantform == CurrentPlantform.Ios) {
				StartCoroutine (ShareCapturedScreenshot ());
			}
		} else {
			// The error text is parsed as JSON only to log it.
			var errString = JSON.Parse(result.Error);
			Debug.Log ("LogInWithPublishPermissionsCallback Error " + errString.ToString());
		}
	}

	/// <summary>
	/// Pixels can be read only once the frame has finished rendering, hence the wait. Apply uploads
	/// the read pixels to the texture.
	/// </summary>
	private IEnumerator ShareScreenAtEndOfFrame(){
		yield return new WaitForEndOfFrame ();
		Texture2D screenShot = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
		// Read the screen contents into the texture
		screenShot.ReadPixels (new Rect (0f, 0f, (float)Screen.width, (float)Screen.height), 0, 0);
		screenShot.Apply ();
		ShareScreenShot (screenShot); 
	}

	private IEnumerator ShareCapturedScreenshot(){
		string path = Path.Combine (Application.persistentDataPath, "Screenshot.png");
		// Removing the previous file keeps the wait loop from finding an old screenshot.
		File.Delete (path);
		ScreenCapture.CaptureScreenshot ("Screenshot.png");
		// Polls once per frame until the capture appears at the path built above.
		while (!File.Exists (path)) {
			yield return null;
		}
		byte[] bytes= File.ReadAllBytes(path);
		Texture2D screenShot = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
		// LoadImage replaces the texture's size and data with those of the PNG.
		screenShot.LoadImage(bytes);
		ShareScreenShot (screenShot);
	}
		
	private void ShareScreenShot(Texture2D screenShot){
		// convert it to png in a byte array
		byte[] bytes = screenShot.EncodeToPNG();
		// setup some parameters
		var wwwForm = new WWWForm();
		// The PNG goes as a multipart field named image together with a message holding the app
		// link, and both are posted to the user's photos.
		wwwForm.AddBinaryData("image", bytes, "ScreenShot.png");
		wwwForm.AddField("message", "Friends Check this new game out "+facebookAppURL);
		FB.API("me/photos", HttpMethod.POST,ShareScreenShotCallback, wwwForm);
	}
	void ShareScreenShotCallback(IResult result)
	{
		Debug.Log("ShareScreenShotCallback " +result.RawResult+ " result.Error " +result.Error);
	}


	private IEnumerator RewardNow(float delay,int reward){
		yield return new WaitForSeconds (delay);
		CurrencyManager.instance.AddCredits (reward);
	}

	/// <summary>
	/// When the SDK is not initialised, events are dropped without notice.
	/// </summary>
	public void LogEvent(string logEvent){
		if (FB.IsInitialized) {
			FB.LogAppEvent (logEvent); 
		}
	}
	public void LogEvent(string logEvent,Dictionary<string,object> parameters){
		if (FB.IsInitialized) {
			FB.LogAppEvent(logEvent,0f,parameters);
		}
	}

	public void SendNotification(string fbID,string userName){
		// Only the most recently notified id is remembered, so A, B, A notifies A twice, while A
		// then A notifies A once. The id is stored before the empty check and the random roll, so
		// a skipped send still counts as sent.
		string alreadySentFB= PlayerPrefs.GetString("LastSentFBNotificationID",string.Empty);
		if(!alreadySentFB.Equals(fbID))
			PlayerPrefs.SetString("LastSentFBNotificationID",fbID);
		else 
			return;


		Debug.Log("SendNotification : "+fbID+" \nuserName "+userName);
		if (!string.IsNullOrEmpty (fbID)) {
				Dictionary<string, string> dict = new Dictionary<string, string>();
				dict["og:title"]=gameName;
				dict["template"]="Greetings "+userName+". Let's play "+gameName;
				dict["notif_ids"]=fbID;
				// Range gives 0 to 9, so values 3 to 9, seven out of ten, send the notification,
				// which is signed with appAccessToken.
				int rand=UnityEngine.Random.Range(0,10);
				if(rand>2)
					FB.API(fbID + "/notifications?access_token=" + appAccessToken,HttpMethod.POST, SendNotificationCallback, dict);
		}
	}
	private void SendNotificationCallback(IGraphResult result) {
		Debug.Log ("SendNotificationCallback : result.RawResult " + result.RawResult);
		// Debug purpose
	}
	/// <summary>
	/// Shown in the Inspector's context menu so appAccessToken can be filled in from the Facebook
	/// token page.
	/// </summary>
	[ContextMenu("Get Access Token")]
	public void GetAccessToken(){
		Application.OpenURL("https://developers.facebook.com/tools/access_token/");
	}
}
