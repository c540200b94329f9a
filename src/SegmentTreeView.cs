using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Class used to maintain the tree view for segment visibility, including the logic
/// </summary>
public class SegmentTreeView
{
    /// <summary>
    /// Referance to main class for communication
    /// </summary>
    public MainUI main;
    // List to store data
    public List<TreeViewItemData<SegmentTreeClass>> list = new List<TreeViewItemData<SegmentTreeClass>>();
    private TreeView treeView;
    private bool visibilityToggled;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="main"></param>
    public SegmentTreeView(MainUI main)
    {
        this.main = main;
    }

    /// <summary>
    /// Main setup of this tree
    /// </summary>
    /// <param name="root"></param>
    public void InitialiseSegmentTreePanel (VisualElement root)
    {
        SetupSegmentTreeView(root);
    }

    /// <summary>
    /// Creates the tree and the logic for the item creation. click selection, binding
    /// </summary>
    /// <param name="container"></param>
    public void SetupSegmentTreeView (VisualElement container)
    {
        treeView = new TreeView();
        treeView.AddToClassList("almaTreeView");
        treeView.SetRootItems<SegmentTreeClass>(list);
        // Removing the handler before adding it keeps it from being registered twice.
        treeView.selectionChanged -= TreeView_selectionChanged;
        treeView.selectionChanged += TreeView_selectionChanged;
        treeView.makeItem = () =>
            {
                var itemContainer = new VisualElement()
                {
                    style = { flexDirection = FlexDirection.Row }
                };

                Toggle toggle = new Toggle();
                toggle.name = "almaToggle";
                toggle.AddToClassList("almaToggle");

                Label label = new Label();
                label.name = "almaLabel";
                label.AddToClassList("almaLabel");

                itemContainer.Add(toggle);
                itemContainer.Add(label);

                // Same remove then add pattern, so each made row holds a single double click
                // handler.
                itemContainer.UnregisterCallback<PointerDownEvent>(HandleDoubleClickEdit);
                itemContainer.RegisterCallback<PointerDownEvent>(HandleDoubleClickEdit);

                return itemContainer;
            };
        treeView.bindItem = (element, index) =>
        {
            SegmentTreeClass itemData = treeView.GetItemDataForIndex<SegmentTreeClass>(index);
            Toggle toggle = element.Q<Toggle>("almaToggle");
            // Rows are recycled across indexes, so the handler stored in userData from the last
            // binding is removed first; otherwise one toggle would flip several nodes.
            if (toggle.userData is EventCallback<ChangeEvent<bool>> oldCallback)
                toggle.UnregisterValueChangedCallback(oldCallback);
            EventCallback<ChangeEvent<bool>> callback = (ChangeEvent<bool> evt) => ToggleVisibility(evt, itemData);
            // Setting the value without notify keeps the binding itself from firing
            // ToggleVisibility.
            toggle.SetValueWithoutNotify(itemData.IsVisible);
            toggle.RegisterValueChangedCallback(callback);
            // The handler is kept here so the next binding of this row can unregister it.
            toggle.userData = callback;

            element.Q<Label>("almaLabel").text = itemData.Name;
        };
        treeView.Rebuild();
        container.Add(treeView);
    }

    /// <summary>
    /// Tells the main UI about the newly selected items when a change hapens
    /// </summary>
    /// <param name="selectedItems"></param>
    private void TreeView_selectionChanged(IEnumerable<object> selectedItems)
    {
        // If visibility is toggled, makes all items visible and resets visiblity toggle
        if (visibilityToggled)
        {
            foreach (var child in list)
            {
                treeView.GetItemDataForId<SegmentTreeClass>(child.id).IsVisible = true;
            }
            visibilityToggled = false;
            treeView.RefreshItems();
        }
        // Sends gameobjects to main UI
        var gameObjectList = new List<GameObject>();
        foreach (var item in selectedItems)
        {
            if (item is SegmentTreeClass node)
            {
                AddGameObjects(gameObjectList, node);
            }
        } 
        // The main UI receives every leaf GameObject beneath each selected node, not the nodes
        // themselves.
        main.SetSelectedSegments(gameObjectList);
    }

