/*
 * A coroutine that shows a cached copy of an image at once, then downloads it. It saves the file
 * and swaps the sprite when the response status contains 200 and the byte count differs from the
 * cached file. The cache file is persistentDataPath/identificador_lastUrlSegment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
 
public class ImageCacheLoader {

	public static IEnumerator loadImageFromUrl(string url, Image img, string identificador)
    {
        string[] links = url.Split('/');
        string fileName = Application.persistentDataPath + "/"  + identificador + "_"+ links[links.Length - 1];
        // Stays 0 without a cache file, so any successful download is written.
        int fileLength = 0;
        if (File.Exists(fileName)) 
        {
            img.sprite = LoadSprite(fileName);
            fileLength= File.ReadAllBytes(fileName).Length;
        }
        yield return null;
        WWW www = new WWW(url);
        yield return www;
        if (www.bytes != null)
        {
            // Only lengths are compared, so a changed image of the same size is not saved again.
            if (www.responseHeaders.TryGetValue("STATUS", out string status) && status.Contains("200") && www.bytes.Length != fileLength)
            {
                File.WriteAllBytes(Application.persistentDataPath + "/"+ identificador+ "_" + links[links.Length - 1], www.bytes);
                Debug.Log("Writing Success");
                Texture2D texture = www.texture;
                // Downloaded sprites pivot at the bottom left, while cached ones built by
                // LoadSprite pivot at the centre.
                img.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            }
        }
        else
        {
            // Null bytes clear the sprite, even one already loaded from the cache.
            img.sprite = null;
        }
        www.Dispose();
    }
 
    static Sprite LoadSprite(string path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        if (File.Exists(path))
        {
            byte[] bytes = File.ReadAllBytes(path);
            // The 1x1 size is a placeholder. LoadImage resizes the texture to the decoded image.
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(bytes);
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
     
     
        return null;
    }
}
