/*
 * Flips its own GameObject between active and inactive each time switchBtn is called.
 */
using UnityEngine;

public class switchVisivilityGameObject : MonoBehaviour
{

    public void switchBtn() {
        GameObject obj = this.gameObject;
        obj.SetActive(!obj.activeSelf);
    }

    

}
