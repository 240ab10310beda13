using UnityEngine;
using TMPro;

/// <summary>
/// Shows the track folder's name on an export listing.
/// </summary>
public class ExportDetails : MonoBehaviour
{
    public TextMeshProUGUI trackName;
}
