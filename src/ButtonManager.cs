using UnityEngine;
using UnityEngine.UI;
using Utilities;

/// <summary>
/// Hides the scene buttons while the daily gate's shroud is enabled.
/// </summary>
public class ButtonManager : MonoBehaviour
{
    private DailyGate dailyGate;

    // The buttons that should be disabled when DailyGate is active
    public Button[] sceneButtons;

    private void Start()
    {
        // Acquire the DailyGate singleton
        dailyGate = DailyGate.Instance;
    }

    /// <summary>
    /// Checks every frame, and turns the buttons back on when the shroud goes away.
    /// </summary>
    private void Update()
    {
        // If the shroud is active, disable and hide all main scene buttons
        if (dailyGate.shroud.enabled == true)
        {
            foreach (Button button in sceneButtons)
            {
                // Disables the button's interactivity
                button.interactable = false;

                // Hides the button
                button.gameObject.SetActive(false);
            }
        }
        else
        {
            foreach (Button button in sceneButtons)
            {
                // Shows the button and its interactivity again once the shroud is gone
                button.interactable = true;
                button.gameObject.SetActive(true);
            }
        }
    }
}
