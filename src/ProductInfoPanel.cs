/*
 * Shows a full-screen overlay card with catalog details for one scene object. The panel is created
 * on demand by the Instance getter, and its Awake builds the UI Toolkit tree and starts hidden.
 * Show records the object, registers with the overlay manager and subscribes to unit changes, then
 * PopulateData looks the code up in the product cache. If the cache has no match and is still
 * loading, PopulateData subscribes OnCacheLoaded and asks the cache to load. ApplyProduct fills
 * the labels, keeps the product for unit-system redraws and requests the image. Hide clears the
 * object and product and removes both subscriptions, so late callbacks find nothing to apply.
 */
using System;
using Ralsalor.SceneBuilder.Core;
using UIOverhaul.Products;
using UIOverhaul.Units;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI
{
    /// <summary>
    /// PiP overlay showing product catalog data for the selected scene object.
    /// Single instance via <see cref="Instance"/>. Any caller receives the same
    /// component and its visibility state is always consistent.
    /// </summary>
    public class ProductInfoPanel : MonoBehaviour, IDismissable
    {
        /// <summary>
        /// Backing field for Instance. The first component sets it in Awake, and OnDestroy clears
        /// it only if it still points at that component.
        /// </summary>
        private static ProductInfoPanel _instance;

        private UIDocument    _uiDocument;
        private VisualElement _overlay;

        private Label         _nameLabel;
        private Label         _codeLabel;
        private VisualElement _image;
        private Label         _imageLoading;

        private Label         _ageValue;
        private Label         _capacityValue;
        private Label         _dropHeightValue;
        private Label         _dimensionsValue;
        private Label         _heightValue;
        private Label         _safezoneValue;

        private Button        _closeBtn;
        private Button        _deleteBtn;

        /// <summary>
        /// Object currently shown, null while hidden. Async callbacks compare against it to decide
        /// whether their result still applies.
        /// </summary>
        private SceneObject _currentObject;
        /// <summary>
        /// Last product applied, kept so OnUnitsChanged can reformat the measurement labels without
        /// another cache lookup.
        /// </summary>
        private Product _cachedProduct;
        private bool _isVisible;
        /// <summary>
        /// The delegate is stored so OnDestroy can remove the same instance from the theme event; a
        /// new lambda would not match and would stay subscribed.
        /// </summary>
        private Action<Shell.ShellTheme> _onThemeChanged;

        // =======================================================================
        // Singleton
        // =======================================================================

        public static ProductInfoPanel Instance
        {
            get
            {
                // AddComponent runs Awake at once, and Awake sets _instance, so the return below
                // already sees the new component.
                if (_instance == null) Create();
                return _instance;
            }
        }

        public bool IsVisible => _isVisible;

        private void Awake()
        {
            // A second panel component destroys its own GameObject and leaves the existing
            // instance and its UI as they are.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            // Order matters: BuildUI reads the root of the UIDocument created here, and Hide needs
            // the _overlay that BuildUI creates.
            SetupUIDocument();
            BuildUI();
            Hide();
        }

        private void OnDestroy()
        {
            // Goes through Exists so teardown only unsubscribes from a cache or units manager that
            // is already there.
            if (ProductCache.Exists)
                ProductCache.Instance.OnLoaded -= OnCacheLoaded;
            if (UnitsManager.Exists)
                UnitsManager.Instance.OnUnitsChanged -= OnUnitsChanged;
            if (Shell.AppShell.Instance != null)
                Shell.AppShell.Instance.OnThemeChanged -= _onThemeChanged;
            if (_instance == this) _instance = null;
        }

        // =======================================================================
        // Public API
        // =======================================================================

        /// <summary>
        /// Show the panel for the given scene object. Populates overlay from
        /// ProductCache (falls back to the product code while cache loads).
        /// </summary>
        public void Show(SceneObject obj)
        {
            // A null object is ignored, and whatever the panel currently shows stays on screen.
            if (obj == null) return;
            OverlayManager.Instance.Register(this);
            _currentObject = obj;
            _isVisible = true;
            _overlay.style.display = DisplayStyle.Flex;
            // Removing before adding keeps a single subscription when Show runs again while
            // already visible; adding alone would call the handler twice per change.
            UnitsManager.Instance.OnUnitsChanged -= OnUnitsChanged;
            UnitsManager.Instance.OnUnitsChanged += OnUnitsChanged;
            PopulateData(obj);
        }

        public void Hide()
        {
            // Removing a handler that was never added does nothing, so Hide works whether or not
            // Show ran first, including the call from Awake.
            _isVisible = false;
            _overlay.style.display = DisplayStyle.None;
            _currentObject = null;
            // With the product cleared, OnUnitsChanged returns early until another product is
            // applied.
            _cachedProduct = null;
            if (ProductCache.Exists)
                ProductCache.Instance.OnLoaded -= OnCacheLoaded;
            UnitsManager.Instance.OnUnitsChanged -= OnUnitsChanged;
            OverlayManager.Instance.Unregister(this);
        }

        // =======================================================================
        // IDismissable
        // =======================================================================

        void IDismissable.Dismiss() => Hide();

        // =======================================================================
        // Data population
        // =======================================================================

        private void PopulateData(SceneObject obj)
        {
            // A missing code is shown as a dash, and the dash is also passed to the cache lookup.
            string code = obj.ProductCode ?? "—";
            _nameLabel.text = code;
            _codeLabel.text = "Product Code: " + code;

            // Clears values from any previous product, so a miss or a loading wait never shows
            // another product's numbers.
            ResetFieldsToDash();

            var cache = ProductCache.Instance;
            var product = cache.FindByCode(code);

            // Three cases: the product is found; the cache is still loading, so wait for it; or
            // the cache is loaded with no entry, so show "No data".
            if (product != null)
            {
                ApplyProduct(product);
            }
            else if (!cache.IsLoaded)
            {
                _image.style.backgroundImage = null;
                _imageLoading.text = "Loading...";
                _imageLoading.style.display = DisplayStyle.Flex;
                // OnCacheLoaded unsubscribes itself when it fires, and Hide removes it if the
                // panel closes before loading ends.
                cache.OnLoaded += OnCacheLoaded;
                cache.EnsureLoaded();
            }
            else
            {
                _image.style.backgroundImage = null;
                _imageLoading.text = "No data";
                _imageLoading.style.display = DisplayStyle.Flex;
            }
        }

        private void ResetFieldsToDash()
        {
            _ageValue.text        = "—";
            _capacityValue.text   = "—";
            _dropHeightValue.text = "—";
            _dimensionsValue.text = "—";
            _heightValue.text     = "—";
            _safezoneValue.text   = "—";
        }

        private void ApplyProduct(Product product)
        {
            _cachedProduct = product;

            // Takes the first non-empty of list_name, then name, and falls back to code. For
            // example, an empty list_name with name "Swing" shows "Swing".
            string displayName = !string.IsNullOrEmpty(product.list_name) ? product.list_name
                               : !string.IsNullOrEmpty(product.name)      ? product.name
                               : product.code;
            _nameLabel.text = displayName;
            _codeLabel.text = "Product Code: " + product.code;

            // The age string is turned into an integer and mapped to a display name by
            // FiltersCache; an empty name shows a dash.
            string ageName = FiltersCache.AgeName(ProductFormat.ParseIntOrZero(product.age));
            _ageValue.text        = string.IsNullOrEmpty(ageName) ? "—" : ageName;
            // Capacity is shown as stored. The four length and area fields go through unit-aware
            // formatters, which OnUnitsChanged runs again when the unit system changes.
            _capacityValue.text   = ProductFormat.OrDash(product.capacity);
            _dropHeightValue.text = ProductFormat.LengthOrDash(product.drop_height);
            _safezoneValue.text   = ProductFormat.AreaOrDash(product.security_area);
            _dimensionsValue.text = ProductFormat.DimensionsOrDash(product.lenght, product.width);
            _heightValue.text     = ProductFormat.LengthOrDash(product.height);

            // Base prepended to image paths that are not already full URLs.
            const string baseUrl = "https://products.example";
            LoadImage(product.featured_image, baseUrl);
        }

        private void OnUnitsChanged(UnitSystem _)
        {
            // Only the four length and area labels depend on the unit system, so name, age,
            // capacity and image stay as they are.
            if (!_isVisible || _cachedProduct == null) { return; }
            _dropHeightValue.text = ProductFormat.LengthOrDash(_cachedProduct.drop_height);
            _safezoneValue.text   = ProductFormat.AreaOrDash(_cachedProduct.security_area);
            _dimensionsValue.text = ProductFormat.DimensionsOrDash(_cachedProduct.lenght, _cachedProduct.width);
            _heightValue.text     = ProductFormat.LengthOrDash(_cachedProduct.height);
        }

        private void OnCacheLoaded()
        {
            // Unsubscribes first, so the handler runs once per wait even when the panel has been
            // hidden in the meantime.
            ProductCache.Instance.OnLoaded -= OnCacheLoaded;
            if (!_isVisible || _currentObject == null) return;

            // Looks up the code of whichever object is current now. If Show moved to another
            // object during the load, that object's product is applied.
            var product = ProductCache.Instance.FindByCode(_currentObject.ProductCode);
            if (product != null)
                ApplyProduct(product);
            else
            {
                _image.style.backgroundImage = null;
                _imageLoading.text = "No data";
                _imageLoading.style.display = DisplayStyle.Flex;
            }
        }

        private void LoadImage(string imagePath, string baseUrl)
        {
            // With no image path, the status label says so and no request is made.
            if (string.IsNullOrEmpty(imagePath))
            {
                _image.style.backgroundImage = null;
                _imageLoading.text = "No image";
                _imageLoading.style.display = DisplayStyle.Flex;
                return;
            }

            // Paths starting with "http" are used as they are. Others are joined to the base with
            // no separator added, so "/img/a.png" becomes the base followed by "/img/a.png".
            string fullUrl = imagePath.StartsWith("http") ? imagePath : (baseUrl ?? "https://products.example") + imagePath;
            _imageLoading.text = "Loading...";
            _imageLoading.style.display = DisplayStyle.Flex;
            // Clears the earlier image so the previous product's picture is not shown while the
            // new one loads.
            _image.style.backgroundImage = null;

            // The sprite may arrive after the panel was hidden or moved to another object. Those
            // checks leave the panel unchanged.
            var requestedFor = _currentObject;
            // The callback captures requestedFor, so a response that arrives after the panel was
            // hidden or moved to another object is ignored.
            ImageCache.Instance.RequestSprite(fullUrl, sprite =>
            {
                bool current = _isVisible && _currentObject == requestedFor;
                if (sprite != null && current)
                {
                    _image.style.backgroundImage = new StyleBackground(sprite.texture);
                    _imageLoading.style.display = DisplayStyle.None;
                }
                else if (current)
                {
                    // A null sprite for the current object leaves the image empty and replaces the
                    // loading text.
                    _imageLoading.text = "Failed to load";
                }
            });
        }

        // =======================================================================
        // UI Toolkit — panel build
        // =======================================================================

        private void SetupUIDocument()
        {
            // Copies the shared settings asset rather than editing it, so the sorting order of 200
            // applies only to this panel and draws it above panels with a lower order. Without the
            // asset, a constant-pixel-size settings object is created instead.
            var panelSettings = Resources.Load<PanelSettings>("DefaultPanelSettings");
            PanelSettings ps;
            if (panelSettings != null)
            {
                ps = UnityEngine.Object.Instantiate(panelSettings);
                ps.sortingOrder = 200;
            }
            else
            {
                ps = ScriptableObject.CreateInstance<PanelSettings>();
                ps.scaleMode = PanelScaleMode.ConstantPixelSize;
                ps.sortingOrder = 200;
            }
            _uiDocument = gameObject.AddComponent<UIDocument>();
            _uiDocument.panelSettings = ps;
        }

        private void BuildUI()
        {
            var root = _uiDocument.rootVisualElement;

            // The stylesheet is optional; if it is missing, the elements are still built but get
            // no USS rules from it.
            var uss = Resources.Load<StyleSheet>("ProductInfoPanel");
            if (uss != null) root.styleSheets.Add(uss);

            // The root covers the whole screen but ignores picking, so only the overlay and its
            // children take clicks.
            root.pickingMode    = PickingMode.Ignore;
            root.style.position = Position.Absolute;
            root.style.left     = 0;
            root.style.top      = 0;
            root.style.right    = 0;
            root.style.bottom   = 0;

            ApplyThemeClass(root, Shell.AppShell.Instance.CurrentTheme);
            // Keeps the light or dark class in step with the shell theme for as long as the panel
            // exists.
            _onThemeChanged = theme => ApplyThemeClass(root, theme);
            Shell.AppShell.Instance.OnThemeChanged += _onThemeChanged;

            // --- Overlay — click outside panel to close ---
            _overlay = new VisualElement { name = "pip-overlay" };
            // Hides only when the click target is the overlay itself. Clicks inside the card
            // target card elements and bubble up without closing the panel.
            _overlay.RegisterCallback<ClickEvent>(evt =>
            {
                if (evt.target == _overlay) Hide();
            });
            root.Add(_overlay);

            // --- Floating card ---
            var card = new VisualElement { name = "pip-panel" };
            _overlay.Add(card);

            // ---- Header ----
            var header = new VisualElement { name = "pip-header" };
            card.Add(header);

            var headerLeft = new VisualElement { name = "pip-header-left" };
            header.Add(headerLeft);

            _nameLabel = new Label("—") { name = "pip-product-name" };
            headerLeft.Add(_nameLabel);

            _codeLabel = new Label("Product Code: —") { name = "pip-product-code" };
            headerLeft.Add(_codeLabel);

            // The close button calls Hide directly, with the same effect as a click outside the
            // card or a dismiss.
            _closeBtn = new Button(Hide) { name = "pip-close-btn" };
            _closeBtn.text = "X";
            header.Add(_closeBtn);

            // ---- Large image ----
            var imgContainer = new VisualElement { name = "pip-image-container" };
            card.Add(imgContainer);

            _image = new VisualElement { name = "pip-image" };
            imgContainer.Add(_image);

            _imageLoading = new Label("Loading...") { name = "pip-image-loading" };
            // Absolute positioning places the status label over the image instead of below it in
            // the layout.
            _imageLoading.style.position = Position.Absolute;
            imgContainer.Add(_imageLoading);

            // ---- Info cards row (Age / Capacity / Drop Height) ----
            var cardsRow = new VisualElement { name = "pip-cards-row" };
            card.Add(cardsRow);

            // Only the returned value labels are kept; the caption labels are never updated after
            // being built.
            _ageValue        = CreateInfoCard(cardsRow, "Age Range",        "—");
            _capacityValue   = CreateInfoCard(cardsRow, "Capacity",         "—");
            _dropHeightValue = CreateInfoCard(cardsRow, "Free Fall Height", "—");

            // ---- Fields ----
            var fields = new VisualElement { name = "pip-fields" };
            card.Add(fields);

            var row1 = new VisualElement();
            row1.AddToClassList("pip-field-row");
            fields.Add(row1);
            _dimensionsValue = CreateField(row1, "Dimensions (L x W)", "—");
            _heightValue     = CreateField(row1, "Total Height (H)",    "—");

            var row2 = new VisualElement();
            row2.AddToClassList("pip-field-row");
            fields.Add(row2);
            _safezoneValue = CreateField(row2, "Safety Area", "—");

            _deleteBtn = new Button(OnDelete) { name = "pip-delete-btn" };
            _deleteBtn.text = "Delete Product";
            card.Add(_deleteBtn);
        }

        /// <summary>
        /// Adds a cell with the value above its caption and returns the value label so it can be
        /// filled in later.
        /// </summary>
        private Label CreateInfoCard(VisualElement parent, string label, string value)
        {
            var cell = new VisualElement();
            cell.AddToClassList("pip-card");
            parent.Add(cell);

            var valLabel = new Label(value);
            valLabel.AddToClassList("pip-card-value");
            cell.Add(valLabel);

            var nameLabel = new Label(label);
            nameLabel.AddToClassList("pip-card-label");
            cell.Add(nameLabel);

            return valLabel;
        }

        /// <summary>
        /// Same pattern as CreateInfoCard, but with the caption first and the pip-field style
        /// classes.
        /// </summary>
        private Label CreateField(VisualElement parent, string label, string value)
        {
            var cell = new VisualElement();
            cell.AddToClassList("pip-field");
            parent.Add(cell);

            var nameLabel = new Label(label);
            nameLabel.AddToClassList("pip-field-label");
            cell.Add(nameLabel);

            var valLabel = new Label(value);
            valLabel.AddToClassList("pip-field-value");
            cell.Add(valLabel);

            return valLabel;
        }

        // =======================================================================
        // Button handlers
        // =======================================================================

        private void OnDelete()
        {
            // Does nothing if no object is shown.
            if (_currentObject == null) return;

            // The target is copied before Hide, because Hide sets _currentObject to null.
            var target = _currentObject;
            Hide();

            // Deletion goes through the command manager as a DeleteModelCommand for the single
            // shown object.
            var cmd = new Commands.DeleteModelCommand(new SceneObject[] { target });
            Commands.CommandManager.Instance.Execute(cmd);
        }

        // =======================================================================
        // Theming
        // =======================================================================

        private static void ApplyThemeClass(VisualElement root, Shell.ShellTheme theme)
        {
            // Both classes are set on each call, so switching themes removes the old class; a
            // theme that is neither Light nor Dark leaves both off.
            root.EnableInClassList("theme-light", theme == Shell.ShellTheme.Light);
            root.EnableInClassList("theme-dark",  theme == Shell.ShellTheme.Dark);
        }

        private static void Create()
        {
            // The bracketed name marks the GameObject that holds the lazily created singleton.
            var go = new GameObject("[ProductInfoPanel]");
            go.AddComponent<ProductInfoPanel>();
        }
    }
}
