using System.Collections;
using System.Collections.Generic;
using ARSupportCheck;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

// Checks if the device is AR capable or not
public class CheckArSession: MonoBehaviour
{

    public GameObject liveBtn1;     // show and hide this button if AR is not supported    
    public GameObject liveBtn2;     // show and hide this button if AR is not supported    
    public MainController main;
    GameObject ARSessionObj;

     bool isARSupported;

    void Start()
    {
	    StartCoroutine (CheckAvailability ());
    }
 
    
    /// <summary>
    /// Runs once from Start. It passes the AR support result to MainController and shows both live
    /// buttons only on AR-capable devices. Unassigned buttons are skipped.
    /// </summary>
    IEnumerator CheckAvailability ()
    {
	    isARSupported = ARSupportChecker.IsSupported();
        main.arCapableDevice = isARSupported;
        if(liveBtn1!=null)
            liveBtn1.SetActive(isARSupported);
        if(liveBtn2!=null)
            liveBtn2.SetActive(isARSupported);

	    yield return null;
    }
}
