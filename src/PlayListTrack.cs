using UnityEngine;

/// <summary>
/// Carries no logic; it marks the object's type for DropHandler.
/// </summary>
public class PlayListTrack : MonoBehaviour
{
}
