using UnityEngine;

public class CloneGroupController : MonoBehaviour
{
    public int rows;
    public int cols;
    public GameObject mainModel;
    public float distRow = 2f;
    public float distCol = 2f;

    public void addRows(int addrow)
    {
        rows = rows + addrow;
        paintModels();
    }

    public void addCols(int addcol)
    {
        cols = cols + addcol;
        paintModels();
    }

    /// <summary>
    /// Rebuilds the row from scratch. Every child except mainModel is destroyed, then |rows| copies
    /// are placed along x, each distRow apart.
    /// </summary>
    public void paintModels()
    {
        foreach (Transform child in transform)
        {
            if (child.gameObject != mainModel)
            {
                Destroy(child.gameObject);
            }
        }
        
        for (int r = 1; r <= Mathf.Abs(rows); r++)
        {
            GameObject go = Instantiate(mainModel.gameObject, transform);
            go.transform.position = mainModel.transform.position;
            go.name = mainModel.name;
            // rows / |rows| is integer division, giving +1 or -1. For example, rows = -3 with
            // distRow 2 gives x offsets -2, -4 and -6. When rows is 0 the loop never runs.
            go.transform.position = new Vector3(
                go.transform.position.x + r * distRow * (rows / Mathf.Abs(rows)),
                go.transform.position.y,
                go.transform.position.z
            );
        }
    }
}
