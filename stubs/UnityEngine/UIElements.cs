// Stand-in for Unity's UI Toolkit (not Unity's code): elements, inline styles, events with
// trickle-down and bubbling, focus and scheduling, with only the members that the program calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements;

public enum PickingMode { Position, Ignore }
public enum DisplayStyle { Flex, None }
public enum Position { Relative, Absolute }
public enum StyleKeyword { Undefined, None }
public enum PanelScaleMode { ConstantPixelSize }
public enum ScrollViewMode { Vertical }
public enum TrickleDown { NoTrickleDown, TrickleDown }

public struct StyleEnum<T> where T : struct
{
    public T value;
    public static implicit operator StyleEnum<T>(T v) => new() { value = v };
}

public struct StyleLength
{
    public float value;
    public static implicit operator StyleLength(float v) => new() { value = v };
}

public struct StyleFloat
{
    public float value;
    public static implicit operator StyleFloat(float v) => new() { value = v };
}

public struct StyleColor
{
    public Color? value;
    public static implicit operator StyleColor(Color v) => new() { value = v };
    public static implicit operator StyleColor(StyleKeyword _) => default;
}

public struct StyleBackground
{
    public Texture2D texture;
    public StyleBackground(Texture2D v) => texture = v;
    public static implicit operator StyleBackground(Texture2D v) => new(v);
    public static implicit operator StyleBackground(StyleKeyword _) => default;
}

public class InlineStyle
{
    public StyleEnum<Position> position;
    public StyleLength left, top, right, bottom;
    public StyleFloat flexGrow;
    public StyleEnum<DisplayStyle> display;
    public StyleBackground backgroundImage;
    public StyleColor backgroundColor;
}

public class StyleSheet : Object { }

public interface IPanel { }

public class PanelSettings : ScriptableObject
{
    public int sortingOrder;
    public PanelScaleMode scaleMode;
}

public class UIDocument : MonoBehaviour
{
    class Panel : IPanel { }
    public PanelSettings panelSettings;
    public VisualElement rootVisualElement { get; } = new() { ownerPanel = new Panel() };
}

public delegate void EventCallback<in T>(T evt);

public abstract class EventBase
{
    public VisualElement target { get; internal set; }
    public VisualElement currentTarget { get; internal set; }
    internal virtual bool bubbles => true;
    internal bool stopped;
    public void StopPropagation() => stopped = true;
}

public class ClickEvent : EventBase { }
public class PointerDownEvent : EventBase { }
public class PointerUpEvent : EventBase { }
public class FocusOutEvent : EventBase { }
public class PointerEnterEvent : EventBase { internal override bool bubbles => false; }
public class PointerLeaveEvent : EventBase { internal override bool bubbles => false; }
public class KeyDownEvent : EventBase { public KeyCode keyCode { get; internal set; } }

public class ChangeEvent<T> : EventBase
{
    public T newValue { get; internal set; }
}

// Work for the next frame; the delay is not kept apart.
public class ScheduledItem
{
    public ScheduledItem StartingIn(long delayMs) => this;
}

public class Scheduler
{
    public ScheduledItem Execute(Action action)
    {
        Host.Schedule(action);
        return new ScheduledItem();
    }
}

public class VisualElement
{
    readonly List<VisualElement> _children = new();
    readonly List<string> _classes = new();
    readonly List<(Type type, Action<EventBase> callback, bool trickle)> _callbacks = new();
    internal IPanel ownerPanel;

    public string name { get; set; }
    public object userData { get; set; }
    public PickingMode pickingMode { get; set; }
    public VisualElement parent { get; private set; }
    public InlineStyle style { get; } = new();
    public List<StyleSheet> styleSheets { get; } = new();
    public Scheduler schedule { get; } = new();

    public IPanel panel
    {
        get
        {
            var e = this;
            while (e.parent != null) e = e.parent;
            return e.ownerPanel;
        }
    }

    public void Add(VisualElement child) => Insert(_children.Count, child);

    public void Insert(int index, VisualElement child)
    {
        child.RemoveFromHierarchy();
        child.parent = this;
        _children.Insert(index, child);
    }

    public int IndexOf(VisualElement child) => _children.IndexOf(child);
    public IEnumerable<VisualElement> Children() => _children;

    public void Clear()
    {
        foreach (var child in _children) child.parent = null;
        _children.Clear();
    }

