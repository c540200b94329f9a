namespace ALMACore.Core.DataTypes
{
    /// <summary>
    /// The results of a simulation of several hauls. Named by the simulation table's tree view,
    /// which lists nothing from it yet.
    /// </summary>
    public class HaulageSimulationResults
    {
    }
}