    /// <summary>
    /// Adds gameobjects if checks if they want a leaf we can access. uses recursion to gather
    /// </summary>
    /// <param name="gameObjects"></param>
    /// <param name="node"></param>
    private void AddGameObjects(List<GameObject> gameObjects, SegmentTreeClass node)
    {
        if (node.Children != null)
        {
            foreach (var child in node.Children)
            {
                AddGameObjects(gameObjects, child);
            }
        }
        else
        {
            // Only leaves add entries, so selecting a branch gathers all of its segments.
            gameObjects.Add (node.LeafGO);
        }
    }

    /// <summary>
    /// Gets the seleociton index for use in main
    /// </summary>
    /// <returns></returns>
    public int GetSelectedIndex()
    {
        return treeView.selectedIndex;
    }

    /// <summary>
    /// Helper to recreate the seggment tree using the segmentVisibility List
    /// </summary>
    private void buildFromList()
    {
        var toFlatten = main.SegmentVisibilityElement;
        // IDs begin at 0 and move forward by each root's subtree size, so IDs are unique across
        // all roots.
        int nextID = 0;
        foreach (var child in toFlatten)
        {
            var result = child.CreateTreeViewChildren(nextID);
            list.Add(result.Item2);
            nextID += result.Item1;
        }
    }

    /// <summary>
    /// fully refreshes the elements in the tree
    /// </summary>
    public void UI_RebuildItems()
    {
        // Clearing first stops roots from being added a second time when this is called again.
        list.Clear();
        buildFromList();
        treeView.SetRootItems<SegmentTreeClass>(list);
        treeView.Rebuild();
    }

    /// <summary>
    /// Refreshes the items if positons change, but not the items themselves
    /// </summary>
    public void UI_RefreshItems()
    {
        treeView.RefreshItems();
    }

    /// <summary>
    /// Logic for chaning the visibility of an item
    /// </summary>
    /// <param name="evt"></param>
    /// <param name="itemData"></param>
    private void ToggleVisibility (ChangeEvent<bool> evt, SegmentTreeClass itemData)
    {
        // The node's current state is flipped instead of taking evt.newValue, and because the row
        // was bound to IsVisible both should agree.
        itemData.IsVisible = !itemData.IsVisible;
        // A refresh is needed because children and parents shown in other rows may have changed.
        treeView.RefreshItems();
    }

    /// <summary>
    /// Does nothing
    /// </summary>
    /// <param name="evt"></param>
    /// <param name="selectedIndex"></param>
    private void ToggleSurfaceVisibility(ChangeEvent<bool> evt, int selectedIndex = -1)
    {
    }

    /// <summary>
    /// Only checks the index, changes nothing
    /// </summary>
    /// <param name="evt"></param>
    /// <param name="selectedIndex"></param>
    private void ChangeName(ChangeEvent<string> evt, int selectedIndex = -1)
    {
        if (selectedIndex >= 0 && selectedIndex < list.Count)
        {
        }
    }

    /// <summary>
    /// Logic for a 'soft' double click, changing visiblity of all slected segments
    /// or switches back to visible all segments
    /// </summary>
    /// <param name="evt"></param>
    private void HandleDoubleClickEdit(PointerDownEvent evt)
    {
        // Makes sure that there is data and that its not the right button being clicked
        if (treeView.selectedIndex >= 0 && evt.button == (int)MouseButton.LeftMouse)
        {
            // On a double click
            if (evt.clickCount >= 2)
            {
                
                List<SegmentTreeClass> selectedNodes = treeView.selectedItems.Select(s => (SegmentTreeClass)s).ToList();

                // Toggles visibility of all elements
                foreach (var child in list)
                {
                    // On the first double click every root is hidden, and on the second every root
                    // is shown; visibilityToggled says which one comes next.
                    treeView.GetItemDataForId<SegmentTreeClass>(child.id).IsVisible = visibilityToggled;
                }
                // Then sets visible any slected nodes
                foreach(var node in selectedNodes)
                {
                    // This runs after the hide-all, so the selected nodes stay visible while the
                    // rest are hidden.
                    node.IsVisible = true;
                }
                // Changes visibility toggled, to rever back if another
                // Double click occurs
                visibilityToggled = !visibilityToggled;
                treeView.RefreshItems();
            }
        }
    }
}
