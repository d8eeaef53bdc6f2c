/*
 * Tests the placed-products list: row titles and codes built from the catalog and a decorative
 * manifest, search filtering, and selecting an object by clicking its row. Rows are the shown
 * elements with the product-list-row class, and Search sets the search field's value as typing
 * would.
 */
using UIOverhaul.Commands;
using UIOverhaul.Selection;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using static UIOverhaul.Tests.TestApp;

namespace UIOverhaul.Tests;

public class ProductListTests
{
    static void Search(string term) => Find<TextField>("product-list-search").value = term;

    static VisualElement[] Rows() => Shown().Where(e => e.ClassListContains("product-list-row")).ToArray();

    [Fact]
    public void RowsAreNamedFromCatalogAndManifestWithOrdinals()
    {
        Start(loadCatalog: false);
        Place("SW-100");
        Place("dec-boulder");
        Place("SW-100");
        Place("SL-200");
        Place("dec-bench");
        // The products are placed before the catalog loads, so the names come in only after this
        // frame.
        Host.Frame();

        Assert.Equal("5", Texts("product-list-count")[0]);
        // The two SW-100 objects get ordinals #1 and #2 after two spaces. Decorative items show
        // either "Seating" or their own id in the code column.
        Assert.Equal(["Park Bench", "Boulder", "Tower Slide", "Swing Set  #1", "Swing Set  #2"], Texts("product-list-row-title"));
        Assert.Equal(["Seating", "dec-boulder", "SL-200", "SW-100", "SW-100"], Texts("product-list-row-code"));
        // The bench row's icon is a texture named bench.
        Assert.Equal("bench", Rows()[0].Q<Image>().image.name);
    }

    [Fact]
    public void SearchFiltersByCodeCatalogNameAndDecorativeName()
    {
        Start();
        Place("SW-100");
        Place("SW-100");
        Place("SL-200");
        Place("dec-bench");

        // "sw-1" matches the code SW-100 regardless of case, "TOWER" matches a catalog name, and
        // "bench" matches a decorative name.
        Search("sw-1");
        Assert.Equal(["Swing Set  #1", "Swing Set  #2"], Texts("product-list-row-title"));
        Search("TOWER");
        Assert.Equal(["Tower Slide"], Texts("product-list-row-title"));
        Search("bench");
        Assert.Equal(["Park Bench"], Texts("product-list-row-title"));
        Search("zzz");
        Assert.Equal(("0", "No placed products match this search."), (Texts("product-list-count")[0], Texts("product-list-empty")[0]));
        // A search of only spaces counts as no filter, so all four rows return.
        Search("  ");
        Assert.Equal(4, Rows().Length);
    }

    [Fact]
    public void RowClickSelectsThatInstanceAndAgainRecordsNothing()
    {
        Start();
        Place("SW-100");
        var second = Place("SW-100");

        Click(Rows()[1]);
        Assert.Equal([second], SelectionManager.Instance.Selected);
        Assert.True(Rows()[1].ClassListContains("product-list-row--selected"));

        // Clicking the row already selected records nothing, so the single Undo takes back the
        // first click and leaves nothing selected.
        Click(Rows()[1]);
        CommandManager.Instance.Undo();
        Assert.Equal(0, SelectionManager.Instance.Count);
    }
}
