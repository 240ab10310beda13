// Stand-in for the UI Extensions reorderable list (UnityEngine.UI.Extensions.ReorderableList), which
// cannot be had here: the list's content and the drop event's fields that src/ and the start use.
namespace UnityEngine.UI.Extensions.ReorderableList
{
    public class ReorderableList : MonoBehaviour
    {
        public Transform Content;
    }

    public struct ReorderableListEventStruct
    {
        public GameObject DroppedObject;
        public ReorderableList FromList;
        public int FromIndex;
    }
}
