/*
 * Resizes a panel and sets up its grid every frame, in edit mode as well, based on screen
 * orientation and item count. Portrait with more than 4 items, or any layout with more than 15
 * items, gets a height of 420 or 400 and a fixed number of columns for the width. Everything else
 * gets a single row 230 high.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class materialGUIController : MonoBehaviour
{
    public GridLayoutGroup grid;
    public GameObject content;
    void Update()
    {

        if (Screen.width < Screen.height && content.transform.childCount > 4)
        {

            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 420);

            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            float width = GetComponent<RectTransform>().rect.width - 10;
            //item widht : 80 + 60 = 140
            int newSize = (int)width/140;
            grid.constraintCount = newSize;

        }
        else
        {

            if (content.transform.childCount > 15)
            {
                GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 400);
                grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                float width = GetComponent<RectTransform>().rect.width - 10;
                //item widht : 80 + 60 = 140
                int newSize = (int)width / 140;
                grid.constraintCount = newSize;

            }
            else
            {
                GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 230);
                grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                grid.constraintCount = 1;

            }
        }
    }
}
