using UnityEngine;

public class IOSManager : MonoBehaviour {
	public static IOSManager instance=null;

	public string appURL;
	public string appstoreDevURL;
	public string localNotificationMessage;

	protected IOSManager(){
	}
	// Use this for initialization
	void Awake()
	{    
		// Making this script Signleton
		if (instance == null)
		{
			// Counted only for the surviving first instance, so scene reloads do not count as
			// launches.
			PreferenceManager.launchCount++;
			instance = this;
			DontDestroyOnLoad(gameObject);

			// Prompt is delayed 5 seconds after launch.
			Invoke ("RateUs", 5f);
			ResetNotifications();
		}
		// Destroying other instance of object those might be in project already
		else if (instance != this)
		{
			Destroy(gameObject);
		}
	}

	private void RateUs(){
		// Prompts on exactly the 8th launch and then sets the count back to 3, so the next prompt
		// comes five launches later.
		if (PreferenceManager.launchCount == 8 && !PreferenceManager.didRate) {
			ShowRateUs(appURL);
			PreferenceManager.launchCount = 3;
		}
	}
	public void ShowDialogWithOkayButton(string title, string message, string buttonText, DialogCallback callback){
	}
	public void ShowDialogWithYesNoButton(string title, string message, string yesText, string noText, DialogCallback callback){
	}

	public void ShowRateUs(){
		ShowRateUs (appURL);
	}

	private void ShowRateUs(string appID){
	}
	private float GetiOSVersion(){
		return 0;
	}
	private void SetLocalNotification(){
	}
	private void ResetNotifications(){
	}
}
