/*
 * Extension method returning component T from the first direct child with a matching tag, or null.
 */
using UnityEngine;

public static class Helper
{
    public static T FindComponentInChildWithTag<T>(this GameObject parent, string tag) where T : Component
    {
        foreach (Transform t in parent.transform)
        {
            if (t.tag == tag)
            {
                return t.GetComponent<T>();
            }
        }
        return null;
    }
}
