using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps its listing's track folder in the exporter's selection while the listing's toggle is on.
/// </summary>
public class AddRemoveTrack : MonoBehaviour
{
    public AudioExporter audioExporter;
    public string folderName;

    void Awake()
    {
        GetComponent<Toggle>().onValueChanged.AddListener(OnToggleChanged);
    }

    /// <summary>
    /// On adds the folder once; off removes it.
    /// </summary>
    public void OnToggleChanged(bool isOn)
    {
        if (!isOn)
            audioExporter.selectedTrackFolderNames.Remove(folderName);
        else if (!audioExporter.selectedTrackFolderNames.Contains(folderName))
            audioExporter.selectedTrackFolderNames.Add(folderName);
    }
}
