// Stand-in for the Unity engine's player loop (not Unity's code): the host API that the player and
// the tests drive. A frame runs Start and Update, then the UI input of that frame, the UI work
// scheduled before it, the finished web requests, and LateUpdate.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine.UIElements;

namespace UnityEngine;

public static class Host
{
    static readonly List<Action> _input = new(), _scheduled = new();
    internal static readonly List<UnityWebRequest> requests = new();
    static VisualElement _hovered, _pressed;
    static List<VisualElement> _hoveredChain = new();
    internal static VisualElement focused;

    public static void Frame()
    {
        var due = Take(_scheduled);
        var behaviours = GameObject.live.ToList().SelectMany(g => g.Behaviours()).ToList();
        foreach (var b in behaviours)
            if (b.Running && !b.started) { b.started = true; b.Send("Start"); }
        foreach (var b in behaviours) if (b.Running) b.Send("Update");
        Take(_input).ForEach(a => a());
        due.ForEach(a => a());
        foreach (var request in requests.ToList()) request.Poll();
        foreach (var b in behaviours) if (b.Running) b.Send("LateUpdate");
        Input.held.Clear();
        Input.down.Clear();
        Input.mouseDown = false;
    }

    static List<Action> Take(List<Action> queue)
    {
        var taken = queue.ToList();
        queue.Clear();
        return taken;
    }

    internal static void Schedule(Action action) => _scheduled.Add(action);

    // The visible UI documents in draw order.
    public static IEnumerable<UIDocument> Documents =>
        GameObject.live.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<UIDocument>())
            .OrderBy(d => d.panelSettings?.sortingOrder ?? 0);

    // One frame with these keys held and pressed; each is also sent to the focused element.
    public static void Keys(params KeyCode[] keys)
    {
        Input.held.UnionWith(keys);
        Input.down.UnionWith(keys);
        _input.Add(() => { foreach (var k in keys) focused?.SendEvent(new KeyDownEvent { keyCode = k }); });
        Frame();
    }

    // Moves the pointer onto an element (null: off the UI, over the scene). The elements it
    // leaves, from the element it was over up to that one's ancestors when it entered, get
    // PointerLeaveEvent; those it enters get PointerEnterEvent.
    public static void PointerOver(VisualElement element)
    {
        while (element != null && element.pickingMode == PickingMode.Ignore) element = element.parent;
        var after = new List<VisualElement>();
        for (var e = element; e != null; e = e.parent) after.Add(e);
        foreach (var e in _hoveredChain.Except(after)) e.SendEvent(new PointerLeaveEvent());
        foreach (var e in Enumerable.Reverse(after).Except(_hoveredChain)) e.SendEvent(new PointerEnterEvent());
        _hovered = element;
        _hoveredChain = after;
    }

    // One frame with the left button pressed and released over the hovered element.
    public static void Click(bool ctrl = false)
    {
        Press(ctrl);
        Release();
        Frame();
    }

    public static void PointerDown()
    {
        Press(false);
        Frame();
    }

    public static void PointerUp()
    {
        Release();
        Frame();
    }

    static void Press(bool ctrl)
    {
        Input.mouseDown = true;
        if (ctrl) Input.held.Add(KeyCode.LeftControl);
        _input.Add(() =>
        {
            _pressed = _hovered;
            // Pressing on a text field focuses it; pressing anywhere else blurs the focused element.
            var field = _hovered;
            while (field != null && field is not TextField) field = field.parent;
            if (field != null) field.Focus(); else focused?.Blur();
            _hovered?.SendEvent(new PointerDownEvent());
        });
    }

    static void Release() => _input.Add(() =>
    {
        var target = _hovered;
        target?.SendEvent(new PointerUpEvent());
        if (target != null && target == _pressed) target.SendEvent(new ClickEvent());
        _pressed = null;
    });

    // Destroys every GameObject and drops pending work: the next start is a fresh program.
    public static void Reset()
    {
        while (GameObject.live.Count > 0) Object.Destroy(GameObject.live[^1]);
        _input.Clear();
        _scheduled.Clear();
        requests.Clear();
        _hovered = _pressed = focused = null;
        _hoveredChain.Clear();
    }
}
