/*
 * Fetches a company's catalogue from the API, parses it into a product list and a navigation list,
 * and hands both to the MainController on the same GameObject. loadData builds the authorised
 * request and starts the connectAndGetData coroutine. The coroutine waits for the download and
 * reads the "data" object once per list type. It then hides the loading indicator whether or not
 * the request succeeded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Proyecto26;
using System;
using SimpleJSON;
using Newtonsoft.Json.Linq;

public class ModelLoadController : MonoBehaviour
{
    public Transform objectLocator;
    public ListaElementos main_product_list;
    public ListaNavegacion main_navigation_list;
    public LoadingController loadingController;
    /// <summary>
    /// Sends an authenticated GET for the company's app data with the token stored under
    /// "api_token"; connectAndGetData fills the catalogue lists from the answer.
    /// </summary>
    public void loadData(int company_id) {

        RequestHelper currentRequest = new RequestHelper
                    {
                        Uri = Config.API_URL + "/app_data/" + company_id,
                        Method = "GET",
                        Headers = new Dictionary<string, string>(){ { "Authorization", "Bearer " + PlayerPrefs.GetString("api_token") } },
                        EnableDebug = true

                    };
        // Passing null as the post data makes WWW send a GET, carrying the bearer header from the
        // helper.
        StartCoroutine(connectAndGetData(new WWW(currentRequest.Uri, null, currentRequest.Headers)));

    }

    private IEnumerator connectAndGetData(WWW www) 
    {
 
            // Yielding the WWW suspends the coroutine until the download finishes.
            yield return www; 
      
            if (www.error == null) 
            {
                Debug.Log("WWW Ok!: " + www.text);
            
            
            
            var internalJSON  = JSON.Parse(www.text);
                Debug.Log(internalJSON["data"]["items"]);

                Debug.Log(internalJSON["data"]["navegacion"]);
                // The same "data" JSON is read into each list type, and JsonUtility fills only the
                // fields each class declares, so items and navegacion both come from one payload.
                main_product_list = JsonUtility.FromJson<ListaElementos>("" + internalJSON["data"]);
                main_navigation_list = JsonUtility.FromJson<ListaNavegacion>("" + internalJSON["data"]);
                Debug.Log("tamaño nav"+main_navigation_list.navegacion.Count);
            Debug.Log("tamaño nav" + main_product_list.items.Count);
            // Assigned only on success, so a failed load leaves MainController's lists as they
            // were.
            this.GetComponent<MainController>().main_navigation_list = main_navigation_list;
                this.GetComponent<MainController>().main_product_list = main_product_list;

            }

            // Runs on the error path too, so a failed request still dismisses the loader.
            loadingController.hideLoader();
 
    } 
}
