/*
 * Holds app-wide settings as public static fields that other code reads directly, such as the API
 * base address and the measurement system. It also has a helper that turns an HTML-style colour
 * string into a Unity Color.
 */
using UnityEngine;

public static class Config
{
    public static string API_URL = "https://app-backend.example/api";
    public static string MAIN_URL = "https://product-site.example";
    public static string LOGO_URL="https://asset-storage.example/brand/logo.png";

    public static string MAIN_COLOR= "#10507e";
    public static string SECONDARY_COLOR= "#082d54";
    public static string GRID_COLOR = "#85B4E5";

    public static string FLOOR_COLOR = "#0D2C63";
    public static string APP_NAME = "Zalvono";

    public static bool CATALOG_ENABLED = false;
    public static bool ES3_SAVE = false;

    public static int GRID_TYPE = 0;
    public static bool MODE3D_ENABLED = true;

    /// <summary>
    /// With value 1, FollowWall.updateMeasure replaces its rounded metre label with feet and
    /// inches.
    /// </summary>
    public static int MEASURE_SYSTEM = 1;

    public static bool FORCE_HORIZONTAL = false;
    
    public static Color getHexColor(string color)
    {
        var c = Color.black;
        // The boolean result of the parse is not checked, so the caller gets whatever the out
        // parameter holds.
        ColorUtility.TryParseHtmlString(color,out c);
        return c;
    }
}
