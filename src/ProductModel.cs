/// <summary>
/// Serializable data holder with a single string id field.
/// </summary>
[System.Serializable]
public class ProductModel
{
    public string id;
}
