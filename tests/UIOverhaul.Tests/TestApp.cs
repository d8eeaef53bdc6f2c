using Ralsalor.SceneBuilder.Core;
using UIOverhaul.GroundArea;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// The program keeps singletons and static events, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UIOverhaul.Tests;

// Starts a fresh program in the engine stand-in, as the player does, and finds what it shows.
static class TestApp
{
    public static string CatalogUrl => new Uri(Path.Combine(AppContext.BaseDirectory, "products.json")).AbsoluteUri;

    public static AppShell Start(bool loadCatalog = true)
    {
        Host.Reset();
        UIOverhaul.Products.ProductCache.CatalogUrl = CatalogUrl;
        var shell = new GameObject("[AppShell]").AddComponent<AppShell>();
        if (loadCatalog) Host.Frame();
        return shell;
    }

    public static SceneObject Place(string code, float x = 0, float z = 0, float yaw = 0)
    {
        var go = new GameObject(code);
        go.SetActive(false);
        var obj = go.AddComponent<SceneObject>();
        obj.ProductCode = code;
        go.transform.position = new Vector3(x, 0, z);
        go.transform.eulerAngles = new Vector3(0, yaw, 0);
        go.SetActive(true);
        return obj;
    }

    public static GroundAreaSurface Area(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var area = go.AddComponent<GroundAreaSurface>();
        area.Name = name;
        go.SetActive(true);
        return area;
    }

    static IEnumerable<VisualElement> Visible(VisualElement e) =>
        e.style.display.value == DisplayStyle.None ? [] : e.Children().SelectMany(Visible).Prepend(e);

    public static IEnumerable<VisualElement> Shown() => Host.Documents.SelectMany(d => Visible(d.rootVisualElement));

    // The first shown element with that name, text or class, as the player's commands find it.
    public static T Find<T>(string key) where T : VisualElement =>
        Shown().OfType<T>().First(e => e.name == key || (e as TextElement)?.text == key || e.ClassListContains(key));

    public static string[] Texts(string className) =>
        Shown().Where(e => e.ClassListContains(className)).Select(e => ((TextElement)e).text).ToArray();

    public static void Click(VisualElement element, bool ctrl = false)
    {
        Host.PointerOver(element);
        Host.Click(ctrl);
    }
}
