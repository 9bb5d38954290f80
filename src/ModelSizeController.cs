/*
 * Shows and edits the real-world size of a group of selected model parts. showDimensionsPanel
 * measures their combined renderer bounds and fills the metric and feet/inch fields. It also
 * stores the overall size in originalSize and each part's own bounds. scale then reads the edited
 * fields and divides them by originalSize to get a factor for each axis. It rescales each part and
 * writes its new dimensions into that part's ModelController data. changeSystem swaps which set of
 * fields is visible, and convertToFeetInch is a standalone formatter driven by
 * Config.MEASURE_SYSTEM.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class ModelSizeController : MonoBehaviour
{
    public GameObject sizePanel;
    public List<Transform> elements;
    /// <summary>
    /// Per-part bounds captured when the panel opens; scale multiplies them by the new factors to
    /// get each part's recorded dimensions.
    /// </summary>
    public Dictionary<Transform, Bounds> elementsBounds;
    public InputField width;
    public InputField depth;
    public InputField height;

    public InputField widthInch;
    public InputField depthInch;
    public InputField heightInch;

    public InputField widthFeet; 
    public InputField depthFeet; 
    public InputField heightFeet;
    

    public Dropdown kind;
    public LanguageController lang;
    public Text error;

    /// <summary>
    /// Rounded combined size in metres when the panel opened (x width, y height, z depth); scale
    /// divides the new sizes by it.
    /// </summary>
    public Vector3 originalSize;

    public void showDimensionsPanel(List<Transform> elements)
    {
        // A default Bounds sits at the origin with zero size, so the first real bounds replaces it
        // rather than being encapsulated, which would pull the origin into the total.
        Bounds combinedBounds = new Bounds();
        elementsBounds = new Dictionary<Transform, Bounds>();
        bool firstBounds = true;
        this.elements = elements;
        foreach (Transform element in elements) {
            Renderer[] renderers = element.gameObject.GetComponentsInChildren<Renderer>();
            if (renderers.Length>0)
            {
                Bounds bounds = renderers[0].bounds;
                if (firstBounds)
                {
                    combinedBounds = bounds;
                    firstBounds = false;
                }
                // Starts at 1 because renderers[0] seeded the bounds; later renderers with a zero
                // extent on any axis are skipped, while the first is kept as is.
                for (int i = 1; i < renderers.Length; i++)
                {
                    if (renderers[i].bounds.size.x>0.0f)
                        if (renderers[i].bounds.size.y > 0.0f)
                            if (renderers[i].bounds.size.z > 0.0f)
                            {
                                Debug.Log(renderers[i].bounds.size);
                                bounds.Encapsulate(renderers[i].bounds);
                            }
                    
                }
                // Keeps a Transform listed twice from making Add throw.
                if (!elementsBounds.ContainsKey(element))
                {
                    elementsBounds.Add(element, bounds);
                }

                combinedBounds.Encapsulate(bounds);
            }
        }
        Debug.Log(combinedBounds.size.x);
        Debug.Log(combinedBounds.size.y);
        Debug.Log(combinedBounds.size.z);
        sizePanel.SetActive(true);

        // Two-decimal rounding, e.g. 1.2345 m is shown as 1.23.
        float width_value = Mathf.Round(combinedBounds.size.x * 100f) / 100f;
        float height_value = Mathf.Round(combinedBounds.size.y * 100f) / 100f;
        float depth_value = Mathf.Round(combinedBounds.size.z * 100f) / 100f;
        width.text = (width_value).ToString();
        height.text = (height_value).ToString();
        depth.text = (depth_value).ToString();
        originalSize = new Vector3(width_value, height_value, depth_value);
     
        // Splits metres into whole feet plus leftover inches: 1.5 m is 4.92126 ft, so 4 feet and
        // 0.92126 × 12 = 11.06 inches.
        float feet = Mathf.Floor(combinedBounds.size.x * 3.28084f);
        widthFeet.text = feet.ToString();     
        widthInch.text = ((Mathf.Round((combinedBounds.size.x * 3.28084f - feet) * 12f * 100f)) / 100f).ToString();
        
        feet = Mathf.Floor(combinedBounds.size.y * 3.28084f);
        heightFeet.text = (feet).ToString();
        heightInch.text= ((Mathf.Round((combinedBounds.size.y * 3.28084f - feet) * 12f * 100f)) / 100f).ToString();

        feet = Mathf.Floor(combinedBounds.size.z * 3.28084f);
        depthFeet.text = (feet).ToString();
        depthInch.text=((Mathf.Round((combinedBounds.size.z * 3.28084f - feet) * 12f * 100f)) / 100f).ToString();
    }

    /// <summary>
    /// With MEASURE_SYSTEM 1 the value is truncated to whole inches, e.g. 1.6 m gives 62 inches,
    /// shown as 5' 2"; any other setting rounds to one decimal and appends " m".
    /// </summary>
    public static string convertToFeetInch(float measure)
    {
        string formatted = (Mathf.Round(measure * 10f) / 10f).ToString();
        if (Config.MEASURE_SYSTEM == 1)
        {
            int inches = (int)(measure*100/2.54);

            int feet = (inches - (inches % 12)) / 12;
            int remaining_inches = (inches % 12);
            formatted = ""+feet + "' " + remaining_inches + "\" ";
        }
        else
        {
            formatted += " m";
            
        }
        //5'3"
        return formatted;


    }

    public void scale()
    {
        float newWidth = 0;
        float newDepth = 0;
        float newHeight = 0;
        try
        {
            // Index 1 is feet/inches, matching the option order built in Start. Blank inch fields
            // become "0" so a whole-feet entry parses, but a blank feet field makes Parse throw
            // into the catch.
            if (kind.value == 1)
            {
                if (widthInch.text == "")
                    widthInch.text = "0";
                if (depthInch.text == "")
                    depthInch.text = "0";
                if (heightInch.text == "")
                    heightInch.text = "0";

               
                // Converts back to metres, e.g. 5 ft 6 in gives 6/39.37 + 5/3.281 ≈ 0.152 + 1.524
                // = 1.676.
                newWidth = float.Parse(widthInch.text, CultureInfo.InvariantCulture.NumberFormat) / 39.37f + float.Parse(widthFeet.text, CultureInfo.InvariantCulture.NumberFormat)/3.281f; 
                newDepth = float.Parse(depthInch.text, CultureInfo.InvariantCulture.NumberFormat) / 39.37f + float.Parse(depthFeet.text, CultureInfo.InvariantCulture.NumberFormat) / 3.281f;
                newHeight = float.Parse(heightInch.text, CultureInfo.InvariantCulture.NumberFormat) / 39.37f + float.Parse(heightFeet.text, CultureInfo.InvariantCulture.NumberFormat) / 3.281f;
            }
            else
            {
                var widthText = width.text;
                var depthText = depth.text;
                var heightText = height.text;

                // Commas become dots so that a decimal comma parses under the invariant culture.
                var widthFormat = widthText.Replace(",", ".");
                depthText = depthText.Replace(",", ".");
                heightText = heightText.Replace(",", ".");
                
                newWidth = float.Parse(widthFormat, CultureInfo.InvariantCulture.NumberFormat);
                newDepth = float.Parse(depthText, CultureInfo.InvariantCulture.NumberFormat);
                newHeight = float.Parse(heightText, CultureInfo.InvariantCulture.NumberFormat);
            }

            // Axes scale independently, so widening from 2.00 to 3.00 m gives scaleX 1.5. An axis
            // whose shown size is zero (a flat part) keeps its scale.
            float scaleX = originalSize.x == 0 ? 1 : newWidth / originalSize.x;
            float scaleZ = originalSize.z == 0 ? 1 : newDepth / originalSize.z;
            float scaleY = originalSize.y == 0 ? 1 : newHeight / originalSize.y;
            // Multiplies each part's current local scale by the factors and rounds the result to
            // two decimals.
            foreach (Transform element in elements)
            {
                element.localScale = new Vector3(Mathf.Round(element.localScale.x * scaleX*100f)/100f, Mathf.Round(element.localScale.y * scaleY * 100f) / 100f, Mathf.Round(element.localScale.z * scaleZ * 100f) / 100f);
                // Recorded dimensions are the bounds captured at panel open times the factor, e.g.
                // a part 0.80 m wide under scaleX 1.5 records ancho 1.2. Parts without renderers
                // have no entry and are only rescaled.
                if (elementsBounds.ContainsKey(element))
                {
                    element.gameObject.GetComponent<ModelController>().elemento.largo = Mathf.Round(elementsBounds[element].size.z * scaleZ * 100f) / 100f;
                    element.gameObject.GetComponent<ModelController>().elemento.alto = Mathf.Round(elementsBounds[element].size.y * scaleY * 100f) / 100f;
                    element.gameObject.GetComponent<ModelController>().elemento.ancho = Mathf.Round(elementsBounds[element].size.x * scaleX * 100f) / 100f;
                }
            }
            // The panel closes only after every part is updated; a parse failure jumps to the
            // catch, leaving the panel open with the error shown.
            sizePanel.SetActive(false);
        }
        catch (System.Exception)
        {
            error.text = lang.translate("Dimensiones Invalidas, intente nuevamente");
        }
    }

    private void Start()
    {
        // The option order fixes the indices that scale and changeSystem test, 0 for metres and 1
        // for feet-inches; the starting index comes from Config.MEASURE_SYSTEM.
        kind.ClearOptions();
        List<string> options = new List<string>();
        options.Add(lang.translate("Metros"));
        options.Add(lang.translate("Pies - Pulgadas"));
        kind.AddOptions(options);
        kind.value = Config.MEASURE_SYSTEM;
    }

    /// <summary>
    /// Any value other than 1 shows the metric fields.
    /// </summary>
    public void changeSystem(int val)
    {
        if (val == 1)
        {
            widthInch.gameObject.SetActive(true);
            widthFeet.gameObject.SetActive(true);

            depthInch.gameObject.SetActive(true);
            depthFeet.gameObject.SetActive(true);

            heightInch.gameObject.SetActive(true);
            heightFeet.gameObject.SetActive(true);

            width.gameObject.SetActive(false);
            depth.gameObject.SetActive(false);
            height.gameObject.SetActive(false);
        }
        else
        {
            widthInch.gameObject.SetActive(false);
            widthFeet.gameObject.SetActive(false);

            depthInch.gameObject.SetActive(false);
            depthFeet.gameObject.SetActive(false);

            heightInch.gameObject.SetActive(false);
            heightFeet.gameObject.SetActive(false);

            width.gameObject.SetActive(true);
            depth.gameObject.SetActive(true);
            height.gameObject.SetActive(true);
        }
    }
}
