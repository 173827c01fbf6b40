/*
 * A dialog panel with one or two buttons, plus a separate loading panel, held by one instance that
 * survives scene loads and is reached through static methods. Open fills the labels and shows the
 * No button only when a no text is given. It also stores the callback and sets showingDialog. Yes
 * and No both go through Answer, which closes the dialog before calling the stored callback. The
 * static flags let other code check what is showing without touching the panels.
 */
using UnityEngine;

/// <summary>
/// The game's dialog and loading panels, reached through static calls from anywhere. A dialog's
/// buttons (Yes and No) answer its callback with true or false and close it.
/// </summary>
public class DialogBox : MonoBehaviour
{
    /// <summary>
    /// The static methods use this instance, so they only work after the first DialogBox has run
    /// Awake.
    /// </summary>
    public static DialogBox instance = null;

    public GameObject dialogPanel;
    public UILabel titleLabel;
    public UILabel messageLabel;
    public UILabel yesButtonLabel;
    public UILabel noButtonLabel;
    public GameObject noButton;

    public GameObject loadingPanel;
    public UILabel loadingLabel;

    public static bool showingDialog;
    public static bool showingLoadingScreen;
    DialogCallback callback;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            // Both panels start hidden, and the flags are reset to match.
            dialogPanel.SetActive(false);
            loadingPanel.SetActive(false);
            showingDialog = false;
            showingLoadingScreen = false;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    public static void Show(string title, string message, string buttonText, DialogCallback callback = null)
    {
        // With no text null, the No button is hidden and its label is emptied.
        instance.Open(title, message, buttonText, null, callback);
    }

    public static void Show(string title, string message, string yesText, string noText, DialogCallback callback)
    {
        instance.Open(title, message, yesText, noText, callback);
    }

    void Open(string title, string message, string yesText, string noText, DialogCallback callback)
    {
        Debug.Log("[Dialog] " + title + ": " + message + " [" + yesText + "]" + (noText == null ? "" : " [" + noText + "]"));
        titleLabel.text = title;
        messageLabel.text = message;
        yesButtonLabel.text = yesText;
        noButtonLabel.text = noText ?? string.Empty;
        noButton.SetActive(noText != null);
        // A new dialog replaces any earlier callback without calling it.
        this.callback = callback;
        dialogPanel.SetActive(true);
        showingDialog = true;
    }

    public static void CloseDialog()
    {
        // Closing from code drops the callback unanswered.
        instance.callback = null;
        instance.dialogPanel.SetActive(false);
        showingDialog = false;
    }

    /// <summary>
    /// The yes (or only) button.
    /// </summary>
    public void Yes()
    {
        Answer(true);
    }

    public void No()
    {
        Answer(false);
    }

    void Answer(bool result)
    {
        // The callback is kept before CloseDialog clears it, so it runs after the close and can
        // open another dialog without that dialog being shut.
        DialogCallback answered = callback;
        CloseDialog();
        // The labels keep their text after closing, so the chosen button's text is still readable
        // here.
        Debug.Log("[Dialog] answered " + (result ? yesButtonLabel.text : noButtonLabel.text));
        if (answered != null)
            answered(result);
    }

    public static void ShowLoadingScreen(string message)
    {
        Debug.Log("[Loading] " + message);
        // The loading panel is independent of the dialog, so both can show at once.
        instance.loadingLabel.text = message;
        instance.loadingPanel.SetActive(true);
        showingLoadingScreen = true;
    }

    public static void HideLoadingScreen()
    {
        instance.loadingPanel.SetActive(false);
        showingLoadingScreen = false;
    }
}
