// Stand-in for Unity UI (UnityEngine.UI) and TextMesh Pro (TMPro), which cannot be had here: the
// components with only the members that src/ and the start call.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public float fillAmount;
    }

    public class Toggle : MonoBehaviour
    {
        public readonly UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        private bool m_IsOn;

        /// <summary>
        /// Setting a new value fires onValueChanged.
        /// </summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                    return;

                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : MonoBehaviour
    {
        public float value;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}
