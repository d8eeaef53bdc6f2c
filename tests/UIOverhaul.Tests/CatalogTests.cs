/*
 * Tests the product catalog path. The info panel fills its labels from catalog data and reformats
 * them when the Units button switches to imperial. A panel opened before the catalog arrives is
 * filled after one frame. A failed download leaves the cache unloaded so that a later EnsureLoaded
 * tries again. The tests also cover the ProductFormat rules and image requests whose data is not a
 * picture. Each test begins with Start or Host.Reset, and Host.Frame is the step after which
 * downloads and scheduled work are expected to be done.
 */
using UIOverhaul.Products;
using UIOverhaul.UI;
using UIOverhaul.Units;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using static UIOverhaul.Tests.TestApp;

namespace UIOverhaul.Tests;

public class CatalogTests
{
    static string Text(string name) => Find<Label>(name).text;

    [Fact]
    public void InfoPanelShowsCatalogDataInBothUnitSystems()
    {
        Start();
        // The lower-case code "sw-100" still yields "SW-100" and the catalog name, so the lookup
        // is expected to ignore case.
        ProductInfoPanel.Instance.Show(Place("sw-100"));

        Assert.Equal("Swing Set", Text("pip-product-name"));
        Assert.Equal("Product Code: SW-100", Text("pip-product-code"));
        // The cards hold the age range, the count and a length, and the fields hold dimensions, a
        // height and an area, all shown in metric first.
        Assert.Equal(["3-12 years", "4", "2.1 m"], Texts("pip-card-value"));
        Assert.Equal(["4.2 x 1.8 m", "2.4 m", "38.5 m²"], Texts("pip-field-value"));

        // The age range and count stay as they are, and only lengths and areas convert. For
        // example, 2.1 m / 0.3048 ≈ 6.89 is shown as 6.9 ft, 4.2 x 1.8 m becomes 13.8 x 5.9 ft,
        // and 38.5 m² × 10.764 ≈ 414.4 ft².
        Click(Find<Button>("Units"));
        Assert.Equal(["3-12 years", "4", "6.9 ft"], Texts("pip-card-value"));
        Assert.Equal(["13.8 x 5.9 ft", "7.9 ft", "414.4 ft²"], Texts("pip-field-value"));
    }

    [Fact]
    public void PanelOpenedBeforeTheCatalogLoadsGetsItsDataThroughOnLoaded()
    {
        Start(loadCatalog: false);
        ProductInfoPanel.Instance.Show(Place("SL-200"));
        // With no catalog yet, the panel falls back to the code as the product name and shows a
        // loading placeholder for the image.
        Assert.Equal("SL-200", Text("pip-product-name"));
        Assert.Equal("Loading...", Text("pip-image-loading"));

        // One frame lets the catalog load, and the open panel is expected to refill itself without
        // being shown again.
        Host.Frame();
        Assert.Equal("Tower Slide", Text("pip-product-name"));
        Assert.Equal("No image", Text("pip-image-loading"));

        ProductInfoPanel.Instance.Show(Place("XX-999"));
        // A code the catalog lacks gets "No data" where the image would be.
        Assert.Equal("No data", Text("pip-image-loading"));
    }

    [Fact]
    public void FailedCatalogDownloadStaysUnloadedAndIsTriedAgain()
    {
        Host.Reset();
        // A missing file makes the download fail. The cache must then stay unloaded, not loaded
        // with nothing, so that the second EnsureLoaded fetches again.
        ProductCache.CatalogUrl = CatalogUrl + ".missing";
        ProductCache.Instance.EnsureLoaded();
        Host.Frame();
        Assert.False(ProductCache.Instance.IsLoaded);

        ProductCache.CatalogUrl = CatalogUrl;
        ProductCache.Instance.EnsureLoaded();
        Host.Frame();
        Assert.True(ProductCache.Instance.IsLoaded);
    }

    [Fact]
    public void FormatRulesInBothUnitSystems()
    {
        Start();
        Assert.Equal(7, ProductFormat.ParseIntOrZero("7"));
        Assert.Equal(0, ProductFormat.ParseIntOrZero("seven"));
        Assert.Equal("—", ProductFormat.OrDash("  "));
        // 1.254 is shown to two decimals as 1.25. "1,5" uses a comma and gives the dash, as does a
        // dimension pair with one side empty.
        Assert.Equal("1.25 m", ProductFormat.LengthOrDash("1.254"));
        Assert.Equal("—", ProductFormat.LengthOrDash("1,5"));
        Assert.Equal("12.5 m²", ProductFormat.AreaOrDash("12.5"));
        Assert.Equal("3.2 x 1.5 m", ProductFormat.DimensionsOrDash("3.2", "1.5"));
        Assert.Equal("—", ProductFormat.DimensionsOrDash("3.2", ""));

        UnitsManager.Instance.Current = UnitSystem.Imperial;
        // In imperial, 1.5 m / 0.3048 ≈ 4.92 gives 4.9 ft, 12.5 m² gives 134.5 ft², and 3.2 m
        // gives 10.5 ft.
        Assert.Equal("4.9 ft", ProductFormat.LengthOrDash("1.5"));
        Assert.Equal("134.5 ft²", ProductFormat.AreaOrDash("12.5"));
        Assert.Equal("10.5 x 4.9 ft", ProductFormat.DimensionsOrDash("3.2", "1.5"));
        Assert.Equal("—", ProductFormat.AreaOrDash(null));
    }

    [Fact]
    public void ImageThatIsNotAPictureGivesEveryWaitingCallbackNull()
    {
        Start();
        var results = new List<Sprite>();
        // Two requests for the same non-image URL both wait, and nothing is delivered before a
        // frame. After the frame, each callback gets null, once.
        ImageCache.Instance.RequestSprite(CatalogUrl, results.Add);
        ImageCache.Instance.RequestSprite(CatalogUrl, results.Add);
        Assert.Empty(results);

        Host.Frame();
        Assert.Equal([null, null], results);
    }
}
