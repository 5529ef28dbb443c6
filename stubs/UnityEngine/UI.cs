// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems, Canvas,
// CanvasGroup): buttons, toggles in groups, texts, images, scrollbars and the graphic raycast,
// written from the scripts' calls. A RectTransform's position is in screen pixels (the canvas root
// sits at the screen's centre); anchors are at the parent's centre.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        /// <summary>Listeners set in the scene (here by the player), copied by Instantiate; runtime ones are not.</summary>
        protected List<(Object target, string method)> persistent = new List<(Object, string)>();

        /// <summary>Not a Unity API: what the editor's inspector does when a method is wired to the event.</summary>
        public void AddPersistentListener(Object target, string methodName) => persistent.Add((target, methodName));

        protected void InvokePersistent(object arg)
        {
            foreach (var (target, method) in persistent.ToList())
            {
                if (!target) continue;
                var m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).First(x => x.Name == method && x.GetParameters().Length <= 1);
                try { m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        internal UnityEventBase CopyPersistent(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy.persistent = persistent.Select(p => (map.TryGetValue(p.target, out var t) ? t : p.target, p.method)).ToList();
            return copy;
        }

        protected static void Run(Action call)
        {
            try { call(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke()
        {
            InvokePersistent(null);
            foreach (var c in calls.ToList()) Run(() => c());
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg)
        {
            InvokePersistent(arg);
            foreach (var c in calls.ToList()) Run(() => c(arg));
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored here; Unity keeps it on the event data.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public override string ToString() => "Name: " + gameObject.name;
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => Object.FindObjectOfType<EventSystem>();

        /// <summary>Every active graphic whose rect holds the point, the last drawn first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) =>
            raycastResults.AddRange(UI.Graphic.Hits(Engine.AllObjects, eventData.position));
    }
}

namespace UnityEngine
{
    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        internal override string Describe() => "alpha " + alpha.ToString("0.##", CultureInfo.InvariantCulture);
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Results run in the reverse of the order the objects are enumerated, with no sorting by
        /// canvas or depth as Unity's raycasters do.
        /// </summary>
        internal static IEnumerable<RaycastResult> Hits(IEnumerable<GameObject> objects, Vector2 point) =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Graphic>())
                .Where(gr => gr.enabled && gr.raycastTarget && gr.rectTransform != null && gr.rectTransform.ScreenRect().Contains(point))
                .Reverse().Select(gr => new RaycastResult { gameObject = gr.gameObject }).ToList();
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        internal override string Describe() => "sprite " + (sprite ? sprite.name : "none");
    }

    public class Text : Graphic
    {
        public string text = "";
        internal override string Describe() => "text \"" + text + "\"";
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        /// <summary>
        /// Ignores any CanvasGroup above; Unity also blocks interaction when a parent CanvasGroup
        /// is not interactable.
        /// </summary>
        internal bool Usable => gameObject.activeInHierarchy && enabled && interactable;
        internal override string Describe() => "interactable " + interactable + (enabled ? "" : " (disabled)");
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>What the event system calls when the button is clicked; nothing happens unless it is active and interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Usable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        bool on;

        public bool isOn
        {
            get => on;
            set
            {
                if (value == on) return;
                // Switching off the only checked toggle of a group that forbids switch-off takes
                // effect here; Unity keeps it on.
                on = value;
                if (on && group != null) group.NotifyToggleOn(this);
                onValueChanged.Invoke(on);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Usable) return;
            if (on && group != null && !group.allowSwitchOff) return;
            isOn = !isOn;
        }

        internal override string Describe() => "isOn " + on + ", " + base.Describe();
    }

    public class ToggleGroup : Behaviour
    {
        public bool allowSwitchOff;
        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in Engine.AllObjects.SelectMany(g => g.GetComponents<Toggle>()).Where(t => t.group == this && t != toggle).ToList())
                t.isOn = false;
        }
    }

    public class Scrollbar : Selectable
    {
        public float size;
        internal override string Describe() => "size " + size.ToString("0.###", CultureInfo.InvariantCulture);
    }

    public class GraphicRaycaster : Behaviour
    {
        /// <summary>The graphics under this canvas whose rect holds the point.</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) =>
            resultAppendList.AddRange(Graphic.Hits(transform.Hierarchy().Select(t => t.gameObject), eventData.position));
    }
}
