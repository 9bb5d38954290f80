/*
 * Moves the camera each frame in one of three modes, checked in order. The first pans and zooms
 * with pinch or scroll, the second follows a model across the horizontal plane, and the third
 * scrolls at the screen edges while the mouse is held. Drag panning keeps the world point under
 * the cursor fixed and clamps the camera inside ±distanceMax on each axis. Zoom changes the
 * orthographic size within zoomOutMin..zoomOutMax and copies it onto an optional UI camera.
 */
using UnityEngine;

public class PanZoom : MonoBehaviour
{
    private Vector3 touchStart;
    public float zoomOutMin = 1;
    public float zoomOutMax = 8;
    public float distanceMax = 60;
    public float borderPercentage = 0.05f;  // Por ejemplo, el 5% de la pantalla
    public float cameraSpeed = 4.0f; // Velocidad de movimiento de la cámara
    public bool panZoomEnabled;
    public bool followModelEnabled;
    public GameObject modelToFollow;
    public Camera uiCamera;

    /// <summary>
    /// Set while two fingers are down and cleared only when every touch lifts, so the finger left
    /// after a pinch doesn't start a pan.
    /// </summary>
    private bool isPinching = false;
    private int screenWidth;
    private int screenHeight;


    void LateUpdate()
    {

        if (panZoomEnabled)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Records the world point under the pointer when the press starts; the drag below
                // moves the camera by the offset so that point stays under the cursor.
                touchStart = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            }


            if (Input.touchCount == 0)
            {
                isPinching = false;
            }


            if (Input.touchCount == 2)
            {
                isPinching = true;
                Touch touchZero = Input.GetTouch(0);
                Touch touchOne = Input.GetTouch(1);

                Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                // Positive when the fingers spread; zoom subtracts it, so spreading by 100 pixels
                // lowers the orthographic size by 1, zooming in.
                float deltaMagnitudeDiff = touchDeltaMag - prevTouchDeltaMag;

                zoom(deltaMagnitudeDiff * 0.01f);
            }
            else if (Input.GetMouseButton(0) && !isPinching)
            {
                Vector3 direction = touchStart - Camera.main.ScreenToWorldPoint(Input.mousePosition);
                Camera.main.transform.position += direction;
                // Each axis is clamped to ±distanceMax, which is 60 by default.
                Camera.main.transform.position = new Vector3(
                    Mathf.Clamp(Camera.main.transform.position.x, -distanceMax, distanceMax),
                    Mathf.Clamp(Camera.main.transform.position.y, -distanceMax, distanceMax),
                    Mathf.Clamp(Camera.main.transform.position.z, -distanceMax, distanceMax));
            }
            // Runs on every enabled frame; with no scroll the axis reads 0 and the size is only
            // re-clamped.
            zoom(Input.GetAxis("Mouse ScrollWheel") * 2);
        }
        else if (followModelEnabled)
        {
            if (modelToFollow != null)
            {
                Vector3 pos = new Vector3(modelToFollow.transform.position.x, Camera.main.transform.position.y, modelToFollow.transform.position.z);
                // Stops once within 0.5 units; until then the Lerp at 2.5 × deltaTime closes a
                // fraction of the gap each frame and keeps the camera's height.
                if (System.Math.Abs(Vector3.Distance(Camera.main.transform.position, pos)) > 0.5f)
                {
                    this.GetComponent<Camera>().transform.position = Vector3.Lerp(Camera.main.transform.position, pos, 2.5f * Time.deltaTime);
                }
            }
        }
        else
        {




            if (Input.GetMouseButton(0))
            {
                // Edge scrolling is skipped while the pointer is over UI.
                if (!RuntimeGizmos.TransformGizmo.IsPointerOverUIObject())
                {
                    screenWidth = Screen.width;
                    screenHeight = Screen.height;

                    float mouseX = Input.mousePosition.x;
                    float mouseY = Input.mousePosition.y;

                    // With the default 0.05, a 1920-pixel-wide screen has a 96-pixel band on each
                    // side.
                    float borderWidth = screenWidth * borderPercentage;
                    float borderHeight = screenHeight * borderPercentage;

                    bool leftBorder = mouseX < borderWidth;
                    bool rightBorder = mouseX > screenWidth - borderWidth;
                    bool topBorder = mouseY > screenHeight - borderHeight;
                    bool bottomBorder = mouseY < borderHeight;

                    // Estas variables determinarán la intensidad del movimiento de la cámara
                    float intensity = 1f;
                    Vector3 movement = Vector3.zero;

                    // Directions add, so a corner moves diagonally, but intensity keeps only the
                    // last matching border's value. It grows from 0 at the band's inner edge to 1
                    // at the screen edge, e.g. mouseX 24 on the left gives 1 − 24/96 = 0.75.
                    if (leftBorder)
                    {
                        movement += Vector3.left;
                        intensity = 1 - (mouseX / borderWidth);
                    }
                    if (rightBorder)
                    {
                        movement += Vector3.right;
                        intensity = (mouseX - (screenWidth - borderWidth)) / borderWidth;
                    }
                    if (topBorder)
                    {
                        movement += Vector3.forward;
                        intensity = (mouseY - (screenHeight - borderHeight)) / borderHeight;
                    }
                    if (bottomBorder)
                    {
                        movement += Vector3.back;
                        intensity = 1 - (mouseY / borderHeight);
                    }

                    // Movimiento suavizado
                    Vector3 targetPosition = transform.position + movement.normalized * cameraSpeed * Time.deltaTime * 30 * intensity;
                    // Outside the bands movement stays zero, so the target equals the current
                    // position and the camera holds still.
                    transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * cameraSpeed);
                }
            }
        }
    }

    public void enablePanZoom(bool enable)
    {
        panZoomEnabled = enable;
    }

    void zoom(float increment)
    {
        // Reads Camera.main's size but writes this GameObject's camera; the two are the same when
        // the script sits on the main camera.
        GetComponent<Camera>().orthographicSize = Mathf.Clamp(Camera.main.orthographicSize - increment, zoomOutMin, zoomOutMax);

        if (uiCamera != null)
            uiCamera.orthographicSize = GetComponent<Camera>().orthographicSize;
    }
}
