/*
 * Shows loaded surfaces in an editable, multi-select table. SurfaceDataClass turns a
 * DXFTriangulation into display strings, and SurfaceTable lists the SurfaceDataClass objects held
 * by MainUI in a MultiColumnListView. Edits to visibility, group and name cells, and
 * double-clicks, are not applied to rows here. They are passed to MainUI by row index. The table
 * shows the results after UI_RefreshItems, or after UI_RebuildItems when rows are added or
 * removed. InitialiseSurfacePanel must run before any method that touches the view.
 */
using ALMAAPI.UI;
using SelviNix;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// A display snapshot of one surface: apart from visibility, each column is a string copied from
/// the surface at construction, so it does not follow later changes to the surface.
/// </summary>
public class SurfaceDataClass : System.IComparable<SurfaceDataClass>
{
    private bool visibibility;
    public bool IsVisible
    {
        get
        {
            return visibibility;
        }
        set
        {
            visibibility = value;
        }
    }
    public string Name { get; set; }
    public string GroupName { get; set; }
    public string Folder { get; set; }
    public string FileName { get; set; }
    public string Type { get; set; }
    public string Verticies { get; set; }

    public string Triangles { get; set; }

    public SurfaceDataClass(DXFTriangulation surface, bool activeInHierarchy)
    {
        // Visibility starts from the activeInHierarchy value the caller passes, not from the
        // surface.
        visibibility = activeInHierarchy;
        Name = surface.Name;
        Folder = surface.FolderName;
        GroupName = surface.GroupName;
        FileName = surface.FileName;
        Type = surface.Type.ToString();
        // N0 formats with group separators and no decimals, using the current culture.
        Verticies = surface.NumVerticies.ToString("N0");
        // The triangle count shown is NumTriangles divided by 3; for example, 3000 gives 1000,
        // written "1,000" in an English culture.
        Triangles = (surface.NumTriangles / 3).ToString("N0");
    }

    /// <summary>
    /// Same ordering as the import rows: Name first, then FileName on ties, culture-sensitive, and
    /// throwing on a null Name.
    /// </summary>
    public int CompareTo(SurfaceDataClass other)
    {
        // compare by name
        var result = Name.CompareTo(other.Name);
        // if name is the same, compare by file name
        if (result == 0)
        {
            result = FileName.CompareTo(other.FileName);
        }
        return result;
    }
}

public class SurfaceTable
{
    public MainUI main;
    /// <summary>
    /// The list object that main.SurfaceElements returned at construction; if main later replaces
    /// that property with a new list, this field and the view keep the old one.
    /// </summary>
    public List<SurfaceDataClass> list;
    /// <summary>
    /// IsVisible accepts every row, so this is all of main.SurfaceElements as a new array, read
    /// from the property on each access.
    /// </summary>
    public SurfaceDataClass[] GetFilteredList => main.SurfaceElements.Where(s => IsVisible(s)).ToArray();

    private MultiColumnListView multiColumnListView;
    private ScrollView scroll;
    private bool registerd;

    public SurfaceTable(MainUI main)
    {
        this.main = main;
        list = main.SurfaceElements;
    }

    /// <summary>
    /// Requires the view built by SetupSurfaceListView; the indices are positions in list.
    /// </summary>
    public IEnumerable<int> GetSelectedIndicies()
    {
        return multiColumnListView.selectedIndices;
    }

    bool IsVisible(SurfaceDataClass s)
    {
        return true;
    }

    public void UI_RebuildItems()
    {
        // Reassigns the source and recreates the rows, for when rows were added or removed;
        // UI_RefreshItems only rebinds existing cells to current values.
        multiColumnListView.itemsSource = list;
        multiColumnListView.Rebuild();
    }

    public void UI_RefreshItems()
    {
        multiColumnListView.RefreshItems();
    }

    private void ResetScrollViewToEnd()
    {
        if (scroll != null)
        {
            // The nested schedule defers the scroll by two scheduler passes, so it runs after
            // pending layout has had a chance to update highValue for new rows.
            scroll.schedule.Execute(() => scroll.schedule.Execute(() => scroll.verticalScroller.value = scroll.verticalScroller.highValue));
        }
    }

