using UnityEngine;

public class KeepRationImage : MonoBehaviour
{
    private MeshRenderer meshRenderer;

    // Start is called before the first frame update
    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (meshRenderer != null && meshRenderer.sharedMaterial.mainTexture != null)
        {
            float imageRatio = (float)meshRenderer.sharedMaterial.mainTexture.width / (float)meshRenderer.sharedMaterial.mainTexture.height;
            // Width follows the texture ratio from the depth scale. For example, z 2 on a
            // 1920x1080 texture gives x of about 3.56.
            transform.localScale = new Vector3(transform.localScale.z * imageRatio, 1, transform.localScale.z);
        }
    }
}
