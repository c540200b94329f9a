/*
 * Shows console messages in a UI Toolkit ListView with per-type filtering. main.ConsoleElements
 * holds every message, while ConsoleTable.list holds only those whose type is currently shown and
 * serves as the ListView's items source. InitialiseConsolePanel must run first: on its first call
 * it wires the four filter toggles and the clear button, and on every call it creates a ListView
 * that UI_RebuildItems and UI_RefreshItems then use. Additions, trims and filter changes ask main
 * to queue a refresh, which only redraws list, or a rebuild, which recomputes list from
 * ConsoleElements.
 */
using ALMACore.Core.DataTypes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class ConsoleDataClass
{
    public string Message;
    public ALMAProgressType MessageType;
    public ConsoleDataClass() { }
    public ConsoleDataClass(string message, ALMAProgressType type = ALMAProgressType.INFO)
    {
        Message = message;
        MessageType = type;
    }
}

public class ConsoleTable
{

    //generate table elements from element for list filling

    public MainUI main;

    /// <summary>
    /// List for filtered list of displayed items
    /// </summary>
    public List<ConsoleDataClass> list;

    private ListView listView;
    private ScrollView scroll;
    /// <summary>
    /// Guards the toggle and button subscriptions so repeated InitialiseConsolePanel calls do not
    /// add duplicate handlers.
    /// </summary>
    private bool registerd = false;
    private readonly string pathToConsoleRowVisualTreeAsset = "UI/Main/MainBottom/ConsoleTab/ConsoleRow";

    /// <summary>
    /// These flags hold the inverse of their toggles: a toggle switched on hides that message type.
    /// </summary>
    private bool showInfo = true;
    private bool showWarning = true;
    private bool showError = true;
    private bool showSuccess = true;

    public ConsoleTable(MainUI main)
    {
        this.main = main;
        list = new List<ConsoleDataClass>();
    }
    private static bool IsVisible(ConsoleDataClass s, bool showInfo, bool showWarning, bool showError, bool showSuccess)
    {
        // A message whose type is none of the four listed is never visible.
        return (s.MessageType == ALMAProgressType.INFO && showInfo) || (s.MessageType == ALMAProgressType.WARNING && showWarning) || (s.MessageType == ALMAProgressType.ERROR && showError) || (s.MessageType == ALMAProgressType.SUCCESS && showSuccess);
    }

    public void UI_RebuildItems()
    {
        // A new list is built and handed to the ListView as itemsSource, so list and the view's
        // source stay the same object for later in-place adds and clears.
        list = new List<ConsoleDataClass>();
        if(main.ConsoleElements.Count > 0)
        {
            ConsoleDataClass[] visibleItems = main.ConsoleElements.Where(s => IsVisible(s, showInfo, showWarning, showError, showSuccess)).ToArray();
            if (visibleItems.Count() > 0) list.AddRange(visibleItems);
        } 
        
        // append it to the list
        listView.itemsSource = list;
        listView.RefreshItems();
        ResetScrollViewToEnd();
    }

    public void UI_RefreshItems()
    {
        listView.RefreshItems();
        ResetScrollViewToEnd();
    }

    private void ResetScrollViewToEnd()
    {
        if (scroll != null)
        {
            scroll.schedule.Execute(() => {
                // The scroll is set inside two nested scheduled callbacks, so it runs on a later
                // scheduler pass than the one in which the refresh was requested.
                scroll.schedule.Execute(() => { scroll.verticalScroller.value = scroll.verticalScroller.highValue; });
            });
        }
    }

    /// <summary>
    /// Does not add item to main.ConsoleElements; it only mirrors the item into list when its type
    /// is shown, then applies the size limit.
    /// </summary>
    public void ItemAdded(ConsoleDataClass item)
    {
        // only add to the UI if it is currently visible
        if (IsVisible(item, showInfo, showWarning, showError, showSuccess))
        {
            list.Add(item);
            main.QueueConsoleRefresh();
        }

        // Trimming example: a max of 100 and a minimum of 20 give removeCount 80, so once
        // ConsoleElements holds 101 items the oldest 80 are removed, leaving 21. If the minimum is
        // at least the max, removeCount is not positive and nothing is removed.
        if (CameraUiProperties.consoleLimitItems.Value)
        {
            int maxBeforeClear = Mathf.Max(1, (int)CameraUiProperties.consoleMaxItemsBeforeClear.Value);
            int minimumAfterClear = Mathf.Max(0, (int)CameraUiProperties.consoleMinimumListAfterClear.Value);
            int removeCount = maxBeforeClear - minimumAfterClear;

            if (main.ConsoleElements.Count > maxBeforeClear && removeCount > 0)
            {
                // Only ConsoleElements is trimmed here; the queued rebuild then recomputes list
                // from it.
                main.ConsoleElements.RemoveRange(0, removeCount);
                main.QueueConsoleRebuild();
            }
        }
    }