    public void InitialiseSurfacePanel(VisualElement root)
    {
        // The ScrollView is looked up only on the first call, but a new list view is built and
        // added on every call.
        if (!registerd)
        {
            registerd = true;
            scroll = root.Q<ScrollView>();
        }

        SetupSurfaceListView(root);
    }
    public void SetupSurfaceListView(VisualElement listViewContainer)
    {
        multiColumnListView = new MultiColumnListView()
        {
            bindingPath = "list",
            showBoundCollectionSize = false,
            virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
        };
        // Multiple selection feeds GetSelectedIndicies, but the double-click handler uses only
        // selectedIndex.
        multiColumnListView.selectionType = SelectionType.Multiple;

        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "IsVisible",
            title = "Visible",
            width = new Length(80, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Toggle(),
            bindCell = (e, i) =>
            {
                var toggle = (Toggle)e;
                toggle.SetValueWithoutNotify(list[i].IsVisible);
                toggle.AddToClassList("almaSurfaceToggle");
                // Cells are recycled for other rows, so the callback from the previous binding is
                // removed first; otherwise toggling one cell would also toggle every row it was
                // bound to before.
                if (toggle.userData is EventCallback<ChangeEvent<bool>> oldCallback)
                {
                    toggle.UnregisterValueChangedCallback(oldCallback);
                }
                // The lambda captures i, the row this binding is for, and that is the index main
                // receives.
                var callback = new EventCallback<ChangeEvent<bool>>(evt => ToggleSurfaceVisibility(evt, i));
                toggle.RegisterValueChangedCallback(callback);
                toggle.userData = callback;
            }
        });

        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "GroupName",
            title = "Group",
            width = new Length(175, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new TextField(string.Empty),
            bindCell = (e, i) =>
            {
                var text = (TextField)e;
                text.AddToClassList("almaSurfaceTextField");
                text.SetValueWithoutNotify(list[i].GroupName);
                // Same replacement of the stored callback as in the Visible column, here so that a
                // group edit reaches only the row currently bound.
                if (text.userData is EventCallback<ChangeEvent<string>> oldCallback)
                {
                    text.UnregisterValueChangedCallback(oldCallback);
                }
                var callback = new EventCallback<ChangeEvent<string>>(evt => ChangeGroupName(evt, i));
                text.RegisterValueChangedCallback(callback);
                text.userData = callback;
            }
        });

        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "Name",
            title = "Name",
            width = new Length(175, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new TextField(string.Empty),
            bindCell = (e, i) =>
            {
                var text = (TextField)e;
                text.AddToClassList("almaSurfaceTextField");
                text.SetValueWithoutNotify(list[i].Name);
                // Same callback replacement again, so a rename goes to main with this binding's
                // row only.
                if (text.userData is EventCallback<ChangeEvent<string>> oldCallback)
                {
                    text.UnregisterValueChangedCallback(oldCallback);
                }
                var callback = new EventCallback<ChangeEvent<string>>(evt => ChangeName(evt, i));
                text.RegisterValueChangedCallback(callback);
                text.userData = callback;
            }
        });

        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "Folder",
            title = "Folder",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].Folder
        });

        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "Type",
            title = "Type",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].Type
        });

        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "Verticies",
            title = "Verticies",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].Verticies
        });
        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "Triangles",
            title = "Triangles",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].Triangles
        });

        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "FileName",
            title = "Filename",
            width = new Length(400, LengthUnit.Pixel),
            stretchable = true,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].FileName
        });

        multiColumnListView.itemsSource = list;
        // The handler listens on the whole view, so a double-click anywhere in it acts on the
        // selected row, not necessarily the row under the pointer.
        multiColumnListView.RegisterCallback<PointerDownEvent>(HandleDoubleClickEdit);
        listViewContainer.Add(multiColumnListView);
    }

    void ToggleSurfaceVisibility(ChangeEvent<bool> evt, int selectedIndex = -1)
    {
        // Only the lower bound is checked here; main receives the index unchanged.
        if (selectedIndex >= 0)
        {
            main.SetSurfaceVisibility(selectedIndex, evt.newValue);
        }
    }
    void ChangeName(ChangeEvent<string> evt, int selectedIndex = -1)
    {
        // Out-of-range indices and the -1 default are ignored; main performs the rename.
        if (selectedIndex >= 0 && list.Count > selectedIndex)
        {
            main.ChangeSurfaceName(selectedIndex, evt.newValue);
        }
    }

    void ChangeGroupName(ChangeEvent<string> evt, int selectedIndex = -1)
    {
        // Same bounds check as ChangeName; main applies the new group to the surface at that
        // index.
        if (selectedIndex >= 0 && list.Count > selectedIndex)
        {
            main.ChangeSurfaceGroupName(selectedIndex, evt.newValue);
        }
    }

    /// <summary>
    /// Button 0 with a click count of two or more toggles the visibility of selectedIndex; nothing
    /// happens when no row is selected, since selectedIndex is then -1.
    /// </summary>
    void HandleDoubleClickEdit(PointerDownEvent evt)
    {
        if (multiColumnListView.selectedIndex < 0)
            return;
        if (evt.button == 0 && evt.clickCount >= 2)
        {
            main.ToggleSurfaceVisibility(multiColumnListView.selectedIndex);
        }
    }
}
