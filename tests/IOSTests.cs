/*
 * Exercises the iPhone-only start-up behaviour: the rating prompt, the daily reminder notification
 * and the native dialog callbacks. A control test shows that other platforms count launches but
 * get neither the iOS prompt nor the reminder. Saved data persists between Launch calls within one
 * test, which is what lets launch counts build up.
 */
using UnityEngine;
using UnityEngine.iOS;
using Xunit;

public class IOSTests : GameTest
{
    [Fact]
    public void TheEighthLaunchAsksForARatingAndYesOpensTheStorePage()
    {
        for (int launch = 1; launch <= 7; launch++)
        {
            Launch(platform: RuntimePlatform.IPhonePlayer);
            Do("wait 1");
        }
        Assert.DoesNotContain("[Dialog] Rate us", Output);
        Launch(platform: RuntimePlatform.IPhonePlayer);
        // On the eighth launch the prompt is still absent at 4.8 seconds and present after 5.3, so
        // it comes about five seconds in.
        Do("wait 4.8");
        Assert.DoesNotContain("[Dialog] Rate us", Output);
        Do("wait 0.5", "DialogBox.Yes");
        Assert.Contains("[Dialog] Rate us", Output);
        Assert.Contains("Application.OpenURL https://apps.apple.com/app/id0000000000", Output);
        Assert.True(PreferenceManager.didRate);
        Assert.Equal(3, PreferenceManager.launchCount);
    }

    [Fact]
    public void EachLaunchLeavesOneReminderScheduledForTomorrow()
    {
        Launch(platform: RuntimePlatform.IPhonePlayer);
        Launch(platform: RuntimePlatform.IPhonePlayer);
        // Two launches leave one scheduled notification, so each launch replaces its reminder
        // rather than adding another.
        LocalNotification reminder = Assert.Single(NotificationServices.scheduledLocalNotifications);
        Assert.Equal(IOSManager.instance.localNotificationMessage, reminder.alertBody);
        Assert.Equal(System.DateTime.Now.AddDays(1).Date, reminder.fireDate.Date);
        Assert.Contains("iOS 12.4: scheduling the reminder", Output);
    }

    [Fact]
    public void OnAnotherPlatformTheLaunchIsCountedButNoIOSPromptOrReminderComes()
    {
        // Starts from an empty schedule so the Empty check sees only what these launches add.
        NotificationServices.CancelAllLocalNotifications();
        for (int launch = 1; launch <= 8; launch++)
            Launch();
        Do("wait 6");
        Assert.Contains("please take a moment to Rate us", Output);
        // Android shows the plain rating text, not the iOS dialog form.
        Assert.DoesNotContain("[Dialog] Rate us", Output);
        Assert.Empty(NotificationServices.scheduledLocalNotifications);
        Assert.DoesNotContain("scheduling the reminder", Output);
    }

    [Fact]
    public void TheDialogsAnswerTheirCallbacks()
    {
        Launch(platform: RuntimePlatform.IPhonePlayer);
        string answers = "";
        IOSManager.instance.ShowDialogWithOkayButton("Hi", "Okay?", "OK", ok => answers += ok);
        Do("DialogBox.Yes");
        IOSManager.instance.ShowDialogWithYesNoButton("Hi", "Yes?", "Yes", "No", yes => answers += yes);
        Do("DialogBox.No");
        // The okay callback gets true and the No answer gives false, concatenated in order.
        Assert.Equal("TrueFalse", answers);
    }
}