    public void RemoveFromHierarchy()
    {
        parent?._children.Remove(this);
        parent = null;
    }

    // The first element of type T, this one or below it, with that name when one is given.
    public T Q<T>(string name = null) where T : VisualElement =>
        this is T self && (name == null || self.name == name)
            ? self
            : _children.Select(c => c.Q<T>(name)).FirstOrDefault(found => found != null);

    public IEnumerable<string> GetClasses() => _classes;
    public bool ClassListContains(string className) => _classes.Contains(className);

    public void AddToClassList(string className)
    {
        if (!_classes.Contains(className)) _classes.Add(className);
    }

    public void EnableInClassList(string className, bool enable)
    {
        if (enable) AddToClassList(className); else _classes.Remove(className);
    }

    public void RegisterCallback<T>(EventCallback<T> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
        where T : EventBase =>
        _callbacks.Add((typeof(T), e => callback((T)e), useTrickleDown == TrickleDown.TrickleDown));

    // Trickles down from the root to the target's parent, runs at the target, then bubbles up
    // when the event bubbles.
    public void SendEvent(EventBase e)
    {
        e.target = this;
        var ancestors = new List<VisualElement>();
        for (var p = parent; p != null; p = p.parent) ancestors.Add(p);
        for (int i = ancestors.Count - 1; i >= 0 && !e.stopped; i--) ancestors[i].Invoke(e, true);
        if (!e.stopped) Invoke(e, null);
        if (e.bubbles)
            foreach (var p in ancestors.TakeWhile(_ => !e.stopped)) p.Invoke(e, false);
    }

    void Invoke(EventBase e, bool? trickle)
    {
        e.currentTarget = this;
        foreach (var (type, callback, trickles) in _callbacks.ToList())
            if (type == e.GetType() && (trickle == null || trickles == trickle)) callback(e);
    }

    /// <summary>
    /// Any element takes focus here and only FocusOutEvent is sent. Unity gives focus only to
    /// focusable elements and also sends blur, focus-in and focus events.
    /// </summary>
    public void Focus()
    {
        if (Host.focused == this) return;
        var before = Host.focused;
        Host.focused = this;
        before?.SendEvent(new FocusOutEvent());
    }

    public void Blur()
    {
        if (Host.focused != this) return;
        Host.focused = null;
        SendEvent(new FocusOutEvent());
    }
}

public class TextElement : VisualElement
{
    public string text { get; set; }
}

public class Label : TextElement
{
    public Label(string text = "") => this.text = text;
}

public class Clickable
{
    internal readonly Action clicked;
    public Clickable(Action handler) => clicked = handler;
}

public class Button : TextElement
{
    public Button(Action clickEvent = null)
    {
        clickable = new Clickable(clickEvent);
        RegisterCallback<ClickEvent>(_ => clickable?.clicked?.Invoke());
    }

    public Clickable clickable { get; set; }
}

public class BaseField<T> : VisualElement
{
    T _value;

    public virtual T value
    {
        get => _value;
        set
        {
            if (EqualityComparer<T>.Default.Equals(_value, value)) return;
            _value = value;
            SendEvent(new ChangeEvent<T> { newValue = value });
        }
    }

    public void SetValueWithoutNotify(T newValue) => _value = newValue;
    public void RegisterValueChangedCallback(EventCallback<ChangeEvent<T>> callback) => RegisterCallback(callback);
}

public class TextField : BaseField<string>
{
    public TextField() => SetValueWithoutNotify("");
    public void SelectAll() { } // this stand-in keeps no text selection
}

public class SliderInt : BaseField<int>
{
    readonly int _low, _high;
    public SliderInt(int start, int end) { _low = start; _high = end; }

    public override int value
    {
        get => base.value;
        set => base.value = Math.Clamp(value, _low, _high);
    }
}

public class Image : VisualElement
{
    public ScaleMode scaleMode { get; set; }
    public Texture2D image { get; set; }
    public Sprite sprite { get; set; }
}

public class ScrollView : VisualElement
{
    /// <summary>
    /// The mode is ignored, so this stub has no scrollers and no scroll direction, unlike Unity,
    /// where the mode picks them.
    /// </summary>
    public ScrollView(ScrollViewMode mode) => Add(contentContainer);
    public VisualElement contentContainer { get; } = new();
}
