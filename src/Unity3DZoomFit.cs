using UnityEngine;

/// <summary>
/// Sets the orthographic size so a model fits inside the camera view.
/// </summary>
public static class Unity3DZoomFit
{
    /// <summary>
    /// Obtains the combined renderer bounds of a GameObject
    /// </summary>
    internal static Bounds GetBound(GameObject go)
    {
        // The bounds start at the object's position, so that point is always inside them.
        Bounds bound = new Bounds(go.transform.position, Vector3.zero);
        var rList = go.GetComponentsInChildren (typeof(Renderer));
        foreach (Renderer r in rList) {
            bound.Encapsulate (r.bounds);
        }
        return bound;
    }

    /// <summary>
    /// Sets the orthographic size of the camera so the whole go is kept inside camera view.
    /// </summary>
    internal static void ZoomFit(Camera c, GameObject go, bool ViewFromRandomDirecion = false)
    {
        Bounds bound = GetBound(go);

        float screenRatio = (float)Screen.width / (float)Screen.height;
        // Uses the x/z footprint, which suits a camera looking straight down. A zero z size
        // divides by zero here.
        float targetRatio = bound.size.x/ bound.size.z;

        Debug.Log(bound.size.z);
        Debug.Log(bound.size.x);

        if (screenRatio >= targetRatio)
        {
            c.orthographicSize = bound.size.z / 2 * 1.1f;
        }
        else
        {
            float differenceInSize = targetRatio / screenRatio;
            // For a wide model, the size grows by the ratio of the model's proportions to the
            // screen's, and 1.1 adds a 10% margin.
            c.orthographicSize = bound.size.z / 2 * differenceInSize *1.1f;
        }
    }//ZoomFit
}
