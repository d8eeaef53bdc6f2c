using System;
using System.Collections.Generic;
using Ralsalor.SceneBuilder.Core;
using UnityEngine.UIElements;
using UIOverhaul.Commands;
using UIOverhaul.Decoratives;
using UIOverhaul.Products;
using UIOverhaul.Selection;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Left-panel listing of every instance currently placed in the scene.
    /// Each row represents a single SceneObject (not just a product code), so
    /// adding a second sofa surfaces a second row immediately. Clicking a row
    /// selects that instance via a SelectionCommand, which is how the user
    /// picks up the correct object when multiple instances of the same
    /// product are in the scene.
    ///
    /// Rows are generated from DecorativeManifest and ProductCache; the panel
    /// listens for registry, selection and product-cache changes and rebuilds
    /// the list against the current state.
    /// </summary>
    public class ProductListPanel
    {
        private VisualElement _root;
        private VisualElement _list;
        private Label _countLabel;
        private TextField _searchField;
        private string _searchTerm = string.Empty;

        public void Build(VisualElement parent)
        {
            _root = new VisualElement { name = "product-list-panel" };
            parent.Add(_root);

            VisualElement header = new VisualElement { name = "product-list-header" };
            _root.Add(header);

            Label title = new Label("Scene Products");
            title.AddToClassList("product-list-title");
            header.Add(title);

            _countLabel = new Label("0");
            _countLabel.AddToClassList("product-list-count");
            header.Add(_countLabel);

            // Filter field — hides rows that don't match as the user types.
            // Matches on product code (substring, case-insensitive) and on
            // the resolved display label. Empty search restores the full list.
            _searchField = new TextField { value = string.Empty };
            _searchField.name = "product-list-search";
            _searchField.RegisterValueChangedCallback(e =>
            {
                // Trimming makes whitespace-only input count as empty, so the full list comes
                // back.
                _searchTerm = (e.newValue ?? string.Empty).Trim();
                Render();
            });
            _root.Add(_searchField);

            ScrollView scroll = new ScrollView(ScrollViewMode.Vertical);
            scroll.name = "product-list-scroll";
            _list = scroll.contentContainer;
            _root.Add(scroll);

            SceneObjectRegistry.OnChanged += Render;
            SelectionManager.Instance.OnSelectionChanged += Render;
            ProductCache.Instance.OnLoaded += Render;

            Render();
        }

        /// <summary>
        /// Rebuilds every row from current registry, selection and cache state. It runs on each
        /// change, so no row element outlives the next change.
        /// </summary>
        private void Render()
        {
            // Registered events can call this before Build has created the list, so it returns
            // early in that case.
            if (_list == null) return;
            // Clear() detaches the old rows, so the async thumbnail callbacks'
            // null-parent guard skips images that are no longer shown.
            _list.Clear();

            // Snapshot scene objects that carry a product code; anything
            // without one is skipped.
            var instances = new List<SceneObject>();
            if (SceneObjectRegistry.All != null)
            {
                foreach (SceneObject so in SceneObjectRegistry.All)
                {
                    if (so == null || string.IsNullOrEmpty(so.ProductCode)) continue;
                    if (!string.IsNullOrEmpty(_searchTerm) && !Matches(so, _searchTerm)) continue;
                    instances.Add(so);
                }
            }
            // The count shows the rows after filtering, not every placed object.
            _countLabel.text = instances.Count.ToString();

            if (instances.Count == 0)
            {
                Label empty = new Label(string.IsNullOrEmpty(_searchTerm)
                    ? "No products placed yet."
                    : "No placed products match this search.");
                empty.AddToClassList("product-list-empty");
                _list.Add(empty);
                return;
            }

            // Sort by product code, secondary by instance ID so multiple
            // instances of the same product stay grouped in stable order.
            instances.Sort((a, b) =>
            {
                int c = string.Compare(a.ProductCode, b.ProductCode, StringComparison.OrdinalIgnoreCase);
                if (c != 0) return c;
                return a.GetInstanceID().CompareTo(b.GetInstanceID());
            });

            // Count occurrences per product code, and an ordinal per row so
            // duplicated labels can be told apart.
            Dictionary<string, int> totals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (SceneObject so in instances)
            {
                // TryGetValue leaves n at 0 for a code not seen yet, so the first occurrence
                // stores 1.
                totals.TryGetValue(so.ProductCode, out int n);
                totals[so.ProductCode] = n + 1;
            }

            // This uses the same case-insensitive comparer as totals and the sort, so codes
            // differing only in case share one count and one numbering sequence.
            Dictionary<string, int> running = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (SceneObject so in instances)
            {
                // prior is 0 the first time a code appears, so ordinals run from 1 up to its
                // total. Because the list is already sorted, three copies of one product get #1,
                // #2 and #3 in instance-ID order.
                running.TryGetValue(so.ProductCode, out int prior);
                running[so.ProductCode] = prior + 1;
                _list.Add(BuildRow(so, prior + 1, totals[so.ProductCode]));
            }

            // Rows were just rebuilt — reset pointer tracking so the shell
            // picks up the new elements under the cursor.
            AppShell.Instance?.ResetPointerTracking();
        }

        /// <summary>
        /// A row matches on a case-insensitive substring of the code, the decorative display name,
        /// or the product's list_name or name.
        /// </summary>
        private static bool Matches(SceneObject obj, string term)
        {
            if (!string.IsNullOrEmpty(obj.ProductCode)
                && obj.ProductCode.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            // Substring(4) strips the four-character "dec-" prefix to get the manifest id. Codes
            // with this prefix return here and never reach the product cache, even when the
            // manifest lookup finds nothing.
            if (obj.ProductCode != null && obj.ProductCode.StartsWith("dec-", StringComparison.OrdinalIgnoreCase))
            {
                DecorativeItem deco = DecorativeManifest.FindById(obj.ProductCode.Substring(4));
                return deco != null
                    && !string.IsNullOrEmpty(deco.displayName)
                    && deco.displayName.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            // A non-decorative code is checked against the cache's list_name and name only while
            // the cache exists; otherwise only the code match above can succeed.
            if (ProductCache.Exists)
            {
                Product prod = ProductCache.Instance.FindByCode(obj.ProductCode);
                if (prod != null)
                {
                    if (!string.IsNullOrEmpty(prod.list_name)
                        && prod.list_name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                    if (!string.IsNullOrEmpty(prod.name)
                        && prod.name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ordinal is 1-based within rows sharing a product code, and totalForCode is that code's
        /// row count in the current filtered list.
        /// </summary>
        private VisualElement BuildRow(SceneObject obj, int ordinal, int totalForCode)
        {
            VisualElement row = new VisualElement { name = "product-list-row" };
            row.AddToClassList("product-list-row");
            if (SelectionManager.Instance.IsSelected(obj))
                row.AddToClassList("product-list-row--selected");

            VisualElement thumb = new VisualElement();
            thumb.AddToClassList("product-list-thumb");
            row.Add(thumb);

            // The image is stretched over the whole thumb by absolute positioning with all four
            // edges at 0. PickingMode.Ignore lets clicks fall through to the row.
            Image thumbImage = new Image { scaleMode = UnityEngine.ScaleMode.ScaleAndCrop, pickingMode = PickingMode.Ignore };
            thumbImage.style.position = Position.Absolute;
            thumbImage.style.left = 0;
            thumbImage.style.right = 0;
            thumbImage.style.top = 0;
            thumbImage.style.bottom = 0;
            thumb.Add(thumbImage);

            // Resolve the display source. Decoratives display their designer-
            // authored name; products display the server's list_name/name.
            string code = obj.ProductCode;
            bool isDeco = code.StartsWith("dec-", StringComparison.OrdinalIgnoreCase);
            DecorativeItem deco = isDeco ? DecorativeManifest.FindById(code.Substring(4)) : null;
            Product prod = !isDeco && ProductCache.Exists
                ? ProductCache.Instance.FindByCode(code)
                : null;

            if (isDeco && deco != null)
            {
                DecorativeThumbnailRenderer.Instance.Request(deco, tex =>
                {
                    if (tex != null && thumbImage.parent != null)
                        thumbImage.image = tex;
                });
            }
            else if (prod != null && !string.IsNullOrEmpty(prod.featured_image))
            {
                // A relative path gets the shop host prepended, with a slash inserted only when
                // the path lacks one. Both "img/a.jpg" and "/img/a.jpg" end up as host +
                // "/img/a.jpg".
                string thumbUrl = prod.featured_image.StartsWith("http")
                    ? prod.featured_image
                    : "https://furniture-shop.example" + (prod.featured_image.StartsWith("/") ? "" : "/") + prod.featured_image;
                ImageCache.Instance.RequestSprite(thumbUrl, sprite =>
                {
                    if (sprite != null && thumbImage.parent != null)
                        thumbImage.sprite = sprite;
                });
            }

            VisualElement textCol = new VisualElement();
            textCol.AddToClassList("product-list-text-col");
            row.Add(textCol);

            string displayLabel = code;
            if (isDeco && deco != null && !string.IsNullOrEmpty(deco.displayName))
                displayLabel = deco.displayName;
            else if (prod != null && !string.IsNullOrEmpty(prod.list_name))
                displayLabel = prod.list_name;
            else if (prod != null && !string.IsNullOrEmpty(prod.name))
                displayLabel = prod.name;
            // The suffix is added only when more than one filtered row shares the code. Totals
            // count filtered rows, not the whole scene, so a search can change a row's number or
            // drop its suffix.
            if (totalForCode > 1)
                displayLabel = $"{displayLabel}  #{ordinal}";

            Label name = new Label(displayLabel);
            name.AddToClassList("product-list-row-title");
            textCol.Add(name);

            // Subtitle: the product code; for decoratives with a category,
            // the category instead.
            string subtitle = isDeco
                ? (deco != null && !string.IsNullOrEmpty(deco.category) ? deco.category : code)
                : code;
            Label codeLabel = new Label(subtitle);
            codeLabel.AddToClassList("product-list-row-code");
            textCol.Add(codeLabel);

            // Each row captures its own SceneObject, so a click selects that exact instance even
            // when several share a code.
            row.RegisterCallback<ClickEvent>(_ =>
            {
                SelectInstance(obj);
            });

            return row;
        }

        private static void SelectInstance(SceneObject obj)
        {
            if (obj == null) return;
            // The selection is replaced by this one object rather than toggled or extended.
            HashSet<SceneObject> after = new HashSet<SceneObject> { obj };
            SelectionCommand cmd = new SelectionCommand(
                SelectionManager.Instance.GetSelectionSnapshot(), after);
            // When the object is already the whole selection, the click pushes no empty step onto
            // the undo history.
            if (!cmd.IsNoOp())
                CommandManager.Instance.Execute(cmd);
        }
    }
}
