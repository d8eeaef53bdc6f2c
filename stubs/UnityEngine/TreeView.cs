// Stand-in for Unity's UI Toolkit TreeView (not Unity's code): one row for each item whose parents
// are expanded, made with makeItem and bound with bindItem. A toggle on a parent's row expands or
// collapses it; a click on a row selects it, ctrl+click adds it to the selection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements;

/// <summary>
/// Unity's SelectionType also has a None value, which turns selection off; this stub has only
/// Single and Multiple.
/// </summary>
public enum SelectionType { Single, Multiple }

public struct TreeViewItemData<T>
{
    public TreeViewItemData(int id, T data, List<TreeViewItemData<T>> children = null)
    {
        this.id = id;
        this.data = data;
        this.children = children ?? new List<TreeViewItemData<T>>();
    }

    public int id { get; }
    public T data { get; }
    public IEnumerable<TreeViewItemData<T>> children { get; }
}

public class TreeView : VisualElement
{
    class Node
    {
        public int id;
        public object data;
        public List<Node> children;
    }

    List<Node> _roots = new();
    readonly List<(Node node, VisualElement row, VisualElement item)> _rows = new();
    readonly HashSet<int> _expanded = new(), _selected = new();

    public Func<VisualElement> makeItem { get; set; }
    public Action<VisualElement, int> bindItem { get; set; }
    public SelectionType selectionType { get; set; }
    /// <summary>
    /// fixedItemHeight is stored but nothing reads it here, while Unity lays out every row at this
    /// height.
    /// </summary>
    public float fixedItemHeight { get; set; }

    public IEnumerable<int> selectedIndices =>
        Enumerable.Range(0, _rows.Count).Where(i => _selected.Contains(_rows[i].node.id)).ToList();

    public T GetItemDataForIndex<T>(int index) =>
        index >= 0 && index < _rows.Count && _rows[index].node.data is T data ? data : default;

    // New items, all collapsed.
    public void SetRootItems<T>(IList<TreeViewItemData<T>> rootItems)
    {
        _roots = rootItems.Select(Convert).ToList();
        _expanded.Clear();
    }

    static Node Convert<T>(TreeViewItemData<T> item) =>
        new() { id = item.id, data = item.data, children = item.children.Select(Convert).ToList() };

    public bool IsExpanded(int id) => _expanded.Contains(id);

    // Expands the item alone; this stand-in does not follow expandAllChildren.
    public void ExpandItem(int id, bool expandAllChildren = false)
    {
        _expanded.Add(id);
        Rebuild();
    }

    /// <summary>
    /// Every shown row gets a new element from makeItem on each rebuild. Unity instead reuses a
    /// pool of bound elements for the rows in view.
    /// </summary>
    public void Rebuild()
    {
        Clear();
        _rows.Clear();
        AddRows(_roots);
        RefreshItems();
    }

    void AddRows(List<Node> nodes, int depth = 0)
    {
        foreach (var node in nodes)
        {
            var row = new VisualElement();
            row.AddToClassList("unity-tree-view__item");
            for (int i = 0; i < depth; i++)
            {
                var indent = new VisualElement();
                indent.AddToClassList("unity-tree-view__item-indent");
                row.Add(indent);
            }
            if (node.children.Count > 0)
            {
                var toggle = new Button { text = IsExpanded(node.id) ? "▾" : "▸" };
                toggle.AddToClassList("unity-tree-view__item-toggle");
                toggle.RegisterCallback<ClickEvent>(e =>
                {
                    e.StopPropagation();
                    if (!_expanded.Remove(node.id)) _expanded.Add(node.id);
                    Rebuild();
                });
                row.Add(toggle);
            }
            var item = makeItem();
            row.Add(item);
            row.RegisterCallback<ClickEvent>(_ =>
            {
                if (selectionType != SelectionType.Multiple || !Input.GetKey(KeyCode.LeftControl)) _selected.Clear();
                _selected.Add(node.id);
                ShowSelection();
            });
            Add(row);
            _rows.Add((node, row, item));
            if (IsExpanded(node.id)) AddRows(node.children, depth + 1);
        }
    }

    // Binds the rows again, keeping them and the expansion as they are.
    public void RefreshItems()
    {
        ShowSelection();
        for (int i = 0; i < _rows.Count; i++) bindItem(_rows[i].item, i);
    }

    void ShowSelection()
    {
        foreach (var (node, row, _) in _rows)
            row.EnableInClassList("unity-collection-view__item--selected", _selected.Contains(node.id));
    }
}
