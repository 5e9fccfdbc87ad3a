using UnityEngine;

/// <summary>
/// A scroll view of list cells: the content the cells go into and the divider that can split the
/// list. A SmoothScrollController fills it.
/// </summary>
public class SmoothScroll : MonoBehaviour
{
    [SerializeField] private RectTransform content;
    [SerializeField] private GameObject divider;

    public RectTransform Content
    {
        get { return content; }
    }

    public GameObject Divider
    {
        get { return divider; }
    }
}
