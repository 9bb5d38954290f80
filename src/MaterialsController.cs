/*
 * Fills a menu with one button per material in items, cloned from a template, and turns camera
 * control off while the component is enabled. Each button's thumbnail is fetched by a coroutine
 * that MainController provides.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;

public class MaterialsController : MonoBehaviour
{
    public Elemento3d model;
    public GameObject menuPhotoItem;
    public MainController main;
    public Camera3DController camControll;
    private List<GameObject> photoButtons = new List<GameObject>();
    public List<Material_Item> items = new List<Material_Item>();

    void Start()
    {
    }

    /// <summary>
    /// Paired with OnDisable, which turns camera control back on when the menu is hidden.
    /// </summary>
    public void OnEnable()
    {
        camControll.setEnabled(false);
    }

    public void OnDisable()
    {
        camControll.setEnabled(true);
    }

    public void cargarMenuFotos(string categoria)
    {
        // Old buttons are destroyed first so that repeated calls do not pile up duplicates.
        foreach (GameObject e in photoButtons)
        {
            Destroy(e);
        }

        photoButtons.Clear();

        foreach (Material_Item item in items)
        {
            // The clone shares the template's parent, and the template is never in photoButtons,
            // so it is never destroyed here.
            GameObject btn = Instantiate(menuPhotoItem, menuPhotoItem.transform.parent);
            btn.name = item.id;
            btn.SetActive(true);

            btn.GetComponentInChildren<Text>().text = item.nombre.ToUpper();

            // The thumbnail goes into the Image on the clone's fourth child, so the template needs
            // at least four children.
            StartCoroutine(main.loadImageFromUrl(item.miniatura_url, btn.transform.GetChild(3).GetComponent<Image>(), "producto" + item.id));

            btn.tag = "btn_dynamic";
            photoButtons.Add(btn);
        }
    }
}
