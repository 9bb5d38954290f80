/*
 * Each time the component is enabled, it moves the assigned scroll view to normalized position (1,
 * 1), logging the position it had before.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollToTop : MonoBehaviour
{

    public ScrollRect scroll;

    void OnEnable()
    {
        Debug.Log("PrintOnEnable: script was enabled");
        Debug.Log(scroll.normalizedPosition.x + "-" + scroll.normalizedPosition.y);
        // A y of 1 is the top of the content.
        scroll.normalizedPosition = new Vector2(1f, 1f);
    }

    void OnDisable()
    {
        Debug.Log(scroll.normalizedPosition.x + "-" + scroll.normalizedPosition.y);
    }
}
