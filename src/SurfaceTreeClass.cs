/*
 * Builds a three-level tree from a map of scene objects to triangulation data: one group node per
 * GroupName, one folder node under it per FolderName, and a leaf per surface.
 * CreateTreeViewChildren turns a node and its descendants into UI Toolkit tree items with
 * sequential IDs. Setting IsVisible passes the flag down the tree, and only leaves switch their
 * GameObject on or off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SurfaceTreeClass : IComparable<SurfaceTreeClass>
{
    public string Name { get; set; }
    public List<SurfaceTreeClass> Children { get; set; }
    private bool visibibility;

    /// <summary>
    /// Both are set only on leaves made by SpawnTree, and the IsVisible setter needs both of them.
    /// </summary>
    private SelviNix.DXFTriangulation LeafObj;
    private GameObject LeafGO;

    /// <summary>
    /// Numbers nodes depth-first, parent first, and returns how many nodes the subtree holds. For
    /// example, a node at startID 5 with two leaf children gets ID 5 and the children get 6 and 7;
    /// it returns a count of 3, so the caller's next ID is 8.
    /// </summary>
    public (int, UnityEngine.UIElements.TreeViewItemData<SurfaceTreeClass>) CreateTreeViewChildren(int startID)
    {
        List<UnityEngine.UIElements.TreeViewItemData<SurfaceTreeClass>> children = new List<UnityEngine.UIElements.TreeViewItemData<SurfaceTreeClass>>();
        int itemCount = 1;
        if (Children != null)
        {
            foreach (SurfaceTreeClass child in Children)
            {
                var childData = child.CreateTreeViewChildren(startID + itemCount);
                itemCount += childData.Item1;
                children.Add(childData.Item2);
            }
        }

        return new(itemCount, new UnityEngine.UIElements.TreeViewItemData<SurfaceTreeClass>(startID, this, children));
    }

    public static List<SurfaceTreeClass> SpawnTree(Dictionary<GameObject, SelviNix.DXFTriangulation> surfaceData)
    {
        List<SurfaceTreeClass> ret = new();
        // GroupBy yields keys in the order they first appear, so groups and folders follow the
        // dictionary's enumeration order.
        var groups = surfaceData.GroupBy(s => s.Value.GroupName);
        foreach (var group in groups)
        {
            var folders = group.GroupBy(d => d.Value.FolderName);
            SurfaceTreeClass groupNode = new(group.Key.ToString());

            foreach (var folder in folders)
            {
                SurfaceTreeClass folderNode = new(folder.Key);
                groupNode.AddChild(folderNode);
                foreach (var surface in folder)
                {
                    // Leaves never get children, so Children stays null, which is how IsVisible
                    // recognises a leaf.
                    SurfaceTreeClass surfaceNode = new(surface.Value.Name);
                    surfaceNode.LeafGO = surface.Key;
                    surfaceNode.LeafObj = surface.Value;

                    folderNode.AddChild(surfaceNode);
                }
            }
            ret.Add(groupNode);
        }
        return ret;
    }

    public bool IsVisible
    {
        get
        {
            return this.visibibility;
        }
        // Recursion overwrites every descendant's flag, so hiding a folder hides all its surfaces
        // even if some were shown before.
        set
        {
            this.visibibility = value;
            if (Children == null && LeafObj != null && LeafGO != null)
            {
                LeafGO.SetActive(value);
            }
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child.IsVisible = value;
                }
            }
        }
    }

    public void AddChild(SurfaceTreeClass node)
    {
        // The list is created lazily, which keeps Children null on leaves.
        if (Children == null)
        {
            Children = new List<SurfaceTreeClass>();
        }
        Children.Add(node);
    }

    public SurfaceTreeClass(string name)
    {
        this.visibibility = true;
        Name = name;
    }

    /// <summary>
    /// Sorts by name, and for equal names puts hidden nodes first, because false compares less than
    /// true.
    /// </summary>
    public int CompareTo(SurfaceTreeClass other)
    {
        var compare = Name.CompareTo(other.Name);
        if (compare == 0)
            compare = visibibility.CompareTo(other.visibibility);
        return compare;
    }
}
