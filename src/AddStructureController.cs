/*
 * When this object is clicked, asks the linked node to clone itself in the configured direction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AddStructureController : MonoBehaviour
{
    public NodeController point;
    public String direction;
    private Vector3 touchStart;

   void OnMouseDown()
   {
        touchStart = Input.mousePosition;
        point.cloneNode(direction, 2, true);
    }
}
