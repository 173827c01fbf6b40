/*
 * Counts launches and runs two iOS-only routines: a rate prompt and a daily reminder notification.
 * The first instance increments PreferenceManager.launchCount, schedules RateUs five seconds later
 * and resets the notification, and later copies destroy themselves. RateUs shows the prompt when
 * the count is exactly 8 and the player has not rated, then sets the count back to 3. ShowRateUs
 * and ResetNotifications do nothing on other platforms.
 */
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
			// Counted only by the surviving instance, so one launch adds one.
			PreferenceManager.launchCount++;
			instance = this;
			DontDestroyOnLoad(gameObject);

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
		if (PreferenceManager.launchCount == 8 && !PreferenceManager.didRate) {
			ShowRateUs(appURL);
			// Resetting to 3 brings the prompt back after five more launches (3 to 8), whether the
			// player chose rate or later.
			PreferenceManager.launchCount = 3;
		}
	}
	public void ShowDialogWithOkayButton(string title, string message, string buttonText, DialogCallback callback){
		DialogBox.Show(title, message, buttonText, callback);
	}
	public void ShowDialogWithYesNoButton(string title, string message, string yesText, string noText, DialogCallback callback){
		DialogBox.Show(title, message, yesText, noText, callback);
	}

	public void ShowRateUs(){
		ShowRateUs (appURL);
	}

	private void ShowRateUs(string appID){
		if (Game.currentPlantform != CurrentPlantform.Ios) return;
		ShowDialogWithYesNoButton("Rate us", "Enjoying the game? Please take a moment to rate us.", "Rate now", "Later", (rateNow) => {
			if (rateNow) {
				PreferenceManager.didRate = true;
				Application.OpenURL(appID);
			}
		});
	}
	private float GetiOSVersion(){
		string[] version = UnityEngine.iOS.Device.systemVersion.Split('.');
		// Keeps only major and minor parts: 10.2.5 parses as 10.2 and 11 as 11.0. The invariant
		// culture keeps the dot as decimal separator in any locale.
		return float.Parse(version[0] + "." + (version.Length > 1 ? version[1] : "0"), System.Globalization.CultureInfo.InvariantCulture);
	}
	private void SetLocalNotification(){
		UnityEngine.iOS.LocalNotification notification = new UnityEngine.iOS.LocalNotification();
		notification.fireDate = System.DateTime.Now.AddDays(1);
		notification.alertBody = localNotificationMessage;
		UnityEngine.iOS.NotificationServices.ScheduleLocalNotification(notification);
	}
	private void ResetNotifications(){
		if (Game.currentPlantform != CurrentPlantform.Ios) return;
		Debug.Log("iOS " + GetiOSVersion() + ": scheduling the reminder");
		// Cancelling first leaves one pending reminder, due one day after the latest launch.
		UnityEngine.iOS.NotificationServices.CancelAllLocalNotifications();
		SetLocalNotification();
	}
}
