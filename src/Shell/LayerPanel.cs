/*
 * Builds and keeps up to date a UI Toolkit tree panel that mirrors the layer hierarchy held by
 * LayerManager, with header buttons to add and delete entries. Build must run first: it loads
 * icons, creates the header and TreeView, subscribes to LayerManager and GroundAreaManager events,
 * then calls RefreshTree. RefreshTree rebuilds the whole tree from LayerManager's roots through
 * the recursive BuildTreeData and keeps expanded nodes expanded across the rebuild. Rows are
 * pooled: MakeLayerRow creates named child elements, and BindLayerRow finds them by name and
 * rebinds them to the current item, storing it in userData where the row click handler reads it.
 * Renames and deletes go through CommandManager commands, while visibility toggles call
 * LayerManager directly.
 */
using System.Collections.Generic;
using UIOverhaul.Commands;
using UIOverhaul.GroundArea;
using UIOverhaul.Layers;
using UIOverhaul.Tools;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    public class LayerPanel
    {
        /// <summary>
        /// Null until Build runs; the public and handler methods that check it return early before
        /// then.
        /// </summary>
        private TreeView         _treeView;
        private LayerTreeDragDrop _dragDrop;
        /// <summary>
        /// Stays false until the first RefreshTree finishes, so the first refresh skips querying
        /// expanded state on a tree that has no items yet.
        /// </summary>
        private bool             _treePopulated;

        /// <summary>
        /// Loaded in Build; any of these may be null if the resource is missing, and every use
        /// checks for null before assigning a background.
        /// </summary>
        private Texture2D _visibleIcon;
        private Texture2D _hiddenIcon;
        private Texture2D _addIcon;
        private Texture2D _deleteIcon;
        private Texture2D _folderIcon;
        private Texture2D _editIcon;

        public TreeView TreeView => _treeView;

        public void RefreshTree()
        {
            if (_treeView == null) return;

            // Any drag in progress is cancelled before the tree's item data is replaced.
            _dragDrop?.CancelDrag();

            // Snapshot expanded state before rebuilding (only if tree has been populated)
            HashSet<int> expandedIds = new HashSet<int>();
            // Expanded state is keyed by item.Id, which is also the TreeView id given in
            // BuildTreeData, so restoring works only for items whose Id is the same after the
            // rebuild.
            if (_treePopulated)
            {
                foreach (var item in LayerManager.Instance.DepthFirstTraversal())
                {
                    if (_treeView.IsExpanded(item.Id))
                        expandedIds.Add(item.Id);
                }
            }

            var rootItemData = new List<TreeViewItemData<LayerTreeItem>>();
            foreach (var root in LayerManager.Instance.RootItems)
            {
                rootItemData.Add(BuildTreeData(root));
            }

            _treeView.SetRootItems(rootItemData);
            _treeView.Rebuild();
            _treePopulated = true;

            // Restore expand state
            foreach (int id in expandedIds)
            {
                // The false argument expands only this node, not all its descendants, so each node
                // is restored to exactly its previous state.
                _treeView.ExpandItem(id, false);
            }

            AppShell.Instance?.ResetPointerTracking();
        }

        /// <summary>Gets the currently selected tree item (the exact item the user highlighted).</summary>
        public LayerTreeItem GetSelectedItem()
        {
            if (_treeView == null) return null;
            // With multiple selection, this returns the item at the first index in selectedIndices
            // that has data, in the order the TreeView reports them.
            var indices = _treeView.selectedIndices;
            foreach (var index in indices)
            {
                var item = _treeView.GetItemDataForIndex<LayerTreeItem>(index);
                if (item != null) return item;
            }
            return null;
        }

        /// <summary>Gets the highlighted tree item, or the parent layer if an Area node is highlighted.</summary>
        public LayerTreeItem GetSelectedLayer()
        {
            var selected = GetSelectedItem();
            if (selected == null) return null;
            if (selected.NodeType == LayerNodeType.Area) return selected.Parent;
            if (selected.NodeType == LayerNodeType.Layer) return selected;
            // Any node type other than Layer or Area yields null; for an Area, whatever its Parent
            // is gets returned.
            return null;
        }

        /// <summary>
        /// Each call adds another header and tree to the container and subscribes the event
        /// handlers again, so it is meant to run once per panel.
        /// </summary>
        public void Build(VisualElement container)
        {
            // Load icons
            _visibleIcon  = Resources.Load<Texture2D>("Icons/lucide--eye");
            _hiddenIcon   = Resources.Load<Texture2D>("Icons/lucide--eye-off");
            _addIcon      = Resources.Load<Texture2D>("Icons/lucide--plus");
            _deleteIcon   = Resources.Load<Texture2D>("Icons/delete");
            _folderIcon   = Resources.Load<Texture2D>("Icons/lucide--folder");
            _editIcon     = Resources.Load<Texture2D>("Icons/edit");

            // Header
            var header = new VisualElement();
            header.name = "layers-header";

            var titleLabel = new Label("Layers");
            titleLabel.AddToClassList("layers-title");
            header.Add(titleLabel);

            var addBtn = new Button(OnAddClicked);
            addBtn.AddToClassList("layers-header-btn");
            var addIcon = new VisualElement();
            addIcon.AddToClassList("layers-header-btn-icon");
            if (_addIcon != null) addIcon.style.backgroundImage = new StyleBackground(_addIcon);
            addBtn.Add(addIcon);
            header.Add(addBtn);

            var deleteBtn = new Button(OnDeleteClicked);
            deleteBtn.AddToClassList("layers-header-btn");
            var deleteIcon = new VisualElement();
            deleteIcon.AddToClassList("layers-header-btn-icon");
            if (_deleteIcon != null) deleteIcon.style.backgroundImage = new StyleBackground(_deleteIcon);
            deleteBtn.Add(deleteIcon);
            header.Add(deleteBtn);

            container.Add(header);

            TooltipHelper.RegisterTooltip(addBtn, "Add Layer");
            TooltipHelper.RegisterTooltip(deleteBtn, "Delete Layer");

            // TreeView
            _treeView = new TreeView();
            _treeView.name = "layers-tree";
            // Deleting acts on every selected row, while add and rename work from a single item.
            _treeView.selectionType = SelectionType.Multiple;
            _treeView.makeItem = MakeLayerRow;
            _treeView.bindItem = BindLayerRow;
            // The TreeView lays out and recycles rows using this fixed height, so row content is
            // sized by the USS classes to fit 48 pixels.
            _treeView.fixedItemHeight = 48;
            _treeView.style.flexGrow = 1;

            container.Add(_treeView);

            _dragDrop = new LayerTreeDragDrop(_treeView);

            // Subscribe to events
            LayerManager.Instance.OnTreeChanged += RefreshTree;
            GroundAreaManager.Instance.OnAreaMetadataChanged += RefreshTree;
            GroundAreaManager.Instance.OnSelectionChanged += OnSceneSelectionChanged;

            RefreshTree();
        }

        /// <summary>
        /// The element names set here are the keys BindLayerRow and EnterRenameMode query by; if
        /// one changes without the other, Q returns null and that part of the row is silently
        /// skipped.
        /// </summary>
        private VisualElement MakeLayerRow()
        {
            var row = new VisualElement();
            row.AddToClassList("layer-row");

            var thumbnail = new VisualElement();
            thumbnail.AddToClassList("layer-thumbnail");
            thumbnail.name = "thumbnail";
            row.Add(thumbnail);

            var nameLabel = new Label();
            nameLabel.AddToClassList("layer-name");
            nameLabel.name = "name";
            row.Add(nameLabel);

            var renameBtn = new Button();
            renameBtn.AddToClassList("layer-rename-btn");
            renameBtn.name = "rename-btn";
            var renameIcon = new VisualElement();
            renameIcon.AddToClassList("layer-rename-icon");
            renameIcon.name = "rename-icon";
            renameBtn.Add(renameIcon);
            row.Add(renameBtn);

            var visBtn = new Button();
            visBtn.AddToClassList("layer-visibility-btn");
            visBtn.name = "visibility-btn";
            var visIcon = new VisualElement();
            visIcon.AddToClassList("layer-visibility-icon");
            visIcon.name = "visibility-icon";
            visBtn.Add(visIcon);
            row.Add(visBtn);

            // Registered once per pooled row; the handler reads userData set at bind time, so it
            // acts on whichever item the row currently shows.
            row.RegisterCallback<ClickEvent>(OnRowClicked);
            return row;
        }

        private void OnRowClicked(ClickEvent evt)
        {
            var row = evt.currentTarget as VisualElement;
            if (row == null) return;
            var item = row.userData as LayerTreeItem;
            if (item == null) return;
            // Only Area rows with an area reference push a selection into the scene; Layer rows
            // get the TreeView's own selection only.
            if (item.NodeType != LayerNodeType.Area || item.AreaRef == null) return;
            GroundAreaManager.Instance.Select(item.AreaRef);
        }

        private void OnSceneSelectionChanged()
        {
            _treeView?.RefreshItems();
        }

        /// <summary>
        /// Rows are recycled across items, so every class, style and button handler is set for each
        /// case here, so no state carries over from the previous item bound to this element.
        /// </summary>
        private void BindLayerRow(VisualElement element, int index)
        {
            var item = _treeView.GetItemDataForIndex<LayerTreeItem>(index);
            if (item == null) return;

            // Store reference
            element.userData = item;

            // Type-based class
            element.EnableInClassList("layer-row--layer", item.NodeType == LayerNodeType.Layer);
            element.EnableInClassList("layer-row--area", item.NodeType == LayerNodeType.Area);

            // Selected class for Area nodes
            bool isSelected = item.NodeType == LayerNodeType.Area
                && item.AreaRef != null
                && GroundAreaManager.Exists
                && GroundAreaManager.Instance.SelectedArea == item.AreaRef;
            element.EnableInClassList("layer-row--selected", isSelected);

            // Name label
            var nameLabel = element.Q<Label>("name");
            if (nameLabel != null)
            {
                nameLabel.text = item.Name;
                nameLabel.style.display = DisplayStyle.Flex;
            }
            // Remove any leftover TextField from a previous edit session this row was pooled past
            var existingNameField = element.Q<TextField>("name-field");
            existingNameField?.RemoveFromHierarchy();

            // Thumbnail
            var thumbnail = element.Q<VisualElement>("thumbnail");
            if (thumbnail != null)
            {
                if (item.NodeType == LayerNodeType.Layer)
                {
                    if (_folderIcon != null)
                        thumbnail.style.backgroundImage = new StyleBackground(_folderIcon);
                    else
                        thumbnail.style.backgroundImage = StyleKeyword.None;
                    thumbnail.style.backgroundColor = StyleKeyword.None;
                }
                else if (item.NodeType == LayerNodeType.Area && item.AreaRef != null)
                {
                    // Material color as thumbnail on the surface itself
                    thumbnail.style.backgroundImage = StyleKeyword.None;
                    var asset = GroundMaterialDefs.GetAsset(item.AreaRef.MaterialType);
                    // An area whose material has no asset shows a gray swatch.
                    thumbnail.style.backgroundColor = asset != null ? asset.FillColor : Color.gray;
                }
                else
                {
                    thumbnail.style.backgroundImage = StyleKeyword.None;
                    thumbnail.style.backgroundColor = StyleKeyword.None;
                }
            }

            // Rename button — shown only for Layer nodes
            var renameBtn = element.Q<Button>("rename-btn");
            if (renameBtn != null)
            {
                bool isEditable = item.NodeType == LayerNodeType.Layer;
                renameBtn.style.display = isEditable
                    ? DisplayStyle.Flex
                    : DisplayStyle.None;

                var renameIcon = element.Q<VisualElement>("rename-icon");
                if (renameIcon != null && _editIcon != null)
                    renameIcon.style.backgroundImage = new StyleBackground(_editIcon);

                if (isEditable)
                {
                    // The clickable is replaced, not added to, on every bind, so the closure
                    // captures this row's current item and the previous item's handler is dropped.
                    renameBtn.clickable = new Clickable(() =>
                        EnterRenameMode(element, item));
                }
            }

            // Visibility button — always visible
            var visIcon = element.Q<VisualElement>("visibility-icon");
            var visBtn = element.Q<Button>("visibility-btn");

            if (visIcon != null)
                UpdateVisibilityIcon(visIcon, item.IsVisibleSelf);

            if (visBtn != null)
            {
                // Toggles only the item's own visibility flag, then redraws the icon directly from
                // the new IsVisibleSelf value.
                visBtn.clickable = new Clickable(() =>
                {
                    LayerManager.Instance.SetVisibility(item, !item.IsVisibleSelf);
                    UpdateVisibilityIcon(visIcon, item.IsVisibleSelf);
                });
            }
        }

        /// <summary>
        /// Swaps the row's label for an inline TextField; every way out of editing goes through the
        /// FocusOut handler, which restores the label and decides whether to commit.
        /// </summary>
        private void EnterRenameMode(VisualElement row, LayerTreeItem item)
        {
            var nameLabel = row.Q<Label>("name");
            if (nameLabel == null) return;

            // Defensive: remove any existing rename field in this row before adding a new one
            var staleField = row.Q<TextField>("name-field");
            staleField?.RemoveFromHierarchy();

            // Build inline TextField
            var nameField = new TextField();
            nameField.AddToClassList("layer-name-field");
            nameField.name = "name-field";
            nameField.SetValueWithoutNotify(item.Name);

            // Insert after label, hide label
            int labelIndex = row.IndexOf(nameLabel);
            // Inserting right after the label puts the field in the label's place in the row
            // layout while the label is hidden.
            row.Insert(labelIndex + 1, nameField);
            nameLabel.style.display = DisplayStyle.None;

            // Suppress shortcut processing while typing
            if (ToolManager.Instance != null)
                ToolManager.Instance.UITextFieldHasFocus = true;

            // Captured by both callbacks; Escape sets it before blurring so the FocusOut handler
            // sees it and skips committing.
            bool cancel = false;

            // Focus and select all text on the next scheduler tick
            nameField.schedule.Execute(() =>
            {
                nameField.Focus();
                nameField.SelectAll();
            }).StartingIn(0);

            nameField.RegisterCallback<KeyDownEvent>(evt =>
            {
                // Enter and Escape both end editing by blurring, and StopPropagation keeps the key
                // from reaching handlers further up.
                if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter)
                {
                    nameField.Blur();
                    evt.StopPropagation();
                }
                else if (evt.keyCode == KeyCode.Escape)
                {
                    cancel = true;
                    nameField.Blur();
                    evt.StopPropagation();
                }
            });

            nameField.RegisterCallback<FocusOutEvent>(_ =>
            {
                // Trimmed before comparing, so "  Roads " becomes "Roads" and a whitespace-only
                // entry becomes empty and is ignored.
                string newName = nameField.value?.Trim();

                // Remove field and restore label
                if (ToolManager.Instance != null)
                    ToolManager.Instance.UITextFieldHasFocus = false;
                // The field is removed and the label restored before any command runs, on commit
                // and cancel alike.
                nameField.RemoveFromHierarchy();
                nameLabel.style.display = DisplayStyle.Flex;

                if (cancel) return;
                // An empty or unchanged name issues no command at all.
                if (string.IsNullOrEmpty(newName) || newName == item.Name) return;

                CommandManager.Instance.Execute(new RenameLayerCommand(item, newName));
            });
        }

        /// <summary>
        /// If the matching texture is missing, the previous background image stays, but the hidden
        /// class is still toggled so styling reflects the state.
        /// </summary>
        private void UpdateVisibilityIcon(VisualElement icon, bool isVisible)
        {
            var bg = isVisible ? _visibleIcon : _hiddenIcon;
            if (bg != null)
                icon.style.backgroundImage = new StyleBackground(bg);
            icon.EnableInClassList("layer-visibility-icon--hidden", !isVisible);
        }

        /// <summary>
        /// Recurses depth first; leaves are created without a child list. Each Id becomes the
        /// TreeView id, so Ids must be unique across the whole tree.
        /// </summary>
        private TreeViewItemData<LayerTreeItem> BuildTreeData(LayerTreeItem item)
        {
            if (item.Children.Count == 0)
                return new TreeViewItemData<LayerTreeItem>(item.Id, item);

            var children = new List<TreeViewItemData<LayerTreeItem>>();
            foreach (var child in item.Children)
            {
                children.Add(BuildTreeData(child));
            }
            return new TreeViewItemData<LayerTreeItem>(item.Id, item, children);
        }

        private void OnAddClicked()
        {
            // The selected layer (or the layer containing a selected Area)
            // becomes the parent of the new layer.
            var parent = GetSelectedLayer();
            // With nothing selected, or a selection that is neither a Layer nor an Area, parent is
            // null.
            LayerManager.Instance.CreateLayer(parent: parent);
        }

        private void OnDeleteClicked()
        {
            if (_treeView == null) return;

            var indices = _treeView.selectedIndices;
            var itemsToRemove = new List<LayerTreeItem>();
            foreach (var index in indices)
            {
                var item = _treeView.GetItemDataForIndex<LayerTreeItem>(index);
                if (item != null) itemsToRemove.Add(item);
            }

            // Filter out any selected item whose ancestor is also in the set, so we don't
            // double-delete (e.g. user ctrl-selected a Layer and one of its Areas).
            itemsToRemove.RemoveAll(item => HasAncestorIn(item, itemsToRemove));

            // Area nodes with an area reference are deleted through DeleteAreaCommand; every other
            // node, including an Area without a reference, goes through DeleteLayerCommand. Each
            // item runs as its own command.
            foreach (var item in itemsToRemove)
            {
                if (item.NodeType == LayerNodeType.Area && item.AreaRef != null)
                {
                    var areaCmd = new DeleteAreaCommand(item.AreaRef);
                    CommandManager.Instance.Execute(areaCmd);
                }
                else
                {
                    var layerCmd = new DeleteLayerCommand(item);
                    CommandManager.Instance.Execute(layerCmd);
                }
            }
        }

        /// <summary>
        /// Walks the parent chain up to the root and checks each ancestor against the list. For a
        /// selection {L, A} where A.Parent is L, A returns true and is dropped while L stays.
        /// </summary>
        private static bool HasAncestorIn(LayerTreeItem item, List<LayerTreeItem> set)
        {
            var p = item.Parent;
            while (p != null)
            {
                if (set.Contains(p)) return true;
                p = p.Parent;
            }
            return false;
        }
    }
}
