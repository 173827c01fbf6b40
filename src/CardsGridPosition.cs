using UnityEngine;

/// <summary>
/// Where each card of a layout goes: one position for each card, in order.
/// </summary>
public class CardsGridPosition : MonoBehaviour
{
    public Transform[] positions;
}
