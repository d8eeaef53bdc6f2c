// Stand-in for the Unity engine (not Unity's code): value types, screen and input, with only the
// members that the program calls.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
}

#pragma warning disable 660, 661
public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static bool operator ==(Vector3 a, Vector3 b) =>
        (a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z) < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
}

// Only as much of a rotation as the program needs: it is kept as Euler angles in [0, 360).
public struct Quaternion
{
    public Vector3 eulerAngles { get; private set; }

    public static Quaternion Euler(Vector3 e) => new() { eulerAngles = new Vector3(Wrap(e.x), Wrap(e.y), Wrap(e.z)) };
    static float Wrap(float angle) => (angle % 360 + 360) % 360;
    static bool Same(float a, float b) => Math.Abs(Wrap(a - b + 180) - 180) < 1e-3f;

    public static bool operator ==(Quaternion a, Quaternion b) =>
        Same(a.eulerAngles.x, b.eulerAngles.x) && Same(a.eulerAngles.y, b.eulerAngles.y) && Same(a.eulerAngles.z, b.eulerAngles.z);
    public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color gray => new(0.5f, 0.5f, 0.5f);
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

public static class Mathf
{
    public static int RoundToInt(float f) => (int)Math.Round(f);
}

public static class Screen
{
    public static int width => 1920;
}

public enum KeyCode { None, Return, Escape, Y, Z, KeypadEnter, LeftControl, RightControl }

// The host sets the keys and the mouse button for one frame (Host.Keys, Host.Click).
public static class Input
{
    internal static readonly HashSet<KeyCode> held = new(), down = new();
    internal static bool mouseDown;

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
}
