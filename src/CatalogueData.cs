/*
 * Serializable data classes for the catalogue's navigation entries, products, materials, quote
 * lines and model configurations. ListaNavegacion and ListaElementos wrap lists under the keys
 * navegacion and items, and their constructors create those lists so a new wrapper starts empty
 * rather than null. Elemento3d mixes the catalogue's own fields with scene state: the transform
 * values, the related GameObject and the materials applied to it, keyed by string. The types hold
 * data only and need no call order.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

[Serializable]
public class Navegacion
{
    public int id;
    public int empresa_id;
    public int id_padre;
    public string nombre;
    public string accion;
    public string ref1;
    public string ref2;
    public string ref3;
}

[Serializable]
public class ListaNavegacion
{
    public System.Collections.Generic.List<Navegacion> navegacion;

    public ListaNavegacion()
    {
        navegacion = new System.Collections.Generic.List<Navegacion>();
    }
}

/// <summary>
/// The catalogue's products as the backend sends them in its "items" list.
/// </summary>
[Serializable]
public class ListaElementos
{
    public System.Collections.Generic.List<Elemento3d> items;

    public ListaElementos()
    {
        items = new System.Collections.Generic.List<Elemento3d>();
    }
}

[Serializable]
public class Elemento3d
{
    public string id;
    public string referencia;
    public string nombre;
    public string categoria;
    public string categoria_id;
    public string subcategoria;
    public string link_imagen;
    public float largo, ancho, alto;
    public System.Collections.Generic.List<Material_Item> materiales;
    public System.Collections.Generic.Dictionary<string, Material_Item> appliedmateriales;
    public string appliedmaterialsjson;
    public string link_assets;
    public string link_assets_mat;
    public string link_assets_alt;
    public float precio;
    public string config;
    public int id_empresa;
    public int activa;

    public bool isLocked;
    public bool isGroup;

    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;
    public GameObject relatedObject;
    /// <summary>
    /// Starts as the text of an empty JSON object rather than null.
    /// </summary>
    public string parameters = "{}";
    public string descripcion =  "";

    /// <summary>
    /// Only appliedmateriales is created here, so materiales stays null after this constructor,
    /// unlike the one taking an id.
    /// </summary>
    public Elemento3d()
    {
        appliedmateriales = new System.Collections.Generic.Dictionary<string, Material_Item>();
    }

    /// <summary>
    /// Creates both material collections, so code that builds an item by id can add to them at
    /// once.
    /// </summary>
    public Elemento3d(string id)
    {
        this.id = id;
        materiales = new System.Collections.Generic.List<Material_Item>();
        appliedmateriales = new System.Collections.Generic.Dictionary<string, Material_Item>();
    }

    /// <summary>
    /// A plain substring test on link_assets: "mesa.glb" gives true, a null link gives false, and
    /// any other link containing "glb" anywhere also gives true.
    /// </summary>
    public bool isGlb()
    {
        if(link_assets == null)
        {
            return false;
        }

        if (link_assets.Contains("glb"))
        {
            return true;
        }
        
        return false;
    }
}

[Serializable]
public class QuoteElement3d
{
    public string id;
    public int cant;
    public string material;
    public string parameters;
    public string info;

    public System.Collections.Generic.Dictionary<string, Material_Item> appliedMaterials;
}

[Serializable]
public class Material_Item
{
    public string id;
    public string referencia;
    public string empresa_id;
    public string nombre;
    public string miniatura_url;
    public string image_url;
    public double valor;
    public string tag;
    public string aplicacion;
}

[Serializable]
public class ModelConfig
{
    public string key;
    public string name;
    public System.Collections.Generic.List<GameObject> objects;
    public bool status;
    public ModelController elemento;
}
