/*
 * Unity component exposing a text field; ClosePanel deactivates its own GameObject.
 */
using UnityEngine;

public class PresentList : MonoBehaviour
{

    public TMPro.TextMeshProUGUI listText;

    public void ClosePanel()
    {
        gameObject.SetActive(false);
    }
}
