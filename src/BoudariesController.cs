/*
 * Reads room width and depth typed in metres or in feet and inches, converts them to metres and
 * scales this object's X and Z to them. A valid size also moves two cameras forward, fits the main
 * camera, hides the size panel and turns on pan-zoom and the general UI. Invalid or unparsable
 * input shows a translated error instead. Start fills the unit dropdown, and changeSystem swaps
 * which input fields are visible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class BoudariesController : MonoBehaviour
{
    public InputField width;
    public InputField depth;

    public InputField widthInch;
    public InputField depthInch;


    public InputField widthFeet;
    public InputField depthFeet;
    


    public Dropdown kind;
    public Text error;
    public Camera cam;
    public Camera cam2;
    public Camera cam3photo;
    public GameObject sizePanel;
    public GameObject generalUI;
    public GameObject grid;

    public LanguageController lang;

    public void updateBoundaries()
    {
        float w = 0;
        float d = 0;
        try
        {
            // Index 1 is the feet-and-inches option added in Start. Empty inch fields become 0,
            // but an empty feet field fails to parse and ends in the catch. Example: 2 ft 6 in
            // gives 6/39.37 + 2/3.281 ≈ 0.152 + 0.610 = 0.762 m.
            if (kind.value == 1)
            {
                if (widthInch.text == "") widthInch.text = "0";
                if (depthInch.text == "") depthInch.text = "0";
                w = (float.Parse(widthInch.text, CultureInfo.InvariantCulture) / 39.37f) 
                    + float.Parse(widthFeet.text, CultureInfo.InvariantCulture) / 3.281f;
                d = (float.Parse(depthInch.text, CultureInfo.InvariantCulture) / 39.37f)
                    + float.Parse(depthFeet.text, CultureInfo.InvariantCulture) / 3.281f;
            } else
            {
                string wtxt = width.text;
                string dtxt = depth.text;
                // Commas become dots so "2,5" parses as 2.5 under the invariant culture.
                string wtext = wtxt.Replace(",", ".");
                dtxt = dtxt.Replace(",", ".");
                w = float.Parse(wtext, CultureInfo.InvariantCulture);
                d = float.Parse(dtxt, CultureInfo.InvariantCulture);
               
            }

            
            // Zero or negative sizes fall to the error branch, leaving the scale unchanged.
            if (w > 0 && d > 0)
            {
                transform.localScale = new Vector3(w, 1, d);
                error.text = "";

                // Translate moves each camera from where it is now along its own forward axis; for
                // a 4 × 3 m room the shorter side is 3, so cam2 moves 3 and cam3photo 4.5.
                float shorterSide = w < d ? w : d;
                shorterSide *= 1f;
                cam2.transform.Translate(new Vector3(0, 0, shorterSide), Space.Self);
                cam3photo.transform.Translate(new Vector3(0, 0, shorterSide*1.5f), Space.Self);

                Unity3DZoomFit.ZoomFit(cam, gameObject, false);
                sizePanel.SetActive(false);
                Camera.main.transform.position = new Vector3(0, 10, 0);
                Camera.main.GetComponent<PanZoom>().enablePanZoom(true);
                generalUI.SetActive(true);
            }
            else
            {
                error.text = lang.translate("Dimensiones Invalidas, intente nuevamente");
            }
        }
        catch (Exception)
        {
            error.text = lang.translate("Dimensiones Invalidas, intente nuevamente");
        }

    }

    void Start()
    {
        kind.ClearOptions();
        List<string> options = new List<string>();
        options.Add(lang.translate("Metros"));
        options.Add(lang.translate("Pies - Pulgadas"));

        kind.AddOptions(options);

        // The dropdown order must match the index check in updateBoundaries: 0 metres, 1 feet and
        // inches.
        kind.value = Config.MEASURE_SYSTEM;


        grid.layer = Config.GRID_TYPE;


    }

    /// <summary>
    /// Value 1 shows the four feet and inch fields; any other value shows the metre fields.
    /// </summary>
    public void changeSystem(int val)
    {
        if (val == 1)
        {
            widthInch.gameObject.SetActive(true);
            widthFeet.gameObject.SetActive(true);
            depthInch.gameObject.SetActive(true);
            depthFeet.gameObject.SetActive(true);
            width.gameObject.SetActive(false);
            depth.gameObject.SetActive(false);
        } else
        {
            widthInch.gameObject.SetActive(false);
            widthFeet.gameObject.SetActive(false);
            depthInch.gameObject.SetActive(false);
            depthFeet.gameObject.SetActive(false);
            width.gameObject.SetActive(true);
            depth.gameObject.SetActive(true);
        }

        
    }
}
