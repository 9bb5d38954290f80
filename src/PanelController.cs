/*
 * Lets UI events show any panel passed in by activating it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelController : MonoBehaviour
{

    public void openPanel(GameObject panel)
    {
        panel.SetActive(true);
    }
}
