using UnityEngine;

public class PanelUIHidder : MonoBehaviour
{
    private bool open = false;

    /// <summary>
    /// Switches between fixed x anchors, 19 shown and -470 hidden; open starts false whatever the
    /// placed position, so the first call opens.
    /// </summary>
    public void openClose(){
        RectTransform transform = GetComponent<RectTransform>();
        if (!open){
            transform.anchoredPosition = new Vector2(19f,transform.anchoredPosition.y);
            open = true;
        }else{
            transform.anchoredPosition = new Vector2(-470f,transform.anchoredPosition.y);
            open = false;
        }

    }
    // Start is called before the first frame update
    void Start()
    {

            
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
