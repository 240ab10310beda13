using UnityEngine;
using UnityEngine.UI.Extensions.ReorderableList;

/// <summary>
/// Decides which dragged element types this reorderable list accepts and sends rejected ones back
/// to where they came from.
/// </summary>
public class DropHandler : MonoBehaviour
{
    [SerializeField]
    public bool allowPlayListItem = false;
    [SerializeField]
    public bool allowPlayListTrack = false;

    /// <summary>
    /// The drop has already happened by the time this runs, so a rejected item is moved back by
    /// hand.
    /// </summary>
    public void HandleOnElementDropped(ReorderableListEventStruct eventStruct)
    {
        GameObject draggedObject = eventStruct.DroppedObject;
        ReorderableList originalList = eventStruct.FromList;

        // Check if the dragged object is allowed based on its type
        if ((allowPlayListItem && draggedObject.GetComponent<PlayListItem>() != null) ||
            (allowPlayListTrack && draggedObject.GetComponent<PlayListTrack>() != null))
        {
            Debug.Log("Item allowed in this list.");
        }
        else
        {
            Debug.Log("Item not allowed in this list. Returning to original list.");

            // Return the object back to the original list if it doesn't belong here
            if (originalList != null)
            {
                Transform draggedTransform = draggedObject.transform;
                // Reparents to the source list's content and restores the original index, so the
                // source order is kept.
                draggedTransform.SetParent(originalList.Content);
                draggedTransform.SetSiblingIndex(eventStruct.FromIndex);
                Debug.Log("Object moved back to the original list.");
            }
        }
    }
}
