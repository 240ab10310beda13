using UnityEngine;
using UnityEngine.UI;

namespace Utilities
{
    /// <summary>
    /// The daily gate; its shroud covers the scene while it is enabled.
    /// </summary>
    public class DailyGate : MonoBehaviour
    {
        public static DailyGate Instance;

        public Image shroud;

        void Awake()
        {
            Instance = this;
        }
    }
}
