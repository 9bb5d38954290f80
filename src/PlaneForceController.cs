using System.Collections.Generic;
using UnityEngine;

public class PlaneForceController : MonoBehaviour
{

    public List<Transform> nodes;
    public float load;
    public StructureController structurecontroller;

    public enum loadType
    {
        Uniform,
        OnlyX,
        OnlyY
    }
    public loadType loadtype;

    /// <summary>
    /// Builds a mesh on this object from the nodes in list order, and that order must trace the
    /// polygon outline.
    /// </summary>
    public void CreatePlane() {
        if (nodes.Count < 3)
        {
            Debug.LogError("At least three nodes are required to create a plane.");
            return;
        }

        // Obtener los vértices del plano a partir de los nodos
        Vector3[] vertices = new Vector3[nodes.Count];
        for (int i = 0; i < nodes.Count; i++)
        {
            vertices[i] = nodes[i].position;
              // Vertices sit 0.1 units below their nodes.
              vertices[i].y = vertices[i].y - 0.1f;
        }

        // Calcular la normal del plano a partir de los vértices
        Vector3 normal = Vector3.Cross(vertices[1] - vertices[0], vertices[2] - vertices[0]).normalized;

        // Si la normal apunta hacia abajo, invertirla para que quede hacia arriba
        if (normal.y < 0)
        {
            // Flipped so the normal points up. The first three nodes must not be collinear, or the
            // normal is zero.
            normal *= -1;
        }

        // Crear el plano a partir de los vértices y la normal
        Mesh mesh = new Mesh();
        // Vertex i is node i, so the triangle indices from TriangulatePolygon refer to these
        // vertices.
        mesh.vertices = vertices;

        // Configurar la normal del plano
        Vector3[] desiredNormals = new Vector3[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            desiredNormals[i] = normal;
        }
        mesh.normals = desiredNormals;
        mesh.vertices = vertices;
        // Calcular la triangulación del plano
        int[] triangles = TriangulatePolygon(nodes);

        // Configurar los índices de los triángulos del plano
        mesh.triangles = triangles;

        // Calcular los UVs del plano
        mesh.RecalculateNormals();


        Vector2[] uvs = CalculateUVs(mesh.vertices);
        mesh.uv = uvs;

        // Crear el objeto para el plano
        GameObject planeObject = gameObject;
        // Vertices are in world coordinates, so the object is reset to the origin with identity
        // rotation for them to land on the nodes.
        planeObject.transform.position = Vector3.zero;
        planeObject.transform.rotation = Quaternion.identity;

        // Agregar componentes MeshFilter y MeshRenderer al objeto del plano
        planeObject.AddComponent<MeshFilter>().mesh = mesh;
        planeObject.AddComponent<MeshRenderer>();
        // Added after the mesh so the box fits it, and this collider is what lets OnMouseDown
        // fire.
        planeObject.AddComponent<BoxCollider>();
        // Needs the MeshRenderer added above.
        setMaterialLoad();
    }

    public void OnMouseDown() {
        // Each click cycles Uniform, OnlyX, OnlyY and back to Uniform.
        loadtype = GetNextEnumValue(loadtype);
        setMaterialLoad();
    }

    /// <summary>
    /// Wraps with modulo over the enum count, so the values must run 0, 1, 2 without gaps.
    /// </summary>
    public loadType GetNextEnumValue(loadType currentValue)
    {
        // Obtén el índice del siguiente elemento del enum
        int nextIndex = ((int)currentValue + 1) % System.Enum.GetValues(typeof(loadType)).Length;

        // Convierte el índice a un elemento del enum
       return (loadType)nextIndex;
       
    }
    /// <summary>
    /// Loads the material for the current load type from Resources with Uniform as the default, and
    /// recalculates the structure's profiles on every change.
    /// </summary>
    public void setMaterialLoad() {
        GameObject planeObject = gameObject;
        Material mt=Resources.Load<Material>("Prefabs/Structure/PlaneForce");
        if (loadtype==loadType.Uniform)
        {
            mt = Resources.Load<Material>("Prefabs/Structure/PlaneForce");
        }
        if (loadtype == loadType.OnlyX)
        {
            mt = Resources.Load<Material>("Prefabs/Structure/PlaneForceX");
        }
        if (loadtype == loadType.OnlyY)
        {
            mt = Resources.Load<Material>("Prefabs/Structure/PlaneForceY");
        }
        planeObject.GetComponent<MeshRenderer>().material=mt;
    
        structurecontroller.calculateProfiles();
    }

    // Función para calcular los UVs del plano
    private Vector2[] CalculateUVs(Vector3[] vertices)
    {
        // Obtener los límites del plano
        float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
        // Planar mapping over the x/z bounding rectangle: with x from 2 to 6, a vertex at 3 gets u
        // = 0.25. If all x are equal, u is 0.
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 vertex = vertices[i];
            if (vertex.x < minX) minX = vertex.x;
            if (vertex.x > maxX) maxX = vertex.x;
            if (vertex.z < minZ) minZ = vertex.z;
            if (vertex.z > maxZ) maxZ = vertex.z;
        }

