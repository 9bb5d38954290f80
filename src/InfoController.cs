using UnityEngine;
using UnityEngine.UI;

public class InfoController : MonoBehaviour
{
    public Text text;
    public GameObject models;
    public GameObject deletedModels;
    public int seats;

    // Start is called before the first frame update
    void Start()
    {
    }

    //Count the amount of chairs in the main screen and add it to a counter
    public void countChairs()
    {
        seats = 0;

        foreach (ModelController model in models.GetComponentsInChildren<ModelController>())
        {
            // Player models moved left of x -800 are parked under deletedModels and stop counting.
            if (model.transform.position.x < -800 && model.tag == "Player")
            {
                model.transform.parent = deletedModels.transform;
            }
            else if (model.elemento.categoria == "Chairs" && model.transform.position.x > -800 &&
                     model.transform.position.x < 800)
            {
                seats = seats + 1;
            }
        }

        // Parked models brought back to x -800 or beyond return to models and count on the next
        // call.
        foreach (ModelController model in deletedModels.GetComponentsInChildren<ModelController>())
        {
            if (model.transform.position.x >= -800 && model.tag == "Player")
            {
                model.transform.parent = models.transform;
            }
        }
    }

    //Check if the message received is more than 30 characters, cut it and show it
    public void setText(string msj)
    {
        if (msj.Length > 30)
        {
            // Keeps 29 characters plus "...", so the text is at most 32 characters long.
            msj = msj.Substring(0, 29) + "...";
        }

        text.text = msj;

        if (text.text == "")
        {
            // The panel is hidden on an empty message unless the seat count below shows it again.
            gameObject.SetActive(false);
        }

        // An empty message, or a seats message that doesn't mention a table, is replaced by the
        // seat count.
        if (text.text == "" || (text.text.Contains("seats") && !text.text.ToLower().Contains("table")))
        {
            if (Config.APP_NAME == "Zalvono")
            {
                text.text = seats.ToString() + " seats";
                gameObject.SetActive(true);
            }
        }
    }

    void LateUpdate()
    {
        //Refresh seats value with mouse up
        if (Input.GetMouseButtonUp(0) && Config.APP_NAME == "Zalvono")
        {
            countChairs();
        }
    }

    void FixedUpdate()
    {
        // While no message is shown, the count is refreshed on every physics step.
        if (Config.APP_NAME == "Zalvono" && text.text == "")
        {
            countChairs();
        }
    }
}
