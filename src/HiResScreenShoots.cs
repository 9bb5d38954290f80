/*
 * Captures the current camera to a PNG. TakeHiResShot chooses a size and sets a flag. The next
 * LateUpdate renders camController.currentCamera with the Logo canvas shown, writes the file to
 * the desktop, optionally notifies, and optionally uploads the bytes with a bearer token from
 * PlayerPrefs. share and upload each apply to one shot only, since both are reset afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Proyecto26;
using UnityEngine;
using Random = UnityEngine.Random;

public class HiResScreenShoots : MonoBehaviour {
    int resWidth = 1024;
    public bool share = true;
    int resHeight = 1024;
    bool isProcessing;
    public string shareText = "3D Live";
    public string subject = "3D Live";
    bool takeHiResShot = false;
    public NotificationController notification;
    bool borrarTodo = false;
    public GameObject Logo;
    public CameraController camController;
    public bool upload;
    public int id;
    string nombreArchivo = "";
    /// <summary>
    /// The width and height are not used. The name is a timestamp to the second, so two shots in
    /// the same second write the same file.
    /// </summary>
    public static string ScreenShotName(int width, int height) {
        string strPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        return string.Format("{0}/{1}.png",
                             strPath,
                             System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        
    }

    /// <summary>
    /// Uses the screen size, or 800x600 when uploading. If the larger side is under 1024, both
    /// sides are scaled so it becomes 1024. For example, 800x600 has multiplier 1.28 and gives
    /// 1024x768.
    /// </summary>
    public void TakeHiResShot() {
        resWidth = Screen.width;
        resHeight = Screen.height;
        if (upload)
        {
        resWidth = 800;
        resHeight = 600;
        }
        var maxRes = resHeight;
        if (resHeight > resWidth ) {
            maxRes = resHeight;
        }else {
            maxRes = resWidth;
        }
        
        Debug.Log(maxRes);

        if (maxRes < 1024) {
            var multiplier = 1024f / maxRes; 

            Debug.Log(multiplier);
            resWidth = Mathf.RoundToInt(resWidth * multiplier);
            resHeight = Mathf.RoundToInt(resHeight * multiplier);
            Debug.Log(resHeight);
            Debug.Log(resWidth);
            
        }
        takeHiResShot = true;
        // Empty means the timestamp name is used. A non-empty value would be saved on the desktop
        // under that name.
        nombreArchivo = "";
    }

    private void LateUpdate() {
        
        if (takeHiResShot) {
        
            Logo.GetComponent<Canvas>().worldCamera = camController.currentCamera; 
            Logo.SetActive(true);
            // The order matters. The camera renders into rt, rt is made active so ReadPixels
            // copies from it, and both references are cleared before rt is destroyed.
            RenderTexture rt = new RenderTexture (resWidth, resHeight, 24);
            camController.currentCamera.targetTexture = rt;
            Texture2D screenShot = new Texture2D (resWidth, resHeight, TextureFormat.RGB24, false);
            camController.currentCamera.Render ();
            RenderTexture.active = rt;
            screenShot.ReadPixels ( new Rect (0f, 0f, (float) resWidth, (float) resHeight), 0, 0);
            camController.currentCamera.targetTexture = null;
            RenderTexture.active = null;
            Destroy(rt);
            byte[] bytes = screenShot.EncodeToPNG();
            Destroy(screenShot);
            string filename = ScreenShotName(resWidth, resHeight);
            if (nombreArchivo != "")
            {
                filename = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/" +  nombreArchivo + ".png";
            }
            System.IO.File.WriteAllBytes(filename, bytes);
            Debug.Log(string.Format("Took screenshot to: {0}", filename));
            Logo.SetActive(false);
         
            takeHiResShot = false;
            if(share){
                notification.showNotification("Captura Guardada","Disponible en el escritorio");
            }

            if (upload)
            {
                // The uploaded name is the id followed directly by the timestamp.
                UploadFile(bytes,id + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));  
                upload = false;
            }
            // Setting share to false suppresses the notification for the next shot only.
            share = true;

        }
    }

    /// <summary>
    /// Sends a multipart form with the PNG, entity "proposal" and entity_id to Config.API_URL +
    /// "/upload". A success is only logged. Any failure shows an error notification.
    /// </summary>
    void UploadFile(byte[] bytes,string name)
    {
        Debug.Log(bytes.Length);
        WWWForm form=new WWWForm();
        form.AddBinaryData("file", bytes, name+".png");
        form.AddField("entity", "proposal");
        form.AddField("entity_id", id);
        UnityEngine.Debug.Log("UPLOADING:" + name+".png");

        Dictionary<string, string> headers = new Dictionary<string, string>();

        headers.Add("Authorization", "Bearer " + PlayerPrefs.GetString("api_token"));
       
        RequestHelper currentRequest = new RequestHelper
        {
            Uri = Config.API_URL+"/upload",
            Method = "POST",
            FormData = form,
            Headers = new Dictionary<string, string> {
                { "Authorization", "Bearer " + PlayerPrefs.GetString("api_token") }
            },
            EnableDebug = true
        };
        RestClient.Request(currentRequest).Then(response =>
        {
            UnityEngine.Debug.Log(response.StatusCode);
            UnityEngine.Debug.Log(response.Text);
        }).Catch(err =>
        {
            notification.showNotification("Error de usuario","Intenta abrir la app nuevamente");
            UnityEngine.Debug.Log(err.Message);
        });
    }
}
