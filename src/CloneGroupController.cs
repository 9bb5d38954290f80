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
    /// Rebuilds the grid from scratch. Every child except mainModel is destroyed, then copies are
    /// placed |rows| steps along x, each distRow apart, by |cols| steps along z, each distCol apart,
    /// with mainModel at one corner.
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
        
        for (int r = 0; r <= Mathf.Abs(rows); r++)
        for (int c = 0; c <= Mathf.Abs(cols); c++)
        {
            if (r == 0 && c == 0) continue;
            GameObject go = Instantiate(mainModel.gameObject, transform);
            go.transform.position = mainModel.transform.position;
            go.name = mainModel.name;
            // The sign of rows and cols gives the direction. For example, rows = -3 with distRow 2
            // gives x offsets -2, -4 and -6.
            go.transform.position = new Vector3(
                go.transform.position.x + r * distRow * Mathf.Sign(rows),
                go.transform.position.y,
                go.transform.position.z + c * distCol * Mathf.Sign(cols)
            );
        }
    }
}
