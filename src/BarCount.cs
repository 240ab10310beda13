using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Shows the slider's current value as a bar count label.
/// </summary>
public class BarCount : MonoBehaviour
{
    Slider s;

    public TextMeshProUGUI barsNumber;

    void Start()
    {
        s = GetComponent<Slider>();
    }

    public void ShowNumber()
    {
        // Needs Start to have run first, otherwise the slider is still unassigned.
        barsNumber.text = s.value.ToString() + " bars";
    }

}
