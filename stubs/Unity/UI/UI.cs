// Stand-in for the Unity engine (GameObjects and components; UI, TextMeshPro, event system): only the members the game calls; not the engine.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        public bool interactable { get; set; } = true;
    }

    public class Image : MonoBehaviour
    {
        Material m_Material;
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
        /// <summary>
        /// With no material set, the getter creates and keeps a new Material, unlike Unity, which
        /// returns the shared default UI material.
        /// </summary>
        public Material material { get => m_Material ??= new Material(); set => m_Material = value; }
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}
