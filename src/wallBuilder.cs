using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class wallBuilder : MonoBehaviour
{
    public GameObject camera3d;
    public GameObject buttonWall;
    public GameObject model;
    public List<Elemento3d> walls;
    public List<Transform> locations;
    public int pos;
    public GameObject arrow;
    public GameObject main;

    //Lista para guardar los transform.
    public List<Transform> connectedTransforms;
    public Transform referenceTransform;

    public bool backToTop = true;

    /// <summary>
    /// Walks up the hierarchy recursively and returns the nearest ancestor, excluding child itself,
    /// that has a ModelController. Returns null at the root.
    /// </summary>
    Transform getModelControllerParent(Transform child)
    {
        // Obtenemos el padre del objeto
        Transform parent = child.transform.parent;

        // Comprobamos si hay un padre
        if (parent != null)
        {
            // Comprobamos si el padre tiene el script
            if (parent.GetComponent<ModelController>() != null)
            {
                return parent; // Devolvemos el padre con el script
            }
            else
            {
                // Comprobamos los padres de ese objeto
                return getModelControllerParent(parent);
            }
        }
        return null;

    }

    // Method to change the model
    public void initialize(GameObject model, List<Elemento3d> walls)
    {
        this.model = model;
        this.walls = walls;

        // Clear existing button list
        locations.Clear();

        Debug.Log("INITIALIZING WALLS");

            List<Transform> objects = new List<Transform>(model.GetComponentsInChildren<Transform>());

            // Iterates backwards so that RemoveAt does not shift the items still to be checked.
            for (int i = objects.Count - 1; i >= 0; i--)
            {
                // Keeps only transforms named 7, 8, 10, 15 or 20, or those tagged
                // localizador_elemento. The name later selects walls whose ancho matches it as
                // text.
                if (objects[i].name != "7" && 
                    objects[i].name != "8" && 
                    objects[i].name != "10" && 
                    objects[i].name != "15" && 
                    objects[i].name != "20" && 
                    !objects[i].CompareTag("localizador_elemento"))
                {
                    objects.RemoveAt(i);
                }
            }

        locations = SortTransformsClockwise(objects);

        List<ModelConfig> modelConfigs = model.GetComponent<ModelController>().modelConfigs;

        // k follows the sorted order, so WALLk keys are renumbered whenever the anchor order
        // changes.
        int k = 0;
        foreach (Transform t in locations)
        {
            ModelConfig mc = new ModelConfig();
            mc.key = "WALL" + k.ToString();
            mc.objects = new List<GameObject>();
            mc.objects.Add(t.gameObject);

            // An existing WALLk entry is replaced but keeps its elemento, so a product already
            // chosen survives a re-initialize while its anchor object is refreshed.
            ModelConfig modelConfig = modelConfigs.Find(e => e.key == mc.key);

            if (modelConfig != null)
            {
                int index = modelConfigs.IndexOf(modelConfig);
                mc.elemento = modelConfig.elemento;
                modelConfigs[index] = mc;
            }
            else
            {
                modelConfigs.Add(mc);
            }

            k++;
         }
        // If arrow is null, create it
        if (arrow == null)
        {
            arrow = Instantiate(Resources.Load("Prefabs/Anchor/arrowBaseWall")) as GameObject;
            arrow.transform.parent = model.transform.parent;
            // Parks the arrow far off-screen until searchNextPosition places it on an anchor.
            arrow.transform.position = new Vector3(-1000, -1000, -1000);
        }

    }

    public void originalCamera()
    {
       // When exiting, the top view is restored unless the 3D camera was active when this was
       // called.
       backToTop = !camera3d.activeSelf;
    }


    public List<Transform> SortTransformsClockwise(List<Transform> points)
    {

        // Calculate the center point
        Transform center = GetCenterPoint(points);

        // Sorts by the angle around the centroid in the XZ plane, which runs from -π to π, so the
        // order is counter-clockwise seen from above despite the method name. Points at the same
        // angle are ordered nearest first.
        List<Transform> sortedPoints = points.OrderBy(p => Mathf.Atan2(p.position.z - center.position.z, p.position.x - center.position.x))  // Sort by angle
                                             .ThenBy(p => Vector3.Distance(p.position, center.position))  // Sort by distance from the center
                                             .ToList();

        foreach (Transform transform in sortedPoints)
        {
            // Overwrites each anchor's rotation in the scene itself, so calling this again on the
            // same transforms keeps the rotation it already set.
            transform.rotation = CalculateRotationToLookAtCenterAndSnapTo90Degrees(center.position, transform.position, transform.rotation);
        }

        Destroy(center.gameObject);
        return sortedPoints;
    }

    // Método para calcular la rotación para que el objeto mire hacia el centro, con ajuste a múltiplos de 90 grados
    public Quaternion CalculateRotationToLookAtCenterAndSnapTo90Degrees(Vector3 center, Vector3 point, Quaternion originalRotation)
    {
        // Calculamos la rotación para mirar hacia el centro
        Quaternion lookRotation = Quaternion.LookRotation(center - point, Vector3.up);

        // Obtenemos los ángulos de rotación en Y
        Vector3 euler = lookRotation.eulerAngles;

        // Ajustamos la rotación en Y para que sea múltiplo de 90 grados
        euler.y = Mathf.Round(euler.y / 90f) * 90f;  // Redondeamos a múltiplos de 90

        // Si la diferencia entre la rotación original y la nueva es mayor que 100 grados, devolvemos la nueva
        Quaternion newRotation = Quaternion.Euler(euler);
        // Keeps the authored rotation unless the snapped one differs by more than 100 degrees. For
        // example, an anchor already facing 90 degrees away from its snapped direction keeps its
        // own rotation.
        if (Quaternion.Angle(originalRotation, newRotation) > 100f)
        {
            return newRotation;
        }
        else
        {
            // De lo contrario, devolvemos la rotación original
            return originalRotation;
        }
    }

    /// <summary>
    /// Returns a new "CenterPoint" GameObject on every call; SortTransformsClockwise destroys it
    /// once sorted. An empty list divides the zero vector by 0, which gives a NaN position.
    /// </summary>
    public Transform GetCenterPoint(List<Transform> points)
    {
        Vector3 centerPosition = Vector3.zero;

        foreach (Transform point in points)
        {
            centerPosition += point.position;
        }

        // Calculating the average (mean position) for the center point
        centerPosition /= points.Count;

        // Creating a temporary GameObject at the calculated center position
        GameObject centerPointObject = new GameObject("CenterPoint");
        centerPointObject.transform.position = centerPosition;  // Set the position to the center

        return centerPointObject.transform;
    }


    public void exitWallBuilder()
    {
        main.GetComponent<MainController>().locateOnce = true;
        // Resets the pending location so the next placement does not reuse this anchor.
        main.GetComponent<MainController>().locations = new ModelConfig();
        Destroy(arrow);
        camera3d.GetComponent<Camera3DController>().cameraEnabled = true;
        if(backToTop)
        {
            main.GetComponent<MainController>().cameraController.switchCameraState("top");
        }
        else
        {
            main.GetComponent<MainController>().cameraController.switchCameraState("cam3d");
        }
        this.gameObject.SetActive(false);
    }


    public void searchNextPosition(int add)
    {
        // Disable camera3d
        camera3d.GetComponent<Camera3DController>().cameraEnabled = false;

        pos += add;

        // Wraps in both directions, so stepping from the first anchor with -1 goes to the last.
        // With an empty locations list, pos becomes 0 and the index below throws.
        if (pos < 0)
        {
            pos = locations.Count - 1;
        }

        if (pos >= locations.Count)
        {
            pos = 0;
        }

        GameObject elemento = locations[pos].gameObject;

        Debug.Log(elemento.name);
        Debug.Log(pos);

        arrow.transform.position = elemento.transform.position;
        arrow.transform.rotation = elemento.transform.rotation;
        // The anchor faces the centre and the arrow is turned to face the opposite way.
        arrow.transform.Rotate(new Vector3(0, 1, 0), 180);

        // Compares ancho as a string with the anchor name, so 10 matches "10" but 10.0 written
        // differently would not.
        var filterWalls = walls.FindAll(n => n.ancho.ToString() == elemento.name);
        
        camera3d.GetComponent<NavigateToPoint>().lookAtObject = elemento;

        // Buttons from the previous anchor are destroyed before the new set is built, so only
        // walls for the current anchor are shown.
        foreach (GameObject button in wallButtons)
        {
            Destroy(button);
        }

        wallButtons.Clear();

        foreach (Elemento3d wall in filterWalls)
        {
            GameObject button = Instantiate(buttonWall);
            button.SetActive(true);
            button.name = wall.nombre;
            button.GetComponentInChildren<Text>().text = wall.nombre.ToUpper();
            button.tag = "btn_dynamic";
            button.transform.parent = buttonWall.transform.parent;
            button.transform.localScale = Vector3.one;

            List<ModelConfig> modelConfigs = model.GetComponent<ModelController>().modelConfigs;

            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                 // Looks up the config when clicked rather than when the button is built, finding
                 // the WALLk entry whose objects hold this anchor.
                 main.GetComponent<MainController>().cargarProductoDesdeUrl(wall, modelConfigs.Find(e => e.objects.Contains(elemento)));
            });
            wallButtons.Add(button);
        }
    }

    // Create wallButtons list
    List<GameObject> wallButtons = new List<GameObject>();
}
