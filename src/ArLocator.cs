/*
 * Places a set of models on a detected AR plane. While locate mode is on and the ARSession on this
 * object is enabled, each frame raycasts a fixed screen point against planes and shows or hides a
 * floor indicator at the hit. lockModels moves the models onto the indicator, hanging them under
 * an arrow object found by a saved name if one exists. resetModels undoes that hierarchy and
 * returns the models to the origin.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

public class ArLocator : MonoBehaviour
{
    public GameObject floorLocator;
    public ARRaycastManager aRRaycastManager;
    public GameObject poseMessage;
    public GameObject Models;
    public GameObject ModelsArrow;
    public bool locatePosition = false;

    public GameObject shadow;

    private bool placementPoseIsValid = false;
    private Pose PlacementPose;

    /// <summary>
    /// True hides Models while the floor is being located; false shows them again.
    /// </summary>
    public void setLocator(bool mode)
    {
        locatePosition = mode;

        if (locatePosition) Models.SetActive(false);
        else Models.SetActive(true);
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Both the ARSession on this GameObject and locate mode must be on; otherwise the
        // indicator keeps its last pose and scale.
        if (GetComponent<ARSession>().enabled && locatePosition)
        {
            UpdatePlacementPose();
            UpdatePlacementIndicator();
        }
    }

    private void UpdatePlacementPose()
    {
        // Viewport (0.5, 0.2) is the horizontal centre, 20% up from the bottom; on a 1080×1920
        // screen that is pixel (540, 384).
        var screenPoint = Camera.main.ViewportToScreenPoint(new Vector3(0.5f,  0.2f));
        var hits = new List<ARRaycastHit>();
        aRRaycastManager.Raycast(screenPoint, hits, TrackableType.Planes);

        placementPoseIsValid = hits.Count > 0;

        Debug.Log("PoseValid" + placementPoseIsValid);
        if (placementPoseIsValid)
        { 
            // Only the first hit is used; with no hit the old pose is kept but flagged invalid.
            PlacementPose = hits[0].pose;
        }
    }

    private void UpdatePlacementIndicator()
    {
        if (placementPoseIsValid)
        {
            poseMessage.SetActive(false);
            floorLocator.transform.localScale = Vector3.one;
            floorLocator.transform.SetPositionAndRotation(PlacementPose.position, PlacementPose.rotation);

        }
        else
        {
            // Scaling to zero hides the indicator without deactivating it.
            floorLocator.transform.localScale = Vector3.zero;
            poseMessage.SetActive(true);
        }
    }


    public void lockModels()
    {
       floorLocator.transform.localScale = Vector3.zero;
       // Models is activated just long enough for GameObject.Find, which only finds active
       // objects, to reach an arrow inside it.
       Models.SetActive(true);

       ModelsArrow = GameObject.Find(PlayerPrefs.GetString("arrowlocator","493"));
       Models.SetActive(false);

       if (ModelsArrow != null)
        {
            // The arrow becomes the root and Models its child, so placing the arrow positions the
            // models relative to the arrow's point.
            ModelsArrow.transform.parent = null;
            Models.transform.parent = ModelsArrow.transform;

            ModelsArrow.transform.position = floorLocator.transform.position;
            ModelsArrow.transform.rotation = floorLocator.transform.rotation;
        }
       else
        {
            Models.transform.position = floorLocator.transform.position;
            Models.transform.rotation = floorLocator.transform.rotation;
            Models.transform.Rotate(0, 180, 0);
        }

       shadow.SetActive(true);
       setLocator(false);
    }

    public void resetModels()
    {
        // Reverses the hierarchy set by lockModels, so it relies on ModelsArrow still holding what
        // lockModels found.
        if (ModelsArrow != null)
        {
            Models.transform.parent = null;
            ModelsArrow.transform.parent = Models.transform;

            Models.transform.position = Vector3.zero;
            Models.transform.eulerAngles = Vector3.zero;
        }
        else
        {
            Models.transform.position = Vector3.zero;
            Models.transform.eulerAngles = Vector3.zero;
        }

        shadow.SetActive(false);

    }


}
