/*
 * Models one structural member between a start and an end node. It holds the members joined at
 * each end, posts, planes and analysis values. paintProfile places and stretches the mesh between
 * the nodes. setProfile chooses which section child is visible, and setColorProfile tints it.
 * Equality and hashing use only the node pair, so two components over the same nodes count as one.
 */
using System.Collections.Generic;
using UnityEngine;

public class StructureProfile : MonoBehaviour
{
    public enum direction
    {
        x,
        z,
        post,
        none

    }

    public float load;


    public NodeController start;
    public NodeController end;

    public List<PlaneForceController> planes;
    public List<StructureProfile> startProfiles;
    public List<StructureProfile> endProfiles;

    public StructureProfile startPost;
    public StructureProfile endPost;
    public MeasureController measure;
    public GameObject profile;
    public string profileName;
    public string profileID;

    public float SSIx;
    public float SSIy;
    public float SSIt;
    public float Wy;
    public float Alimit;
    public float AuDl;
    public float Ise1;

    public float react;
    public string check;

    public float velViento;

    public  float supportingLength;

    public direction profileDirection;

    public StructureProfile()
    {
        // Only planes starts as an empty list here.
        planes = new List<PlaneForceController>();
    }

    public float getLenght()
    {
        // Straight-line distance between the two nodes.
        return Vector3.Distance(start.transform.position, end.transform.position); 
    }

    /// <summary>
    /// Averages the lengths of all members joined at either end, caching the result: lengths 3 and
    /// 5 at the start and 4 at the end give 12 / 3 = 4. With no joined members it returns 1.
    /// </summary>
    public float getSupportingLenght()
    {
        float total = 0;
        int count = 0;
        foreach (StructureProfile joint in startProfiles)
        {
            count++;
            total = total + Vector3.Distance(joint.start.transform.position, joint.end.transform.position);
        }


        foreach (StructureProfile joint in endProfiles)
        {
            count++;
            total = total + Vector3.Distance(joint.start.transform.position, joint.end.transform.position);
        }

        if (count == 0)
        {
            supportingLength = 1;
            return 1;
        }
        supportingLength =  total / count;
        return total/count;

        
    }

    public void paintProfile()
    {
        if (start != null && end != null)
        {

            profile.transform.position = start.transform.position;
            Vector3 _direction = (start.transform.position - end.transform.position).normalized;
            float distance = Vector3.Distance(start.transform.position, end.transform.position);

            // The x scale is the length, so painting again after a move keeps it at the node distance.
            profile.transform.localScale = new Vector3(distance, profile.transform.localScale.y, profile.transform.localScale.z);

            // LookRotation aligns z with the node line, and the -90 degree turn about y puts the
            // mesh's x axis there, matching the x scale.
            Quaternion _lookRotation = Quaternion.LookRotation(_direction);
            Quaternion rotationOffset = Quaternion.Euler(0, -90, 0);
            profile.transform.rotation =_lookRotation*rotationOffset;

            

        }
    }

    public void setColorProfile(Color color)
    {
        foreach (MeshRenderer rend in profile.GetComponentsInChildren<MeshRenderer>())
        {
            // Each renderer gets its own copy of its shared material once, on first use of material,
            // so other objects using that material keep their colour and recolouring makes no new one.
            Material mat = rend.material;
            mat.color = color;
            rend.material = mat;
        }
    }

    /// <summary>
    /// Shows only the child with the given name, by scaling the others to zero, and sets it that
    /// size's offset below the profile's axis.
    /// </summary>
    public void setProfile(string name, bool adjustPosition = true)
    {
        foreach (Transform child in profile.transform)
        {
            // A name that matches no case keeps this default, the same as the 6x6 value.
            float adjust = 0.0677205f;

            if (child.name == name)
            {
                switch (name)
                {
                    case "6x6":
                        adjust = 0.0677205f;
                        break;

                    case "6x8":
                        adjust = 0.09020371f;
                        break;

                    case "6x10":
                        adjust = 0.11268692f;
                        break;

                    case "6x12":
                        adjust = 0.135441f;
                        break;

                }
                // With adjustPosition false, the chosen child sits at y 0.
                if (!adjustPosition)
                {
                    adjust = 0;
                }

                child.transform.localScale = Vector3.one;
                // Sets y to the offset, so repeated calls leave the child at the same height.
                child.transform.localPosition = new Vector3(child.transform.localPosition.x, -adjust, child.transform.localPosition.z);
            }
            else
            {
                child.transform.localScale = Vector3.zero;
            }
            
        }
    }

    /// <summary>
    /// Two components are equal when they reference the same start and end nodes.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }
        return ((obj as StructureProfile).start == start && (obj as StructureProfile).end == end);
    }

    public override int GetHashCode()
    {
        // Hashes the same node pair that Equals compares, so equal profiles give equal hashes.
        return System.Tuple.Create(start, end).GetHashCode();
    }

}
