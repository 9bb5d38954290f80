/*
 * When clicked, logs the names of the linked measure and node.
 */
using UnityEngine;

public class profileSelector : MonoBehaviour
{
    public NodeController node;

    public MeasureController measure;
    private void OnMouseDown() {

        Debug.Log("Clicked on measure "+measure.name+" of node "+node.name);

        

        
    }
}
