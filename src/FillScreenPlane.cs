using UnityEngine;

public class FillScreenPlane : MonoBehaviour
{

    public float lUnityPlaneSize = 10f;

    /// <summary>
    /// Camera holding the component.
    /// </summary>
    public Camera lCamera;

    /// <summary>
    /// Each time the gameScreenController plane will need to be rotated in increments of 90 degrees
    /// </summary>
    public int rotation;

    public void changeRotation()
    {
        // Cycles through 0 to 3, one step per 90 degrees.
        if (rotation == 3)
        {
            rotation = 0;
        }
        else
        {
            rotation += 1;
        }
    }

    /// <summary>
    /// Latematchs the size of the plane associated with this script with the camera/ screen size and the image texture aspect ratio
    /// </summary>
    private void LateUpdate()
    {
        if (lCamera != null && lCamera.enabled)
        {
            Texture2D imageTexture = (Texture2D) GetComponent<Renderer>().material.mainTexture;
            // Needs a Texture2D main texture with a nonzero height.
            float imageRatio = (float) imageTexture.width / (float) imageTexture.height;
            //Position this according to the aspect ratio
            if (lCamera.orthographic)
            {
                var unityOrthographicHeight = lCamera.orthographicSize * 2;
                var unityOrthographicWidth = unityOrthographicHeight * lCamera.aspect;
                // At scale 1 the plane is lUnityPlaneSize units across. For example,
                // orthographicSize 5 and aspect 2 give a 10 by 20 view, so the scale is (2, 1, 1).
                transform.localScale = new Vector3(unityOrthographicWidth / lUnityPlaneSize, 1,
                    unityOrthographicHeight / lUnityPlaneSize);
            }
            else
            {
                // The plane sits 600 units beyond the near clip plane, straight ahead of the
                // camera.
                var offsetDepth = lCamera.nearClipPlane + 600f;
                transform.position = lCamera.transform.position + lCamera.transform.forward * offsetDepth;
                transform.LookAt(lCamera.transform);
                // LookAt aims local forward at the camera, and this turn brings the plane's face,
                // its local up, round to the camera.
                transform.Rotate(90.0f, 0, 0);
                transform.Rotate(0, rotation * 90, 0, Space.Self);
                // The visible height at that depth is 2*tan(fov/2)*depth. For example, fov 60 at
                // depth 600 gives about 693 units, a scale of 69.3.
                var scalar = Mathf.Tan(lCamera.fieldOfView / 2 * Mathf.Deg2Rad) * offsetDepth * 2 / lUnityPlaneSize;

                // local scale only cares about horizontal for rotations plane should always face the
                // camera so this should be ok
                transform.localScale = new Vector3(scalar * imageRatio, 0.8f, scalar);
            }
        }
    }
}
