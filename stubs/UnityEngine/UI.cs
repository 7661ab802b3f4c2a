// Stand-in for UnityEngine.UI (Graphic, Image, Text, Button, CanvasGroup), UnityEngine.Events (UnityEvent)
// and UnityEngine.EventSystems (pointer handlers, PointerEventData, EventTrigger).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public FontStyle fontStyle { get; set; }
    }

    public class Button : Behaviour, IPointerClickHandler
    {
        public Button.ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public bool interactable { get; set; } = true;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled)
            {
                onClick.Invoke();
            }
        }

        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A call wired in the inspector: a method on an object of the scene, kept through Instantiate.
    [Serializable]
    public class PersistentCall
    {
        public GameObject target;
        public string method;
        public string argument;
    }

    [Serializable]
    public class UnityEvent
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => (listeners ??= new List<UnityAction>()).Add(call);
        public void RemoveAllListeners() => listeners?.Clear();

        public void Invoke()
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                World.InvokePersistent(call);
            }
            foreach (UnityAction action in (listeners ?? new List<UnityAction>()).ToArray())
            {
                action();
            }
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) => Array.ForEach(listeners.ToArray(), a => a(arg));
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag }

    /// <summary>
    /// Pointer enter and exit entries never fire here, as only the down, up, click and drag
    /// handlers are implemented; Unity's EventTrigger handles those and more.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler
    {
        public List<Entry> triggers { get; set; } = new List<Entry>();

        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        void Fire(EventTriggerType type, PointerEventData data) => triggers.FindAll(e => e.eventID == type).ForEach(e => e.callback.Invoke(data));
        public void OnPointerDown(PointerEventData eventData) => Fire(EventTriggerType.PointerDown, eventData);
        public void OnPointerUp(PointerEventData eventData) => Fire(EventTriggerType.PointerUp, eventData);
        public void OnPointerClick(PointerEventData eventData) => Fire(EventTriggerType.PointerClick, eventData);
        public void OnDrag(PointerEventData eventData) => Fire(EventTriggerType.Drag, eventData);
    }
}

namespace TMPro
{
    // Stand-in for TextMesh Pro's UI text.
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public float alpha
        {
            get => color.a;
            set => color = new UnityEngine.Color(color.r, color.g, color.b, value);
        }
    }
}
