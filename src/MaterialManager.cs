/*
 * Assigns shared materials to the renderers of network junctions, points and segments, in a plain
 * and a selected form. Each method first creates the two type-keyed override dictionaries if they
 * are null. For junctions and segments it then uses the entry for the item's type name when one
 * exists. Otherwise it falls back to a material held by the instance fetched at type
 * initialization; if that instance is null, the renderer keeps its current material. All state is
 * static and shared by every caller.
 */
using System.Collections.Generic;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using UnityEngine;

public class MaterialManager
{ 
    /// <summary>
    /// Read once when the type is initialized, so a null here makes every fallback branch leave the
    /// renderer unchanged for the rest of the run.
    /// </summary>
    private static ALMAManagerV2 almaInstance = ALMAInstance.GetInstance();
    /// <summary>
    /// Keyed by the ToString of a junction type or a segment road type; an entry overrides the
    /// fallback material for that type.
    /// </summary>
    private static Dictionary<string, Material> MaterialsUnselectedDictionary;
    private static Dictionary<string, Material> MaterialsSelectedDictionary;
    
    /// <summary>
    /// Creates both dictionaries at once, so a null check on either one is enough before a lookup
    /// in the other.
    /// </summary>
    private static void SetupMaterials()
    {
        MaterialsUnselectedDictionary = new Dictionary<string, Material>();
        MaterialsSelectedDictionary = new Dictionary<string, Material>();
    }

    // for road junction
    public static void SetMaterialFor(AlmaJunction junction, GameObject go)
    {
        if (MaterialsUnselectedDictionary == null)
        {
            SetupMaterials();
        }

        // The junction type's name is the key; a type with an entry skips the per-type fallback
        // below.
        if (MaterialsUnselectedDictionary.ContainsKey(junction.Type.ToString()))
        {
            go.GetComponent<Renderer>().sharedMaterial = MaterialsUnselectedDictionary[junction.Type.ToString()];
        }

        else
        {
            // BenchExit, Crusher and Stockpile get their own material; any other type falls back to the
            // junction material.
            if (almaInstance != null)
                go.GetComponent<Renderer>().sharedMaterial =
                    junction.Type == LocationType.BenchExit
                        ? almaInstance.locationLoadMaterial
                        : junction.Type == LocationType.Crusher
                            ? almaInstance.locationDumpMaterial
                            : junction.Type == LocationType.Stockpile
                                ? almaInstance.locationStockpileMaterial
                                : almaInstance.locationJunctionMaterial;
        }
    }

    /// <summary>
    /// Selected junctions without an entry all get one fallback material, whatever their type,
    /// unlike the per-type unselected case.
    /// </summary>
    public static void SetSelectedMaterialFor(AlmaJunction junction, GameObject go)
    {
        if (MaterialsSelectedDictionary == null)
        {
            SetupMaterials();
        }

        if (MaterialsSelectedDictionary.ContainsKey(junction.Type.ToString()))
        {
            go.GetComponent<Renderer>().sharedMaterial = MaterialsSelectedDictionary[junction.Type.ToString()];
        }

        else
        {
            if (almaInstance != null)
                go.GetComponent<Renderer>().sharedMaterial = almaInstance.selectedLocationMaterial;
        }
    }

    // for road point
    public static void SetMaterialFor(AlmaPoint point, GameObject go)
    {
        // Points have no dictionary lookup, so this setup only makes sure the dictionaries exist.
        if (MaterialsUnselectedDictionary == null)
        {
            SetupMaterials();
        }

        if (almaInstance != null)
            go.GetComponent<Renderer>().sharedMaterial = almaInstance.pointMaterial;
    }

    public static void SetSelectedMaterialFor(AlmaPoint point, GameObject go)
    {
        if (MaterialsSelectedDictionary == null)
        {
            SetupMaterials();
        }

        if (almaInstance != null)
            go.GetComponent<Renderer>().sharedMaterial = almaInstance.selectedPointMaterial;
    }

    // for road segments
    public static void SetMaterialFor((AlmaPoint, AlmaPoint) segment, GameObject go, ReadOnlyAlmaNet net)
    {
        if (MaterialsUnselectedDictionary == null)
        {
            SetupMaterials();
        }

        // The segment's road type, taken from the net as a string, is the key; it is fetched once
        // to test and again to read.
        if (MaterialsUnselectedDictionary.ContainsKey(net.GetAlmaSegmentRoadTypes(segment).ToString()))
        {
            go.GetComponent<Renderer>().sharedMaterial =
                MaterialsUnselectedDictionary[net.GetAlmaSegmentRoadTypes(segment).ToString()];
        }

        else
        {
            if (almaInstance != null)
            {
                // Slope is compared by magnitude, so uphill and downhill count alike: -0.15 gives
                // 0.15 > 0.12 and the steep material, while exactly 0.12 is not steep.
                if (System.Math.Abs(AlmaPoint.GetSlope(segment.Item1, segment.Item2)) > 0.12)
                {
                    go.GetComponent<Renderer>().sharedMaterial = almaInstance.steepSegmentMaterial;
                    // Returning here stops the plain segment material below from overwriting the
                    // steep one.
                    return;
                }

                go.GetComponent<Renderer>().sharedMaterial = almaInstance.segmentMaterial;
            }
        }
    }

    public static void SetSelectedMaterialFor((AlmaPoint, AlmaPoint) segment, GameObject go, ReadOnlyAlmaNet net)
    {
        if (MaterialsSelectedDictionary == null)
        {
            SetupMaterials();
        }

        // Selected segments ignore slope in the fallback: steep or not, they get one selected
        // material.
        if (MaterialsSelectedDictionary.ContainsKey(net.GetAlmaSegmentRoadTypes(segment).ToString()))
        {
            go.GetComponent<Renderer>().sharedMaterial =
                MaterialsSelectedDictionary[net.GetAlmaSegmentRoadTypes(segment).ToString()];
        }

        else
        {
            if (almaInstance != null)
                go.GetComponent<Renderer>().sharedMaterial = almaInstance.selectedSegmentMaterial;
        }
    }
}
