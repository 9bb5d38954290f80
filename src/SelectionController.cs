/*
 * Adds scene models to the transform gizmo with a drag box. A left-button press starts a box when
 * the gizmo is in adding mode or Left Shift is held, and the gizmo is not being dragged. The press
 * also turns camera control off. While the drag lasts, OnGUI rebuilds selectionRect and draws it.
 * On release, LateUpdate turns control back on and tests every model under main.modelsGroup
 * against that stored rectangle.
 */
using UnityEngine;
using RuntimeGizmos;

public class SelectionController : MonoBehaviour
{
    private Vector2 startPos;
    private Rect selectionRect;
    private bool isSelecting = false;
    public CameraController cameraController;
    public MainController main;

    private void LateUpdate()
    {

        if (Input.GetMouseButtonDown(0))
        {

            TransformGizmo transformGizmo = cameraController.currentCamera.GetComponent<TransformGizmo>();

            if (transformGizmo != null)
            {
                // Decided anew on every press; a press that hits the gizmo never starts a box.
                isSelecting = (transformGizmo.isAdding || Input.GetKey(KeyCode.LeftShift)) && !transformGizmo.isGizmoUsed;
                startPos = Input.mousePosition;

                if (isSelecting)
                {
                    cameraController.controlSetEnabledWithGizmo(false, false);
                }
            }
        }

        // Only a drag that began as a selection ends one, so ordinary clicks leave camera control
        // alone.
        if (Input.GetMouseButtonUp(0) && isSelecting)
        {

            cameraController.controlSetEnable(true);

            CheckSelectionOverlap();
            isSelecting = false;
        }
    }

    private void OnGUI()
    {
        if (isSelecting)
        {

            Vector2 mousePos = Input.mousePosition;


            float dx = mousePos.x - startPos.x;
            // GUI y grows downward: with start (100, 300), mouse (50, 400) and height 600, dx is
            // -50, dy is -100 and the rect is (50, 200, 50, 100).
            float dy = startPos.y - mousePos.y;
            float x = startPos.x;
            float y = Screen.height - startPos.y;
            if (dx < 0)
            {
                x += dx;
            }
            if (dy < 0)
            {
                y += dy;
            }

            selectionRect = new Rect(x, y, Mathf.Abs(dx), Mathf.Abs(dy));

            // The box is drawn only once both sides exceed 0.1 pixel, but the rectangle is stored
            // either way.
            if (Mathf.Abs(dx) > 0.1 && Mathf.Abs(dy) > 0.1)
            {
                DrawSelectionBox(selectionRect);
            }
        }
    }

    private void CheckSelectionOverlap()
    {
        TransformGizmo transformGizmo = cameraController.currentCamera.GetComponent<TransformGizmo>();
        ModelController[] models = main.modelsGroup.GetComponentsInChildren<ModelController>();
        foreach (ModelController model in models)
        {
            // Only an object's pivot point is tested against the box, not its bounds. The box is
            // in GUI coordinates, so the screen point's y is flipped to a top-left origin.
            Vector3 screenPoint = Camera.main.WorldToScreenPoint(model.transform.position);
            if (selectionRect.Contains(new Vector2(screenPoint.x, Screen.height - screenPoint.y)))
            {
                Debug.Log(model.name);

                

                // Only models tagged Player join the gizmo's targets; others inside the box are
                // just logged.
                if (transformGizmo != null && model.transform.tag == "Player")
                {
                    transformGizmo.AddTarget(model.transform, false);
                }

            }
        }
    }

    private void DrawSelectionBox(Rect rect)
    {
        GUI.color = new Color(1, 1, 1, 0.4f);  
        GUIStyle boxStyle = GUI.skin.box;
        // Changes the skin's shared box style, which GUI.color then tints to 40% opacity.
        boxStyle.normal.background = Texture2D.whiteTexture;

        GUI.Box(rect, "", boxStyle); 
    }
}
