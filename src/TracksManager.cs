using UnityEngine;

/// <summary>
/// Holds the export windows, so the exporter can show the zipping window and close both when done.
/// </summary>
public class TracksManager : MonoBehaviour
{
    public GameObject zippingFilesWindow;
    public GameObject exportWindow;

    /// <summary>
    /// Closes the zipping window and the export window.
    /// </summary>
    public void DeactivateExportWindow()
    {
        zippingFilesWindow.SetActive(false);
        exportWindow.SetActive(false);
    }
}
