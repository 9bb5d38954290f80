/*
 * Turns the photo-mode background and shadow on or off together, and swaps the background
 * material's texture.
 */
using UnityEngine;
public class PhotoCameraController : MonoBehaviour
{
    public GameObject backgroud;
    public GameObject shadow;
    public void setEnablePhotoMode(bool enable){
        backgroud.SetActive(enable);
        shadow.SetActive(enable);
    }
    public void changeImageBackground(Texture2D tex){
        backgroud.GetComponent<Renderer>().material.mainTexture = tex;
    }
}
