/*
 * Shows the attached slider's current value followed by " bars" in the barsNumber label.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class BarCount : MonoBehaviour
{
    Slider slider;

    public TextMeshProUGUI barsNumber;

    void Start()
    {
        slider = GetComponent<Slider>();
    }

    public void ShowNumber()
    {
        barsNumber.text = slider.value.ToString() + " bars";
    }

}
