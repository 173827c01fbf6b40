/*
 * Init asks FacebookManager for friends who use the app, and OnAppUsers fills the grid with one
 * name row per friend using UIInvitePanel's row helpers.
 */
using Facebook.Unity;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The player's Facebook friends who play the game.
/// </summary>
public class UIFriendsPanel : MonoBehaviour
{
    public UIGrid grid;

    public void Init()
    {
        FacebookManager.instance.GetAppUsers(OnAppUsers);
    }

    void OnAppUsers(IGraphResult result)
    {
        UIInvitePanel.ClearRows(grid);
        // The rows are cleared before the error check, so an error leaves the grid empty.
        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.Log("Friends panel: " + result.Error);
            return;
        }
        JSONArray friends = JSON.Parse(result.RawResult)["data"].AsArray;
        for (int i = 0; i < friends.Count; i++)
        {
            UIInvitePanel.AddRow(grid, friends[i]["name"].Value);
        }
        grid.Reposition();
    }
}
