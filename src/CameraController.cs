/*
 * Switches the app between five camera rigs (top, 3D, live AR, photo, catalogue), keeping at most
 * one active, tracking it in currentCamera and activeCamera, and announcing each switch through
 * the static OnChanged event. It also toggles the cameras' input components together, tunes the
 * catalogue orbit distance, fires high-resolution screenshots, and restores the top and 3D cameras
 * to the poses captured in Init. Update watches the frame rate on every view but top and turns off
 * shadows, then post-processing, when it stays low.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public class CameraController : MonoBehaviour
{

    public GameObject top;
    public GameObject Cam3d;
    public GameObject live;
    public GameObject photo;
    public GameObject catalogue;

    private Vector3 topInitPosition;
    private Quaternion topInitRotation;
    private Vector3 cam3DInitPosition;
    private Quaternion cam3DInitRotation;
    public ZoomCameraController zoomCamera;
    public ARSession ar;
    public Camera currentCamera;
    public Lean.Touch.LeanTouch leanTouch;

    public Light mainLight;

    /// <summary>
    /// Holds the last string passed to switchCameraState, even one that no case matches.
    /// </summary>
    public string activeCamera = "top";

    public bool lockedMovement = false;

    public Text fps;

    /// <summary>
    /// Counts slow frames outside the top view; reset by each camera switch and by
    /// resetCamerasPosition.
    /// </summary>
    private int failcounter = 0;
    /// <summary>
    /// Read by controlSetEnable; only controlSetEnabledWithGizmo sets it false, and only for that
    /// one call.
    /// </summary>
    private bool enablegizmo = true;

    // Start is called before the first frame update
    void Start()
    {
        Init();
    }

    public void Init()
    {
        // These captured poses are what resetCamerasPosition restores, so Init must run before the
        // cameras are moved.
        topInitPosition = top.transform.position;
        topInitRotation = top.transform.rotation;
        cam3DInitPosition = Cam3d.transform.position;
        cam3DInitRotation = Cam3d.transform.rotation;

        currentCamera = top.GetComponent<Camera>();
    }

    public void controlSetEnabledWithGizmo(bool enable, bool gizmo = true)
    {
        // The flag goes back to true right after, so later controlSetEnable calls toggle the
        // gizmos again.
        enablegizmo = gizmo;
        controlSetEnable(enable);
        enablegizmo = true;
    }


    public void controlSetEnable(bool enable)
    {

        top.GetComponent<PanZoom>().panZoomEnabled = enable;
        catalogue.GetComponent<Camera3DController>().cameraEnabled = enable;

        if (enablegizmo)
        {
            top.GetComponent<RuntimeGizmos.TransformGizmo>().isEnabled = enable;
            Cam3d.GetComponent<RuntimeGizmos.TransformGizmo>().isEnabled = enable;
        }

        Cam3d.GetComponent<Camera3DController>().enabled = enable;
    }

    public delegate void CameraChanged(string camera);
    public static event CameraChanged OnChanged;
    public void switchCameraState(string cam)
    {
        // Every rig is turned off first, with touch input off and shadows soft; a string no case
        // matches leaves all rigs off and currentCamera unchanged, yet still updates activeCamera
        // and raises OnChanged.
        photo.SetActive(false);
        top.SetActive(false);
        Cam3d.SetActive(false);
        live.SetActive(false);
        catalogue.SetActive(false);

        leanTouch.UseTouch = false;

        mainLight.shadows = LightShadows.Soft;
        failcounter = 0;

        switch (cam)
        {
            case "catalogue":
                
                catalogue.SetActive(true);
                currentCamera = catalogue.GetComponent<Camera>();
                break;
            case "photo":

                photo.SetActive(true);
                currentCamera = photo.GetComponent<Camera>();

                break;
            case "live":
                live.SetActive(true);
                leanTouch.UseTouch = true;
                currentCamera = live.GetComponent<Camera>();
                break;
            case "cam3d":
                Cam3d.SetActive(true);
                currentCamera = Cam3d.GetComponent<Camera>();
                break;
            case "top":
                top.SetActive(true);
                currentCamera = top.GetComponent<Camera>();
                // Only the top view drops shadows.
                mainLight.shadows = LightShadows.None;
                break;

        }
        activeCamera = cam;
        OnChanged?.Invoke(cam);

    }

    public void setCameraDistance(float dist)
    {
        Debug.Log(dist);
        StartCoroutine(moveCamera(dist));
    }

    private IEnumerator moveCamera(float dist)
    {


        // Example with dist 2: minDistance becomes 4 at once, then after about one second and one
        // more frame distance is 6 and minDistance 2.
        catalogue.GetComponent<Camera3DController>().minDistance = dist*2;

       
        yield return new WaitForSeconds(1);

        yield return null;
        
        catalogue.GetComponent<Camera3DController>().distance = dist * 3;
        catalogue.GetComponent<Camera3DController>().minDistance = dist;
        
    }

    public void postionCatalogueCamera(float alpha, float beta, float radius)
    {
        // Any zero argument skips the call entirely.
        if (alpha != 0 && beta != 0 && radius != 0)
            catalogue.GetComponent<Camera3DController>().postionCamera(alpha, beta, radius);
    }
    public void switchPhotoCamera(bool enable)
    {
        if (enable)
        {
            this.switchCameraState("photo");
        } else
        {
            this.switchCameraState("top");
        }
    }

    public void switchCamera()
    {
        // From the top view this goes to 3D; from any other view, 3D included, it goes to top.
        if (top.activeSelf)
        {
            this.switchCameraState("cam3d");
        } else
        {
            this.switchCameraState("top");
        }
    }

    public void switchCamera3dEnabled(bool mode3d)
    {
        if (mode3d)
        {
            this.switchCameraState("cam3d");
        } else
        {
            this.switchCameraState("top");
        }
    }

    public void switchCameraLiveEnabled(bool liveMode)
    {
        // This toggles the live view. It also turns the ARSession on,
        // and leaving goes to top with AR off.
        if (liveMode)
        {
            this.switchCameraState("live");
            ar.enabled = true;
        } else
        {
            this.switchCameraState("top");
            ar.enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {

        // At a deltaTime of 0.05 s this is 20 fps, below the 30 threshold.
        float frameRate = 1/Time.deltaTime;

        if (activeCamera != "top")
        {

            // Each slow frame adds one: past 20 shadows go off, past 30 the current camera's
            // PostProcessLayer is disabled. Fast frames subtract only while the count is above 5.
            // Nothing here turns either back on; switchCameraState restores soft shadows and
            // resetCamerasPosition re-enables post-processing on the 3D and photo cameras.
            if (frameRate < 30)
            {
                failcounter++;

                if (failcounter > 20)
                {
                    mainLight.shadows = LightShadows.None;
                }

                if (failcounter > 30)
                {
                    currentCamera.GetComponent<PostProcessLayer>().enabled = false;
                } else
                {
                    return;
                }

            } else if (failcounter > 5)
            {
                failcounter--;
            }
        }
    }



    public void takeCameraScreenshot(int id,bool upload,bool share = false)
    {
        HiResScreenShoots screenShoots;
        // Expects a HiResScreenShoots component on this same GameObject; its fields are set before
        // TakeHiResShot is called.
        screenShoots = GetComponent<HiResScreenShoots>();
        screenShoots.id = id;
        screenShoots.share = share;
        screenShoots.upload= upload;
        screenShoots.TakeHiResShot();
       
    }

    public void resetCamerasPosition()
    {
        top.transform.position = topInitPosition;
        top.transform.rotation = topInitRotation;
        // Orthographic size 9 is applied on every reset, whatever size the top camera started
        // with.
        top.GetComponent<Camera>().orthographicSize = 9;

        Cam3d.transform.position = cam3DInitPosition;
        Cam3d.transform.rotation = cam3DInitRotation;

        mainLight.shadows = LightShadows.None;
        Cam3d.GetComponent<PostProcessLayer>().enabled = true;
        photo.GetComponent<PostProcessLayer>().enabled = true;

        failcounter = 0;

    }

}
