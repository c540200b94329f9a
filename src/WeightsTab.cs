/*
 * Presents an equipment's front and rear axle weights, empty and loaded, as editable values scaled
 * by 0.001, and derives the axle deltas, empty and gross vehicle weight and payload from them.
 * WeightsTable gives one WeightsClass to the UI container and, on each field change, recomputes
 * the derived values from a clone holding the new value. GetObject scales the four axle values
 * back into a new EquipmentWeight.
 */
using ALMACore.Equipment;
using ALMACore.UiHelper;
using UnityEngine.UIElements;

//Class for data binding in Weights editor sub-UI
public class WeightsClass
{
    public double FrontEmpty;
    public double FrontLoaded;
    public double RearEmpty;
    public double RearLoaded;

    public double FrontDelta;
    public double RearDelta;
    public double EVW;
    public double GVW;
    public double Payload;

    //constructs from weights object
    private const double scalar = 0.001;
    public WeightsClass(EquipmentWeight data)
    {
        FrontEmpty = data.FrontAxle.Empty*scalar;
        FrontLoaded = data.FrontAxle.Loaded*scalar;
        RearEmpty = data.RearAxle.Empty*scalar;
        RearLoaded = data.RearAxle.Loaded*scalar;
        
        UpdateCalculatedFields();
    }

    //returns a properly initialized weights object from itself.
    public EquipmentWeight Data => new(FrontEmpty/scalar, RearEmpty/scalar, FrontLoaded/scalar, RearLoaded/scalar);

    /// <summary>
    /// Takes values that are already scaled, so Clone copies them without rescaling.
    /// </summary>
    public WeightsClass(double fe, double fl, double re, double rl)
    {
        FrontEmpty = fe;
        FrontLoaded = fl;
        RearEmpty = re;
        RearLoaded = rl;
        UpdateCalculatedFields();
    }
    //produces a deep copy of itself
    public WeightsClass Clone()
    {
        return new WeightsClass(FrontEmpty, FrontLoaded, RearEmpty, RearLoaded);
    }

    /// <summary>
    /// With front 40 empty and 60 loaded and rear 30 and 110, FrontDelta is 20, RearDelta 80, EVW
    /// 70, GVW 170 and Payload 100.
    /// </summary>
    public void UpdateCalculatedFields()
    {
        FrontDelta = FrontLoaded - FrontEmpty;
        RearDelta = RearLoaded - RearEmpty;
        EVW = FrontEmpty + RearEmpty;
        GVW = FrontLoaded + RearLoaded;
        Payload = GVW - EVW;
    }

    
}
//table for editor weights
public class WeightsTable : IValidator
{
    //typeclass data
    public EquipmentWeight data;
    //data used for managing databoud values
    private WeightsClass weightsData;

    public WeightsTable(EquipmentWeight data)
    {
        this.data = data;
        weightsData = new WeightsClass(data);

    }
    //creates equipmentweights from valid values curented in UI fields
    public EquipmentWeight GetObject()
    {
        // Reads the scaled values held in weightsData, not the data field passed to the
        // constructor, so edits appear only in the returned object.
        return weightsData.Data;
    }

    public (bool, string) IsValid()
    {
        return GetObject().IsValid();
    }

    //setups default values and calbacks
    public void SetupWeightsTable(VisualElement container)
    {
        // The container's data source is weightsData, the same object GetObject reads.
        container.dataSource = weightsData;
        DoubleField frontEmptyField = container.Q<DoubleField>("FrontEmptyField");
        DoubleField rearEmptyField = container.Q<DoubleField>("RearEmptyField");
        DoubleField frontLoadedField = container.Q<DoubleField>("FrontLoadedField");
        DoubleField rearLoadedField = container.Q<DoubleField>("RearLoadedField");

        frontEmptyField.RegisterValueChangedCallback(FrontEmptyChanged);
        rearEmptyField.RegisterValueChangedCallback(RearEmptyChanged);
        frontLoadedField.RegisterValueChangedCallback(FrontLoadedChanged);
        rearLoadedField.RegisterValueChangedCallback(RearLoadedChanged);
    }
    //the following all clone the weigthsdata for updating each value in UI.
    //============================================================================
    private void RearLoadedChanged(ChangeEvent<double> evt)
    {
        // The change event carries the new value, so it is applied to a clone to compute the
        // totals; only the five derived fields are copied back, and the edited axle value in
        // weightsData is not set here.
        WeightsClass temp = weightsData.Clone();
        temp.RearLoaded = evt.newValue;
        temp.UpdateCalculatedFields();
        weightsData.RearDelta = temp.RearDelta;
        weightsData.FrontDelta = temp.FrontDelta;
        weightsData.GVW = temp.GVW;
        weightsData.EVW = temp.EVW;
        weightsData.Payload = temp.Payload;
    }

    private void FrontLoadedChanged(ChangeEvent<double> evt)
    {
        WeightsClass temp = weightsData.Clone();
        temp.FrontLoaded = evt.newValue;
        temp.UpdateCalculatedFields();
        weightsData.RearDelta = temp.RearDelta;
        weightsData.FrontDelta = temp.FrontDelta;
        weightsData.GVW = temp.GVW;
        weightsData.EVW = temp.EVW;
        weightsData.Payload = temp.Payload;
    }

    private void RearEmptyChanged(ChangeEvent<double> evt)
    {
        WeightsClass temp = weightsData.Clone();
        temp.RearEmpty = evt.newValue;
        temp.UpdateCalculatedFields();
        weightsData.RearDelta = temp.RearDelta;
        weightsData.FrontDelta = temp.FrontDelta;
        weightsData.GVW = temp.GVW;
        weightsData.EVW = temp.EVW;
        weightsData.Payload = temp.Payload;
    }

    private void FrontEmptyChanged(ChangeEvent<double> evt)
    {
        WeightsClass temp = weightsData.Clone();
        temp.FrontEmpty = evt.newValue;
        temp.UpdateCalculatedFields();
        weightsData.RearDelta = temp.RearDelta;
        weightsData.FrontDelta = temp.FrontDelta;
        weightsData.GVW = temp.GVW;
        weightsData.EVW = temp.EVW;
        weightsData.Payload = temp.Payload;
    }
    //===================================================================

}
