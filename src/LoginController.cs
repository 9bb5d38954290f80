using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Signs the user in against the backend. On success the token, user id, company id and the API
/// address are kept in PlayerPrefs, where the rest of the code reads them, and the company's
/// catalogue is loaded. A refused sign-in keeps nothing and shows a notification.
/// </summary>
public class LoginController : MonoBehaviour
{
    public InputField user;
    public InputField password;
    public GameObject loginPanel;
    public ModelLoadController modelLoadController;
    public LoadingController loadingController;
    public NotificationController notification;

    public void login()
    {
        loadingController.showLoader(false);
        var requestHelper = new RequestHelper
        {
            Uri = Config.API_URL + "/login",
            Method = "POST",
            BodyString = JsonConvert.SerializeObject(new Dictionary<string, string> { { "user", user.text }, { "password", password.text } }),
            EnableDebug = true
        };
        RestClient.Request(requestHelper).Then(response =>
        {
            var N = JSON.Parse(response.Text);
            PlayerPrefs.SetString("api_token", N["api_token"]);
            PlayerPrefs.SetInt("user_id", N["user_id"]);
            PlayerPrefs.SetInt("id_empresa", N["id_empresa"]);
            PlayerPrefs.SetString("URL", Config.API_URL);
            loginPanel.SetActive(false);
            modelLoadController.loadData(N["id_empresa"]);
        }).Catch(err =>
        {
            Debug.Log(err.Message);
            loadingController.hideLoader();
            notification.showNotification("Error de Usuario", "Usuario o clave incorrectos");
        });
    }
}
