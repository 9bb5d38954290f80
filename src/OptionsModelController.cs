/*
 * Holds inspector references to an options panel's title, item template and buttons, with no
 * behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsModelController : MonoBehaviour
{

    public Text titulo;
    public GameObject itemOption;
    public GameObject buttonLocate;
    public GameObject buttonLocate2;
    public GameObject buttonLocate3;

    public GameObject buttonWalls;

    public GameObject buttonMaterials;

}
