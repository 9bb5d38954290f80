using UnityEngine;

public class LayerCulling : MonoBehaviour
{
    public int decorations = 10;
    
    // Start is called before the first frame update
    void Start()
    {
        Camera cam = GetComponent<Camera>();

        float[] distances = new float[32];
        // Only layer 8 is culled by distance, and zeros keep the far plane.
        distances[8] = decorations;
        cam.layerCullDistances = distances;
    }
}
