/*
 * Sets the background image to one colour when the value is exactly 1, and to another for any
 * other value, such as 0.5.
 */
using UnityEngine;
using UnityEngine.UI;

public class sliderColor : MonoBehaviour
{

    public Image background;

    public void updateValue(float val) {
        if (val == 1) {
            background.color = new Color(0.015686275f, 0.93333334f, 0.56078434f);
        }else
            background.color = new Color(0.93333334f, 0.17254902f, 0.17254902f);
    }
}
