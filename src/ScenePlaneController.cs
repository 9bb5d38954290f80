/*
 * Shows or hides the scene's base plane, grid and bounds as one group, and can put the bounds
 * object back to unit scale.
 */
using UnityEngine;

public class ScenePlaneController : MonoBehaviour
{
    public GameObject planeBase;
    public GameObject grid;
    public GameObject bounds;
    public Light mainLight;
    
    public void switchPlane3dMode(bool mode3D)
    {
    }

    public void showBaseGrid(bool enable)
    {
        // The three objects always change together; the light is not touched.
        grid.SetActive(enable);
        bounds.SetActive(enable);
        planeBase.SetActive(enable);
    }

    public void reseBoundaries()
    {
        bounds.transform.localScale = Vector3.one;
    }
}
