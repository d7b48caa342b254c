// Stand-in for the game's overlay UI (Assembly-CSharp, SuperFantasyKingdom.UI): the overlay a building
// opens, the elements it draws, the message panel prefab's behaviour and the gamepad's selection.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SuperFantasyKingdom.Buildings;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SuperFantasyKingdom.UI
{
    public class OverlayManager
    {
        public static OverlayManager Instance { get; internal set; }

        // The open overlay, inactive once closed.
        public GameObject overlay;
        public bool confirmed;

        public void Open(Building building)
        {
            Object.Destroy(overlay);
            overlay = new GameObject("Overlay");
            confirmed = false;
            overlay.AddComponent<UIOverlayVariable>()
                .Generate(building, new List<UIBuildingOverlayElement>(), building.name);
        }

        public void Cancel(bool playSound) => overlay.SetActive(false);

        public void Confirm()
        {
            confirmed = true;
            overlay.SetActive(false);
        }
    }

    public class GamepadManager
    {
        public static GamepadManager Instance { get; internal set; }
        public GameObject selected;

        public void SetGameObjectToSelect(GameObject target, bool immediately) => selected = target;
    }

    public abstract class UIBuildingOverlayElement
    {
        public abstract GameObject Draw(Building building);

        // Where the open overlay puts its elements.
        protected Transform GetOverlaySelection() => OverlayManager.Instance.overlay.transform;
    }

    public class UIOverlayVariable : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Generate(Building building, List<UIBuildingOverlayElement> elements, string title)
        {
            name = title;

            foreach (UIBuildingOverlayElement element in elements)
            {
                element.Draw(building);
            }
        }
    }

    public class UIOverlayMessage : MonoBehaviour
    {
        public string message;

        public void SetMessage(string text) => message = text;

        // The stand-in's buttons show no label.
        public void SetCancel(string label, UnityAction action) => SetButton("Buttons/Cancel", action);

        // Shows Accept with the amount it costs and returns it.
        public Button SetAccept(ResourceAmount cost, UnityAction action, bool closeOnClick)
        {
            Button accept = SetButton("Buttons/Accept", action);
            accept.transform.Find("Amount").GetComponent<TextMeshProUGUI>().text =
                cost.amount + " " + ResourceManager.Instance.GetResourcesTitle(cost.type, cost.amount);
            return accept;
        }

        public void RemoveAccept() => transform.Find("Buttons/Accept").gameObject.SetActive(false);

        Button SetButton(string path, UnityAction action)
        {
            Button button = transform.Find(path).GetComponent<Button>();
            button.gameObject.SetActive(true);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(action);
            return button;
        }
    }
}
