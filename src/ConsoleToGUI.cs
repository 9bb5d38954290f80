/*
 * Mirrors each Unity log message into an on-screen text area on the lower 40 percent of the
 * screen, newest first.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConsoleToGUI : MonoBehaviour
{
    static string myLog = "";
    private string output;
    private string stack;

    void OnEnable()
    {
        Application.logMessageReceived += Log;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= Log;
    }

    public void Log(string logString, string stackTrace, LogType type)
    {
        output = logString;
        stack = stackTrace;
        myLog = output + "\n" + myLog;
        // Past 5000 characters, keep only the newest 4000, possibly cutting mid-line.
        if (myLog.Length > 5000)
        {
            myLog = myLog.Substring(0, 4000);
        }
    }

    void OnGUI()
    {
        // Assigning the result back keeps any text the user types.
        myLog = GUI.TextArea(new Rect(10, Screen.height * 0.6f, (Screen.width - 10), Screen.height*0.4f), myLog);
    }
}
