/*
 * Holds a project identifier string on a scene object.
 */
using UnityEngine;

public class proyectData : MonoBehaviour
{
    public string projectId;
}
