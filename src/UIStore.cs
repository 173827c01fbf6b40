/*
 * ShowTab activates the requested tab and deactivates the other two, so after any Show call
 * exactly one tab is visible.
 */
using UnityEngine;

/// <summary>
/// The store's three tabs; closing it returns to the state GameManager.OpenStore saved.
/// </summary>
public class UIStore : MonoBehaviour
{
    public GameObject creditsTab;
    public GameObject coinsTab;
    public GameObject boostersTab;

    public void ShowCreditsTab()
    {
        ShowTab(creditsTab);
    }

    public void ShowCoinsTab()
    {
        ShowTab(coinsTab);
    }

    public void ShowBoostersTab()
    {
        ShowTab(boostersTab);
    }

    void ShowTab(GameObject tab)
    {
        Debug.Log("Store: " + tab.name);
        creditsTab.SetActive(tab == creditsTab);
        coinsTab.SetActive(tab == coinsTab);
        boostersTab.SetActive(tab == boostersTab);
    }

    public void CloseStore()
    {
        gameObject.SetActive(false);
        // Whatever prevGameState last held is restored, so the store must be opened through
        // GameManager.OpenStore for this to return to the right state.
        GameManager.instance.currentGameState = GameManager.instance.prevGameState;
    }
}
