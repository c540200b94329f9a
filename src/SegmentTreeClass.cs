using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Stores a segment with it's visibility status
/// A tree can be formed of these objects and spawned on to the UI
/// </summary>
/// 
public class SegmentTreeClass: IComparable<SegmentTreeClass>
{
    private bool visibibility;
    public string Name { get; set; }
    public List<SegmentTreeClass> Children { get; set; }

    /// <summary>
    /// Visibility conrol cuntions which goes through all leaves of the tree and sets the visibility of the GameObject
    /// </summary>
    #region VisibilityStuff
    public bool IsVisible {
        get
        {
            // Leaves and branches share this field, so a branch reports the last value set on it,
            // not a summary of its children.
            return visibibility;
        }
        set
        {
            // Setting a branch cascades down every descendant, so only leaves end up touching
            // GameObjects.
            visibibility = value;
            if (Children == null)
            {
                // Only leaves carry a LeafGO; a leaf built without one would throw here.
                LeafGO.SetActive(value);
            }
            if(Children != null)
            {
                foreach(var child in Children)
                {
                    child.IsVisible = value;
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Creates all the TreeViiewData needed for a branch below the current one
    /// </summary>
    /// <param name="startID">ID of the current node</param>
    /// <returns>Returns the number of leaves beneth this current segment and TreeViewData with that segment and all children</returns>
    public (int, TreeViewItemData<SegmentTreeClass>) CreateTreeViewChildren(int startID)
    {
        // Sets up the children nodes
        var childs = new List<TreeViewItemData<SegmentTreeClass>>();
        // Starts at 1 because startID itself is taken by this node. With two leaf children, they
        // get startID+1 and startID+2 and the call returns 3.
        int nextID = 1;
        if(Children != null)
        {
            foreach(SegmentTreeClass child in Children)
            {
                var result = child.CreateTreeViewChildren(startID + nextID);
                // Item1 is the size of the child's whole subtree, so the next sibling's IDs begin
                // after every descendant and IDs stay unique across the tree.
                nextID += result.Item1;
                childs.Add(result.Item2);
            }
        }
        // Returns the next ID needed and the current node
        return (nextID, new TreeViewItemData<SegmentTreeClass>(startID, this, childs));
    }

    /// <summary>
    /// Spawns a tree using alma segments, by sorting them into groups
    /// </summary>
    /// <param name="segmentData"></param>
    /// <param name="net"></param>
    /// <returns>Returns a list which is all the branches of the tree</returns>
    public static List<SegmentTreeClass> SpawnTree(
        Dictionary<GameObject, (ALMACore.HaulNet.Optimiser.AlmaPoint, ALMACore.HaulNet.Optimiser.AlmaPoint)> segmentData, 
        ALMACore.HaulNet.Optimiser.ReadOnlyAlmaNet net
        )
    {
        var toReturn = new List<SegmentTreeClass>();
        // Groups segments by road type and then by group name, segment name and generator
        foreach (var typeGroup in segmentData.GroupBy(s => { 
            // Segments with no entry in RoadTypes are put under Other instead of being dropped.
            if (!net.RoadTypes.TryGetValue (s.Value, out var type))
            {
                return ALMACore.HaulNet.SegmentRoadType.Other;
            }
            else return type;
        }))
        {
            var nameGroup =  typeGroup.GroupBy(s => 
            {
                if(!net.Names.TryGetValue(s.Value, out var name))
                {
                    // Missing names fall back to the Default entry at every level, so unnamed
                    // segments still end up together in one branch.
                    return ALMACore.HaulNet.Optimiser.AlmaNet.AlmaSegmentName.Default.GroupName;
                }
                else return name.GroupName;
            });

            // Level one of four: road type, then group name, then segment name, then generator,
            // with leaves below.
            SegmentTreeClass baseTreeClass = new SegmentTreeClass(typeGroup.Key.ToString());
            toReturn.Add(baseTreeClass);

            foreach (var groupName in nameGroup)
            {
                var orrignalGroup = groupName.GroupBy(s =>
                {
                    if (!net.Names.TryGetValue(s.Value, out var name))
                    {
                        return ALMACore.HaulNet.Optimiser.AlmaNet.AlmaSegmentName.Default.Name;
                    }
                    else return name.Name;
                });

                var nameTreeClass = new SegmentTreeClass(groupName.Key);
                baseTreeClass.AddChild(nameTreeClass);

                foreach (var orrignalGroupItem in orrignalGroup)
                {
                    var generatedGroup = orrignalGroupItem.GroupBy(s =>
                    {
                        if (!net.Names.TryGetValue(s.Value, out var name))
                        {
                            return ALMACore.HaulNet.Optimiser.AlmaNet.AlmaSegmentName.Default.GeneratedBy;
                        }
                        else return name.GeneratedBy;
                    });

                    var orrignalTreeClass = new SegmentTreeClass(orrignalGroupItem.Key);
                    nameTreeClass.AddChild (orrignalTreeClass);

                    foreach (var generatedGroupItem in generatedGroup)
                    {
                        var generatedTreeClass = new SegmentTreeClass(generatedGroupItem.Key);
                        orrignalTreeClass.AddChild(generatedTreeClass);
                        // Adding leaves to alma nodes

                        foreach (var item in generatedGroupItem)
                        {
                        // A leaf is labelled by its two end points, so two leaves with the same
                        // points show the same text.
                        var itemTreeClass = new SegmentTreeClass(item.Value.Item1.ToString() + "," + item.Value.Item2.ToString());
                            itemTreeClass.LeafGO = item.Key;
                            itemTreeClass.LeafAlmaSegment = item.Value;
                            generatedTreeClass.AddChild (itemTreeClass);
                        }
                    }
                }
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Spawns a tree using origional haul segments
    /// </summary>
    /// <param name="segmentData"></param>
    /// <returns>Returns a list which is all the branches of the tree</returns>
    public static List<SegmentTreeClass> SpawnTree(Dictionary<GameObject, ALMACore.HaulNet.HaulSegment> segmentData)
    {
        var toReturn = new List<SegmentTreeClass>();
        // Creates an embedded tree of group 1, group 2 and leaves using roadtype
        foreach (var roadType in segmentData.GroupBy(s => s.Value.GetRoadType()))
        { // Groups by road type
            // This overload builds only two grouping levels, road type then original name, with
            // leaves below.
            var roadTypeGroup = roadType.GroupBy(s => s.Value.OriginalName);
            SegmentTreeClass roadTypeNode = new SegmentTreeClass(roadType.Key.ToString());
            foreach (var group in roadTypeGroup)
            { // Groups made inside road type groups
                SegmentTreeClass nameNode = new SegmentTreeClass(group.Key);
                roadTypeNode.AddChild(nameNode);

                foreach (var item in group)
                {
                    // Leaves here hold the HaulSegment in LeafObj, whereas the other overload
                    // fills LeafAlmaSegment.
                    SegmentTreeClass leaf = new SegmentTreeClass(item.Value.OriginalID);
                    leaf.LeafGO = item.Key;
                    leaf.LeafObj = item.Value;
                    nameNode.AddChild(leaf);
                }
            }
            toReturn.Add(roadTypeNode);
        }
        // Return with to UI
        return toReturn;
    }

    /// <summary>
    /// Used when creating a child node
    /// </summary>
    /// <param name="node"></param>
    public void AddChild(SegmentTreeClass node)
    {
        // Children stays null until the first child is added; the rest of the code treats null
        // Children as meaning the node is a leaf.
        if (Children == null)
        {
            Children = new List<SegmentTreeClass>();
        }
        Children.Add(node);
    }

    /// <summary>
    /// Used to store referances to Leaf's HaulSegment
    /// </summary>
    private (ALMACore.HaulNet.Optimiser.AlmaPoint, ALMACore.HaulNet.Optimiser.AlmaPoint) LeafAlmaSegment;
    private ALMACore.HaulNet.HaulSegment LeafObj;

    /// <summary>
    /// Referance to the gameobject if it's a leaf
    /// </summary>
    public GameObject LeafGO;

    // Constructor
    public SegmentTreeClass(string name)
    {
        visibibility = true;
        Name = name;
    }

    // Compares based on name and visibilty
    public int CompareTo(SegmentTreeClass other)
    {
        // Ordered by Name first; ties are settled by visibility, with hidden before visible since
        // false sorts below true.
        var result = Name.CompareTo(other.Name);
        if (result == 0)
        {
            result = visibibility.CompareTo(other.visibibility);
        }
        return result;
    }
}
