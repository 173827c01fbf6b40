using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// A row for each invitable friend; tapping a row selects or deselects the friend.
/// </summary>
public class UIInvitePanel : MonoBehaviour
{
    public UIGrid grid;
    readonly List<bool> selected = new List<bool>();

    public void Init()
    {
        ClearRows(grid);
        selected.Clear();
        foreach (JSONNode friend in FacebookManager.instance.invitableFriendsList)
        {
            AddRow(grid, friend["first_name"].Value);
            selected.Add(false);
        }
        grid.Reposition();
    }

    public void SelectFriend(int index)
    {
        JSONNode friend = FacebookManager.instance.invitableFriendsList[index];
        selected[index] = !selected[index];
        grid.transform.GetChild(index).GetComponent<UILabel>().text = (selected[index] ? "[x] " : "") + friend["first_name"].Value;
        FacebookManager.instance.OnPlayerSelected(selected[index], friend["id"].Value);
    }

    /// <summary>
    /// Rows go at once, so that the grid lays out only the new ones.
    /// </summary>
    public static void ClearRows(UIGrid grid)
    {
        foreach (Transform row in grid.transform)
        {
            row.parent = null;
            Destroy(row.gameObject);
        }
    }

    public static void AddRow(UIGrid grid, string text)
    {
        GameObject row = new GameObject("Row_" + grid.transform.childCount);
        row.transform.parent = grid.transform;
        row.AddComponent<UILabel>().text = text;
    }
}
