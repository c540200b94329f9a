/*
 * Builds and shows the table of surface files being imported. Each path becomes a
 * SurfaceImportDataClass that owns a DXFTriangulation, and SurfaceImportTable lists these rows in
 * a MultiColumnListView. The calls go in this order: construction, then
 * InitialiseSurfaceImportPanel (which stores the root and builds the view), then InitialRead to
 * initialise the surfaces, then MainRead to read every file at once. Progress reports from the
 * reads update the rows and set a shared flag, and a 100 ms UI poll turns that flag into redraws.
 * When all reads end, the completion callback runs with true; Cancel empties the table and drops
 * the callback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelviNix;
using UnityEngine;
using UnityEngine.UIElements;
using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using ALMAAPI.UI;
using System;

/// <summary>
/// One import row, pairing the surface loaded from a file with the name, file name, group and
/// progress shown for it.
/// </summary>
public class SurfaceImportDataClass : IComparable<SurfaceImportDataClass>
{
    public DXFTriangulation Surface;
    public string Name { get; set; }
    public string FileName { get; set; }
    public string GroupName { get; set; }
    public float Progress { get;  set; }
    /// <summary>
    /// Shows "&lt;loading&gt;" until the surface reports Initialised, so the column can be drawn
    /// before InitialRead has run.
    /// </summary>
    public string Type
    {
        get
        {
            if (!Surface.Initialised)
                return "<loading>";
            return Surface.Type.ToString();
        }
    }

    public SurfaceImportDataClass(string file, string groupName, double resolution)
    {
        // Name and FileName are copied from the surface once here, so later renames are written to
        // both the row and the surface explicitly.
        Surface = new DXFTriangulation(file, resolution, int.MaxValue);
        Name = Surface.Name;
        FileName = Surface.FileName;
        GroupName = groupName;
    }

    /// <summary>
    /// string.CompareTo is culture-sensitive, so the order can differ between cultures; a null Name
    /// on this row throws.
    /// </summary>
    public int CompareTo(SurfaceImportDataClass other)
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

public class SurfaceImportTable
{
    private VisualElement root;

    /// <summary>
    /// Cancel sets this to null, so a cancelled import finishes MainRead without calling back.
    /// </summary>
    private System.Action<bool> CompleteAction;

    private string[] Files;
    public List<SurfaceImportDataClass> list;

    private MultiColumnListView multiColumnListView;
    private bool registerd;
    /// <summary>
    /// One slot per file, in the same order as Files and list, holding the latest progress value
    /// for that file.
    /// </summary>
    public float[] CompletionIntervals;
    public int Completion { get; private set; }

    private ALMAProgressHelper progressHelper;
    private bool needsRefresh;

    /// <summary>
    /// Afterwards list is null, so later calls that walk it, such as SetGroupName or Sort, throw;
    /// the progress callbacks in MainRead test list and skip the update instead.
    /// </summary>
    public void Cancel()
    {
        list.Clear();
        multiColumnListView.Clear();
        CompleteAction = null;
        list = null;
    }

    public SurfaceImportTable(string[] files, string groupName, Action<bool> completeAction, ALMAProgressHelper progress)
    {
        Files = files;
        CompletionIntervals = new float[Files.Length];

        list = new List<SurfaceImportDataClass>();
        foreach (var file in Files)
        {
            list.Add(new SurfaceImportDataClass(file, groupName, 0.00001));
        }
        CompleteAction = completeAction;

        progressHelper = progress;
    }

    public void SetGroupName(string name)
    {
        foreach (var item in list)
        {
            item.GroupName = name;
            // Both the row and its surface get the group, so the table and the surfaces returned
            // by GetSurfaces agree; the view must already exist for the refresh.
            item.Surface.GroupName = name;
        }
        multiColumnListView.RefreshItems();
    }

    public async Task InitialRead()
    {
        // Surfaces are initialised one after another on a thread-pool task, each awaited before
        // the next starts, so the caller is not blocked.
        await Task.Run(async () =>
        {
            foreach (var surface in list)
            {
                await surface.Surface.Initialise();
            }
        });
    }

    /// <summary>
    /// Needs the root and list view from InitialiseSurfaceImportPanel, since the redraw poll is
    /// scheduled on root.
    /// </summary>
    public async Task MainRead()
    {
        // Read the main data
        var tasks = new List<Task>();
        for (int i = 0; i < list.Count; i++)
        {
            // Copies the counter so each closure keeps its own row; the index is fixed when the
            // read starts, so reordering list during reads sends reports to whichever entry then
            // sits there.
            var index = i;
            Action<int> progressAction = progress =>
            {
                if (list != null && index >= 0 && index < list.Count)
                {
                    list[index].Progress = progress;
                    updateProgress(index, progress);
                }

                // Only marks the view dirty; the redraw happens in the scheduled poll.
                needsRefresh = true;
            };
            // All reads are started before any is awaited, so the files load concurrently.
            tasks.Add(list[index].Surface.ReadFile(progressAction, null, null));
        }

        // Polls every 100 ms and redraws at most once per poll, however many progress reports
        // arrived in between. The poll stops when the reads end, after one last redraw.
        var poll = root.schedule.Execute(() => { if (needsRefresh) { multiColumnListView.RefreshItems(); needsRefresh = false; } }).Every(100);

        await Task.WhenAll(tasks);
        poll.Pause();
        multiColumnListView.RefreshItems();

        if (CompleteAction != null)
            CompleteAction(true);
    }

    private void updateProgress(int index, int progress)
    {
        CompletionIntervals[index] = progress;
    }

    /// <summary>
    /// registerd is only set here, while a new list view is built and added on every call.
    /// </summary>
    public void InitialiseSurfaceImportPanel(VisualElement root)
    {
        this.root = root;
        if (!registerd)
        {
            registerd = true;
        }

        SetupSurfaceImportListView(root);
    }
    public void SetupSurfaceImportListView(VisualElement listViewContainer)
    {
        multiColumnListView = new MultiColumnListView()
        {
            bindingPath = "list",
            showBoundCollectionSize = false,
            virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
        };
        multiColumnListView.AddToClassList("almaMultiColumnListView");
        multiColumnListView.selectionType = SelectionType.None;

        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "Name",
            title = "Name",
            width = new Length(80, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new TextField(),
            bindCell = (e, i) =>
            {
                var text = (TextField)e;
                text.SetValueWithoutNotify(list[i].Name);
                // Cells are recycled for other rows, so the callback from the previous binding is
                // removed first; otherwise editing one cell would rename every row it was bound to
                // before.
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
            bindingPath = "Progress",
            title = "Progress",
            width = new Length(175, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new ProgressBar(),
            bindCell = (e, i) =>
            {
                ((ProgressBar)e).value = list[i].Progress;
            }
        });
        

        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "Type",
            title = "Type",
            width = new Length(120, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].Type
        });

        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "GroupName",
            title = "Group",
            width = new Length(120, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].GroupName
        });

        multiColumnListView.columns.Add(new Column()
        {
            bindingPath = "FileName",
            title = "Filename",
            width = new Length(175, LengthUnit.Pixel),
            stretchable = true,
            makeCell = () => new Label(string.Empty),
            bindCell = (e, i) => ((Label)e).text = list[i].FileName
        });

        multiColumnListView.itemsSource = list;
        listViewContainer.Add(multiColumnListView);
    }

    public DXFTriangulation[] GetSurfaces()
    {
        // Returns the surfaces in the current list order, carrying any renames and group changes
        // made through the table.
        return list.Select(s => s.Surface).ToArray();
    }

    /// <summary>
    /// Stores file i's value, counts completion, then reports 100 times the mean of all slots,
    /// truncated to int, to the progress helper if one was given.
    /// </summary>
    private void ProgressIncreased(ChangeEvent<float> evt, int i)
    {
        CompletionIntervals[i] = evt.newValue;
        CheckCompletion(evt);
        progressHelper?.Report((int)(100 * CompletionIntervals.Sum(s => s) / CompletionIntervals.Length));
    }

    private void CheckCompletion(ChangeEvent<float> evt)
    {
        // Each value of 99.99 or more adds one to Completion; when it reaches the file count, the
        // completion callback runs.
        if (evt.newValue >= 99.99f)
        {
            Completion++;
            if (Completion == Files.Length)
            {
                CompleteAction(true);
            }
        }
    }

    void ChangeName(ChangeEvent<string> evt, int selectedIndex = -1)
    {
        // Indexes outside list are ignored, including the -1 default.
        if (selectedIndex >= 0 && list.Count > selectedIndex)
        {
            list[selectedIndex].Name = evt.newValue;
            list[selectedIndex].Surface.Name = list[selectedIndex].Name;
        }
    }

    public void Sort()
    {
        // Orders rows by CompareTo; the view shows the new order only after its items are
        // refreshed or rebuilt.
        list.Sort((x, y) => x.CompareTo(y));
    }
}