        // Calcular los UVs en función de los límites del plano
        Vector2[] uvs = new Vector2[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 vertex = vertices[i];
            float u = Mathf.InverseLerp(minX, maxX, vertex.x);
            float v = Mathf.InverseLerp(minZ, maxZ, vertex.z);
            uvs[i] = new Vector2(u, v);
        }

        return uvs;
    }



    /// <summary>
    /// Ear clipping on the x/z projection of the nodes, emitting node indices. Each ear removes one
    /// index, and n nodes give n - 2 triangles; a pass that finds no ear moves on, and an ear turns
    /// up within one round of the remaining nodes, so n * n passes are enough.
    /// </summary>
    private int[] TriangulatePolygon(List<Transform> nodes)
    {
        List<int> triangles = new List<int>();
        int n = nodes.Count;

        // Crear una lista para realizar un seguimiento de los índices de vértices no analizados
        List<int> indices = new List<int>();
        for (int i = 0; i < n; i++)
        {
            indices.Add(i);
        }

        // Algoritmo de recorte de puntas de oreja
        int currentIndex = 0;
        for (int i = 0; indices.Count > 2 && i < n * n; i++)
        {
            // Encontrar los vecinos del punto actual
            int prevIndex = (currentIndex - 1 + indices.Count) % indices.Count;
            int nextIndex = (currentIndex + 1) % indices.Count;

            int prevVertex = indices[prevIndex];
            int currentVertex = indices[currentIndex];
            int nextVertex = indices[nextIndex];

            // Comprueba si el punto actual es una punta de oreja
            if (IsEarTip(indices, currentIndex, nodes))
            {
                // Winding follows the node order.
                triangles.Add(prevVertex);
                triangles.Add(currentVertex);
                triangles.Add(nextVertex);

                // Eliminar el punto actual de los vértices no analizados
                indices.RemoveAt(currentIndex);
                currentIndex = currentIndex % indices.Count;
            }
            else
            {
                // Mover al siguiente punto
                currentIndex = (currentIndex + 1) % indices.Count;
            }
        }

        return triangles.ToArray();
    }

    /// <summary>
    /// An ear is a convex vertex, one that turns the way the outline winds (the sign of its area),
    /// whose triangle with its two neighbours holds no other remaining vertex.
    /// </summary>
    private bool IsEarTip(List<int> indices, int currentIndex, List<Transform> nodes)
    {
        int n = indices.Count;

        int prevIndex = (currentIndex - 1 + n) % n;
        int nextIndex = (currentIndex + 1) % n;

        int prevVertex = indices[prevIndex];
        int currentVertex = indices[currentIndex];
        int nextVertex = indices[nextIndex];

        Vector2 prevPoint = new Vector2(nodes[prevVertex].position.x, nodes[prevVertex].position.z);
        Vector2 currentPoint = new Vector2(nodes[currentVertex].position.x, nodes[currentVertex].position.z);
        Vector2 nextPoint = new Vector2(nodes[nextVertex].position.x, nodes[nextVertex].position.z);

        float area = 0;
        for (int i = 0; i < n; i++)
        {
            Vector3 a = nodes[indices[i]].position, b = nodes[indices[(i + 1) % n]].position;
            area += a.x * b.z - b.x * a.z;
        }
        // Una esquina reflexa no es punta de oreja
        if (Sign(currentPoint, nextPoint, prevPoint) * area < 0)
        {
            return false;
        }

        for (int i = 0; i < n; i++)
        {
            if (i != prevIndex && i != currentIndex && i != nextIndex)
            {
                int vertex = indices[i];
                Vector2 point = new Vector2(nodes[vertex].position.x, nodes[vertex].position.z);

                if (IsPointInsideTriangle(point, prevPoint, currentPoint, nextPoint))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Inside when the three signs don't mix. Zero counts with either sign, so points on an edge or
    /// corner return true, in either winding.
    /// </summary>
    private bool IsPointInsideTriangle(Vector2 point, Vector2 v0, Vector2 v1, Vector2 v2)
    {
        float d1 = Sign(point, v0, v1);
        float d2 = Sign(point, v1, v2);
        float d3 = Sign(point, v2, v0);

        bool hasNeg = (d1 < 0) || (d2 < 0) || (d3 < 0);
        bool hasPos = (d1 > 0) || (d2 > 0) || (d3 > 0);

        return !(hasNeg && hasPos);
    }

    private float Sign(Vector2 p1, Vector2 p2, Vector2 p3)
    {
        // Cross product of p1 - p3 and p2 - p3, whose sign gives p1's side of the line p3-p2. For
        // p1 (0,1), p2 (1,0), p3 (0,0) it is -1.
        return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
    }
}
