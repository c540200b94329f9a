/*
 * Groups float properties and their bool enabler properties under one category name.
 */
using ALMACore.HaulNet.Optimiser;
using UnityEngine.UIElements;

public class AlmaUiPropertyCategory
{
    public string Namexyz;
    public AlmaUiProperty<float>[] PropertyValues;
    public AlmaUiProperty<bool>[] PropertyEnablers;
}
