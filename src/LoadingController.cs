using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The loading panel shown while products, textures and projects load. Its cancel button calls
/// cancel(), which hides the panel and raises onCanceled (LoadSaveController stops a save with it).
/// </summary>
public class LoadingController : MonoBehaviour
{
    public GameObject loadingPanel;
    public GameObject cancelButton;
    public Text msj;
    public Text progress;

    public delegate void Canceled();
    public static event Canceled onCanceled;

    /// <summary>
    /// Shows the panel with empty texts; the cancel button is offered only when cancelable.
    /// </summary>
    public void showLoader(bool cancelable)
    {
        msj.text = "";
        progress.text = "";
        cancelButton.SetActive(cancelable);
        loadingPanel.SetActive(true);
    }

    public void hideLoader()
    {
        loadingPanel.SetActive(false);
    }

    public void updateMsj(string text)
    {
        msj.text = text;
    }

    public void updateProgress(string text)
    {
        progress.text = text;
    }

    public void cancel()
    {
        hideLoader();
        onCanceled?.Invoke();
    }
}
