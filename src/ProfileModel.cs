/*
 * Holds the section properties of one profile, a name and a model id, all set by the constructor
 * and writable afterward, with no behavior of its own.
 */
using UnityEngine;

public class ProfileModel {
    
    public ProfileModel(float area, float zxx, float zyy, string name, float ixx, float iyy, float peso, int fy, int modelId) {
        Area = area;
        Zxx = zxx;
        Zyy = zyy;
        Name = name;
        Ixx = ixx;
        Iyy = iyy;
        Peso = peso;
        Fy = fy;
        ModelId = modelId;
    }

    public float Area { get; set; }
    public float Zxx { get; set; }
    public float Zyy { get; set; }
    public string Name { get; set; }
    public float Ixx { get; set; }
    public float Iyy { get; set; }
    public float Peso { get; set; }
    public int Fy { get; set; }
    public int ModelId { get; set; }

}
