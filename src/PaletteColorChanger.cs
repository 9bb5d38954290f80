/*
 * Tints the Image and/or Text on its GameObject once, at startup, with the configured main or
 * secondary colour selected by colorOption.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaletteColorChanger : MonoBehaviour
{
    public enum colorPalette
    {
        MAIN = 0,
        SECONDARY = 1
    }

    public colorPalette colorOption;

    void Start()
    {
        // Black remains if colorOption matches neither palette entry.
        Color color = Color.black;
        if (colorOption == PaletteColorChanger.colorPalette.MAIN)
        {
            color = Config.getHexColor(Config.MAIN_COLOR);
        }
        if (colorOption == PaletteColorChanger.colorPalette.SECONDARY)
        {
            color = Config.getHexColor(Config.SECONDARY_COLOR);
        }

        Image Image = this.GetComponent<Image>();
        Text Text = this.GetComponent<Text>();
        // Either component may be absent, and each one present is tinted.
        if (Image != null)
        {
            Image.color = color;
        }
        if (Text != null)
        {
            Text.color = color;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
