/*
 * Shows the surface tree in a UI Toolkit TreeView, where each row has a visibility toggle and a
 * name label. SetupSurfaceTreeView creates the view and must run before the other public methods,
 * which all use treeView. UI_RebuildItems fills the root list from main.SurfaceVisibilityElement
 * and gives each subtree its own range of IDs. A toggle change updates the node's IsVisible, which
 * cascades to its children, and then the rows are refreshed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class SurfaceTreeView
{
    public MainUI main;
    public List<TreeViewItemData<SurfaceTreeClass>> list;

    TreeView treeView;

    public SurfaceTreeView(MainUI main)
    {
        this.main = main;
        list = new List<TreeViewItemData<SurfaceTreeClass>>();
    }

    public void InitialiseSurfaceTreePanel(VisualElement root)
    {
        SetupSurfaceTreeView(root);
    }

    public void SetupSurfaceTreeView(VisualElement container)
    {
        treeView = new TreeView();
        treeView.AddToClassList("almaTreeView");
        treeView.SetRootItems(list);

        treeView.makeItem = () =>
        {
            var cell = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row
                }
            };

            var toggle = new Toggle
            {
                name = "almaToggle"
            };
            toggle.AddToClassList("almaToggle");

            var label = new Label
            {
                name = "almaLabel"
            };
            label.AddToClassList("almaLabel");

            cell.Add(toggle);
            cell.Add(label);
            return cell;
        };

        // Rows are recycled, so the previous callback kept in userData is removed before a new one
        // is added. Without this, one toggle would change several items.
        treeView.bindItem = (element, index) =>
        {
            var item = treeView.GetItemDataForIndex<SurfaceTreeClass>(index);

            var toggle = element.Q<Toggle>("almaToggle");
            if (toggle.userData is EventCallback<ChangeEvent<bool>> prevToggleCallback) 
                toggle.UnregisterValueChangedCallback(prevToggleCallback);
            var newToggleCallback = new EventCallback<ChangeEvent<bool>>(
                evt => ToggleVisibility(evt, item));
            // Setting the value without notifying keeps the bind step from firing
            // ToggleVisibility.
            toggle.SetValueWithoutNotify(item.IsVisible);
            toggle.RegisterValueChangedCallback(newToggleCallback);
            toggle.userData = newToggleCallback;


            element.Q<Label>("almaLabel").text = item.Name;
        };

        treeView.Rebuild();

        container.Add(treeView);
    }

    public int GetSelectedIndex()
    {
        // Returns -1 when no row is selected.
        return treeView.selectedIndex;
    }

    private void buildFromList()
    {
        var generator = main.SurfaceVisibilityElement;
        // IDs run on across roots. If the first root's subtree has 4 nodes, it takes IDs 0 to 3
        // and the second root starts at 4.
        int startID = 0;
        foreach (SurfaceTreeClass item in generator)
        {
            var nextItem = item.CreateTreeViewChildren(startID);
            list.Add(nextItem.Item2);
            startID += nextItem.Item1;
        }
    }

    public void UI_RebuildItems()
    {
        // Clearing first stops the previous roots from being added a second time.
        list.Clear();
        buildFromList();
        treeView.SetRootItems(list);
        treeView.Rebuild();
    }

    public void UI_RefreshItems()
    {
        treeView.RefreshItems();
    }

    private void ToggleVisibility(ChangeEvent<bool> evt, SurfaceTreeClass itemData)
    {
        // Inverts the stored flag instead of reading the event's value, and the change cascades to
        // descendants. RefreshItems then rebinds the visible rows so their toggles show the new
        // states.
        itemData.IsVisible = !itemData.IsVisible;
        treeView.RefreshItems();
    }

    private void ToggleSurfaceVisibility(ChangeEvent<bool> evt, int selectedIndex = -1)
    {
    }

    private void ChangeName(ChangeEvent<string> evt, int selectedIndex = -1)
    {
        if (selectedIndex >= 0)
        {
            var item = list.Count;
        }
    }

    private void HandleDoubleClickEdit(PointerDownEvent evt)
    {
        if (treeView.selectedIndex >= 0)
        {
            if (evt.button == 0)
            {
                var clicks = evt.clickCount;
            }
        }
    }
}