    public void InitialiseConsolePanel(VisualElement root)
    {
        if (!registerd)
        {
            root.Q<Toggle>("infoToggle").RegisterValueChangedCallback(InfoToggled);
            root.Q<Toggle>("warningToggle").RegisterValueChangedCallback(WarningToggled);
            root.Q<Toggle>("errorToggle").RegisterValueChangedCallback(ErrorToggled);
            root.Q<Toggle>("successToggle").RegisterValueChangedCallback(SuccessToggled);
            root.Q<Button>("ClearConsoleButton").clicked += ClearButton_clicked;
            registerd = true;
            scroll = root.Q<ScrollView>();
        }

        var ConsolePanel = root.Q<VisualElement>("ConsolePanel");
        SetupConsoleListView(ConsolePanel);
    }

    private void SuccessToggled(ChangeEvent<bool> evt)
    {
        showSuccess = !evt.newValue;
        // A rebuild is queued only if some message of this type exists, since otherwise the
        // filtered list would not change.
        if (main.ConsoleElements.Where(s => s.MessageType == ALMAProgressType.SUCCESS).Count() > 0) main.QueueConsoleRebuild();
    }

    private void ErrorToggled(ChangeEvent<bool> evt)
    {
        showError = !evt.newValue;
        if (main.ConsoleElements.Where(s => s.MessageType == ALMAProgressType.ERROR).Count() > 0) main.QueueConsoleRebuild();
    }

    private void WarningToggled(ChangeEvent<bool> evt)
    {
        showWarning = !evt.newValue;
        if (main.ConsoleElements.Where(s => s.MessageType == ALMAProgressType.WARNING).Count() > 0) main.QueueConsoleRebuild();
    }

    private void InfoToggled(ChangeEvent<bool> evt)
    {
        showInfo = !evt.newValue;
        if (main.ConsoleElements.Where(s => s.MessageType == ALMAProgressType.INFO).Count() > 0) main.QueueConsoleRebuild();
    }

    private void ClearButton_clicked()
    {
        main.ConsoleElements.Clear();
        // list is cleared in place, so the ListView still points at it and a refresh is enough.
        list.Clear();
        main.QueueConsoleRefresh();
    }

    public void SetupConsoleListView(VisualElement listViewContainer)
    {
        var ConsoleRowTemplate = Resources.Load<VisualTreeAsset>(pathToConsoleRowVisualTreeAsset);
        ListView listView = new ListView();
        listView.virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight;
        listView.itemsSource = list;
        listView.makeItem = () => ConsoleRowTemplate.CloneTree();
        listView.bindItem = (e, i) => BindItem(e, i);
        this.listView = listView;

        listViewContainer.Add(listView);
    }
    private void BindItem(VisualElement element, int index)
    {
        element.ClearBindings();

        // Indexes past the end of list leave the row unbound instead of throwing.
        if (index >= list.Count) return;

        var icon = element.Q<VisualElement>("icon");
        // Rows are reused, so every class is dropped and the base class re-added before the class
        // for this message type is added.
        icon.ClearClassList();
        icon.AddToClassList("almaConsoleRowIcon");

        switch (list[index].MessageType)
        {
            case ALMAProgressType.INFO:
                icon.AddToClassList("almaTextFieldConsoleInfo");
                break;
            case ALMAProgressType.SUCCESS:
                icon.AddToClassList("almaTextFieldConsoleSuccess");
                break;
            case ALMAProgressType.WARNING:
                icon.AddToClassList("almaTextFieldConsoleWarning");
                break;
            case ALMAProgressType.ERROR:
                icon.AddToClassList("almaTextFieldConsoleError");
                break;
        }

        element.userData = index;
        element.dataSource = list[index];
    }
}
