// The host's part, as a Unity scene and player would do it: starts the program in the engine
// stand-in, loads a scene file, runs one typed command a line and prints the screen on `show`.
// Usage: Player [--catalog URL] SCENE
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Ralsalor.SceneBuilder.Core;
using UIOverhaul.GroundArea;
using UIOverhaul.Products;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;

// Invariant culture makes float.Parse read scene coordinates with a dot, and makes the printed x,
// z and yaw use one, whatever the machine's locale.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var rest = args.ToList();
int at = rest.IndexOf("--catalog");
ProductCache.CatalogUrl = at >= 0 ? rest[at + 1] : new Uri(Path.GetFullPath("stubs/catalog/products.json")).AbsoluteUri;
if (at >= 0) rest.RemoveRange(at, 2);

new GameObject("[AppShell]").AddComponent<AppShell>();
foreach (var line in File.ReadAllLines(rest[0]))
{
    // Scene lines: "product CODE X Z YAW" places a product at (X, 0, Z) turned YAW degrees about
    // the vertical axis; any other first word makes a ground area, e.g. "area A sand" gives area A
    // of material Sand, matched case-insensitively.
    var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0 || w[0].StartsWith('#')) continue;
    // Set up before it is enabled, as a scene loads its objects.
    var go = new GameObject(w[1]);
    go.SetActive(false);
    if (w[0] == "product")
    {
        go.AddComponent<SceneObject>().ProductCode = w[1];
        go.transform.position = new Vector3(float.Parse(w[2]), 0, float.Parse(w[3]));
        go.transform.eulerAngles = new Vector3(0, float.Parse(w[4]), 0);
    }
    else
    {
        var area = go.AddComponent<GroundAreaSurface>();
        area.Name = w[1];
        area.MaterialType = Enum.Parse<GroundMaterialType>(w[2], true);
    }
    go.SetActive(true);
}
Host.Frame();

string command;
// Reads commands until standard input ends; the first word picks the command and the rest of the
// line is its argument.
while ((command = Console.ReadLine()) != null)
{
    var words = command.Trim().Split(' ', 2);
    var arg = words.Length > 1 ? words[1].Trim() : "";
    try
    {
        switch (words[0])
        {
            case "show": Show(); break;
            case "click":
            case "ctrl-click":
                Host.PointerOver(Find(arg));
                Host.Click(words[0] == "ctrl-click");
                break;
            case "scene-click":
                Host.PointerOver(null);
                Host.Click();
                break;
            case "type":
                // "type NAME TEXT" clicks the field first, as a user focusing it would, then sets
                // the value; the text keeps its spaces, e.g. "type search red swing" enters "red
                // swing".
                var field = (TextField)Find(Word(arg, 0));
                Host.PointerOver(field);
                Host.Click();
                field.value = Word(arg, 1);
                break;
            case "slide":
                var slider = (SliderInt)Find(Word(arg, 0));
                Host.PointerOver(slider);
                slider.value = int.Parse(Word(arg, 1));
                Host.Frame();
                break;
            case "key":
                // "key ctrl+z" presses LeftControl and Z together; other names are KeyCode names,
                // matched case-insensitively.
                Host.Keys(arg.Split('+').Select(k => k == "ctrl" ? KeyCode.LeftControl : Enum.Parse<KeyCode>(k, true)).ToArray());
                break;
            case "drag":
                Host.PointerOver(Find(Word(arg, 0)));
                Host.PointerDown();
                Host.PointerOver(Find(Word(arg, 1)));
                Host.PointerUp();
                break;
            case "frames":
                // Sleeping between frames gives downloads running on other threads time to finish
                // before a later frame polls them.
                for (int i = int.Parse(arg); i > 0; i--)
                {
                    Host.Frame();
                    Thread.Sleep(10);
                }
                break;
            case "": break;
            default: Console.WriteLine("unknown command: " + command); break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine($"{command}: {e.Message}");
    }
}

// Word 0 is the first word of arg and word 1 is everything after it, trimmed; a missing one gives
// an empty string.
static string Word(string arg, int index) => (arg.Split(' ', 2).ElementAtOrDefault(index) ?? "").Trim();

// Yields the element, then its visible descendants depth-first; an element whose inline style sets
// display None is left out with its whole subtree.
static IEnumerable<VisualElement> Visible(VisualElement e) =>
    e.style.display.value == DisplayStyle.None ? [] : e.Children().SelectMany(Visible).Prepend(e);

// An element by name, text or class, in the order that show prints; "T#N" is the Nth match.
static VisualElement Find(string target)
{
    var all = Host.Documents.SelectMany(d => Visible(d.rootVisualElement)).ToList();
    bool Matches(VisualElement e, string key) => e.name == key || (e as TextElement)?.text == key || e.ClassListContains(key);
    // An exact match on the whole target wins first, so a name that contains # still works;
    // otherwise "Rotate#2" is the second visible element named, labelled or classed Rotate, and #0
    // or too large a number throws.
    var whole = all.FirstOrDefault(e => Matches(e, target));
    var m = Regex.Match(target, @"^(.+)#(\d+)$");
    return whole ?? (m.Success ? all.Where(e => Matches(e, m.Groups[1].Value)).ElementAtOrDefault(int.Parse(m.Groups[2].Value) - 1) : null)
        ?? throw new ArgumentException("no element " + target);
}

static void Show()
{
    foreach (var document in Host.Documents)
    {
        Console.WriteLine(document.gameObject.name);
        Print(document.rootVisualElement, 1);
    }
    var selection = SelectionManager.Instance;
    foreach (var o in SceneObjectRegistry.All)
        Console.WriteLine($"product {o.ProductCode} x={o.transform.position.x} z={o.transform.position.z} yaw={o.transform.eulerAngles.y}"
            + (selection.IsSelected(o) ? " selected" : "") + (SafezoneManager.Instance.IsColliding(o) ? " collision" : ""));
    var areas = GroundAreaManager.Instance;
    foreach (var a in areas.Areas)
        Console.WriteLine($"area {a.Name} {a.MaterialType} {(a.Shown ? "shown" : "hidden")}" + (areas.SelectedArea == a ? " selected" : ""));
}

static void Print(VisualElement e, int depth)
{
    if (e.style.display.value == DisplayStyle.None) return;
    // Indents two spaces per level; colours print as hex of each channel times 255 cut to an
    // integer, e.g. 0.5 gives 7f.
    var line = new StringBuilder(new string(' ', depth * 2)).Append(e.GetType().Name);
    if (!string.IsNullOrEmpty(e.name)) line.Append(" #").Append(e.name);
    foreach (var c in e.GetClasses()) line.Append(" .").Append(c);
    if (e is TextElement { text: { Length: > 0 } } t) line.Append($" \"{t.text}\"");
    if (e is BaseField<string> text) line.Append($" value=\"{text.value}\"");
    if (e is BaseField<int> number) line.Append($" value={number.value}");
    if (e is Image image && (image.image ?? image.sprite?.texture) is { } picture) line.Append(" image=" + Describe(picture));
    if (e.style.backgroundImage.texture is { } background) line.Append(" background-image=" + Describe(background));
    if (e.style.backgroundColor.value is { } c2)
        line.Append($" background-color=#{(int)(c2.r * 255):x2}{(int)(c2.g * 255):x2}{(int)(c2.b * 255):x2}");
    Console.WriteLine(line);
    foreach (var child in e.Children()) Print(child, depth + 1);
}

static string Describe(Texture2D t) => string.IsNullOrEmpty(t.name) ? $"{t.width}x{t.height}" : t.name;
