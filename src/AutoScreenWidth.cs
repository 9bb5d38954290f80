/*
 * Each frame, also in the editor, sets this RectTransform's width to 370 in portrait and 900
 * otherwise, square screens included.
 */
using UnityEngine;

[ExecuteInEditMode]

public class AutoScreenWidth : MonoBehaviour
{
    // Update is called once per frame
    void Update()   
    {
        if (Screen.width < Screen.height)
        {
            gameObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 370);
        } else
        {
            gameObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 900);
        }
    }
}
