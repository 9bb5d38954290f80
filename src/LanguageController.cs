/*
 * On Start, picks the language from PlayerPrefs "lang" or the system language and loads
 * Resources/Lang/lang_<name>, falling back to lang_English. Every Text, active or not, whose text
 * is a key gets the matching value. Texts that are not keys are added to the dictionary mapping to
 * themselves. translate returns the value for a key, or the key itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class LanguageController : MonoBehaviour
{
    private Dictionary<string,string> lang;
    string file = "player.json";
    void Start()
    {
        // This local hides the field, which is why this.lang is used below.
        var lang = PlayerPrefs.GetString("lang", Application.systemLanguage.ToString());
        Debug.Log(lang);
        file = "lang_" + lang;
        string jsonString = ReadFromFIle(file);
        
        if(jsonString != "")
        {
            this.lang = JsonConvert.DeserializeObject<Dictionary<string,string>>(jsonString);
        }
        else
        {
            this.lang = new Dictionary<string,string>();
        }

        Text[] foundObjects = (Text[])GameObject.FindObjectsOfType(typeof(Text), true);

        foreach (var foundObject in foundObjects)
        {
            // An exception for one Text, such as a null text used as a key, is swallowed and the
            // loop goes on.
            try
            {
                if (!this.lang.ContainsKey(foundObject.text))
                {
                    this.lang.Add(foundObject.text, foundObject.text);
                }
                else
                {
                    // Several Texts with the same text are each translated.
                    foundObject.text = this.lang[foundObject.text];
                }
            }
            catch
            {
            }
        }
    }

    private void writeDictionary()
    {
        string newJson =JsonConvert.SerializeObject(lang);
        // Saves the dictionary, including the self-mapped texts added in Start, under the
        // project's Assets/Resources/Lang folder.
        string saveFile="Assets/Resources/Lang/"+file+".json";
        Debug.Log(saveFile);
        using (var streamWriter = new StreamWriter(new FileStream(saveFile, FileMode.Create)))
        {
            streamWriter.Write(newJson);
        }
    }

    public string translate(string key)
    {
        // A null key returns null. A call before Start fills lang throws inside the try and also
        // returns the key.
        try
        {
            if (key != null && lang.ContainsKey(key))
            {
                return lang[key];
            }
            else
            {
                return key;
            }
        }
        catch(Exception)
        {
            return key;
        }
    }
    
    private string ReadFromFIle(string fileName)
    {
        var file = Resources.Load<TextAsset>("Lang/"+fileName);

        if (file == null)
        {
            file = Resources.Load<TextAsset>("Lang/"+"lang_English");
        }
        return file.text;
    }
}
