// Stand-in for NGUI (the UI toolkit the scenes use): the widgets keep their state and nothing is drawn.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = "";
}

public class UIPanel : MonoBehaviour
{
    public int depth;
    public int sortingOrder;
    /// <summary>Asks for a redraw; nothing is drawn here.</summary>
    public void SetDirty() { }
}

public class UIBasicSprite : MonoBehaviour
{
    public float fillAmount = 1f;
}

public class UI2DSprite : UIBasicSprite
{
    public Sprite sprite2D;
}

public class UIGrid : MonoBehaviour
{
    public float cellHeight = 100f;

    /// <summary>Lays the active children out one cell apart, top to bottom.</summary>
    public void Reposition()
    {
        int row = 0;
        foreach (Transform child in transform)
            if (child.gameObject.activeSelf)
                child.localPosition = new Vector3(0, -cellHeight * row++, 0);
    }
}

public class UIScrollView : MonoBehaviour
{
    /// <summary>Moves the scroll bars to the content; there are none here.</summary>
    public void UpdatePosition() { }
    /// <summary>Scrolls back to the start of the content.</summary>
    public void ResetPosition() { transform.localPosition = Vector3.zero; }
}

public class UIProgressBar : MonoBehaviour
{
    float _value;
    public float value { get { return _value; } set { _value = Mathf.Lerp(0f, 1f, value); } }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

public static class NGUITools
{
    /// <summary>A copy of the prefab under the parent, at its origin.</summary>
    public static GameObject AddChild(this GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        return go;
    }
}
