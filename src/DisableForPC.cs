/*
 * Deactivates its own GameObject when Unity first starts this component.
 */
using UnityEngine;

public class DisableForPC : MonoBehaviour
{
    private void Start()
    {
        // Inactive objects stop receiving Update calls.
        this.gameObject.SetActive(false);
    }
}
