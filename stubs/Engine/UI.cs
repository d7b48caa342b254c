// Stand-in for the engine's UI (UnityEngine.UI, UnityEngine.Events) and TextMeshPro (TMPro): the
// components that the overlay panel touches, and a button the host can click.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Image : MonoBehaviour { }

    public class ContentSizeFitter : MonoBehaviour { }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class Button : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public UnityEvent onClick { get; } = new UnityEvent();

        // The host's click: nothing happens while the button is not interactable or not shown.
        public void Click()
        {
            if (interactable && isActiveAndEnabled)
            {
                onClick.Invoke();
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
