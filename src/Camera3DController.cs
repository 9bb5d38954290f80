using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Orbit camera of the 3D, photo and catalogue views. While enabled (and cameraEnabled) dragging
/// with the left button turns it around its target and the wheel zooms between minDistance and
/// maxDistance. alpha, beta and radius hold the orbit (yaw, pitch in degrees and distance) once it
/// has been set by the user or by postionCamera; changePosition applies them on the next frame.
/// </summary>
public class Camera3DController : MonoBehaviour
{
    public Transform target;
    public Vector3 targetOffset;
    public float distance = 10f;
    public float minDistance = 2f;
    public float maxDistance = 60f;
    public float xSpeed = 200f;
    public float ySpeed = 200f;
    public float zoomRate = 40f;
    public float yMinLimit = 5f;
    public float yMaxLimit = 85f;
    public bool cameraEnabled = true;

    public float alpha;
    public float beta;
    public float radius;
    public bool changePosition;

    public Vector3 position;
    public Quaternion desiredRotation;
    float xDeg;
    float yDeg;
    float appliedDistance;

    /// <summary>
    /// The saved orbit as (alpha, beta, radius); zero while it has not been set.
    /// </summary>
    public Vector3 positionConfig
    {
        get { return new Vector3(alpha, beta, radius); }
    }

    void OnEnable()
    {
        if (target != null)
        {
            distance = Vector3.Distance(transform.position, target.position + targetOffset);
        }
        appliedDistance = distance;
        xDeg = transform.eulerAngles.y;
        yDeg = transform.eulerAngles.x;
    }

    public void setEnabled(bool enable)
    {
        cameraEnabled = enable;
    }

    public void postionCamera(float alpha, float beta, float radius)
    {
        this.alpha = alpha;
        this.beta = beta;
        this.radius = radius;
        changePosition = true;
    }

    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }
        bool moved = false;
        if (changePosition)
        {
            xDeg = alpha;
            yDeg = beta;
            distance = radius;
            changePosition = false;
            moved = true;
        }
        else if (cameraEnabled && !(EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()))
        {
            if (Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0))
            {
                xDeg += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
                yDeg -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
                moved = true;
            }
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll != 0)
            {
                distance -= scroll * Time.deltaTime * zoomRate * Mathf.Abs(distance);
                moved = true;
            }
            if (moved)
            {
                alpha = xDeg;
                beta = yDeg;
                radius = distance;
            }
        }
        // A distance set from outside (as setCameraDistance does) moves the camera at once.
        if (moved || distance < minDistance || distance != appliedDistance)
        {
            yDeg = Mathf.Clamp(yDeg, yMinLimit, yMaxLimit);
            distance = Mathf.Clamp(distance, minDistance, maxDistance);
            desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
            position = target.position + targetOffset - desiredRotation * Vector3.forward * distance;
            transform.rotation = desiredRotation;
            transform.position = position;
            appliedDistance = distance;
        }
    }
}
