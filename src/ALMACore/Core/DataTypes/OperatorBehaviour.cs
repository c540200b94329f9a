namespace ALMACore.Core.DataTypes
{
    /// <summary>
    /// How the operator drives the truck along a route. Only the default behaviour exists: the
    /// truck is driven at the steady speed the truck, the road and the speed limit allow.
    /// </summary>
    public class OperatorBehaviour
    {
        public static OperatorBehaviour Default => new OperatorBehaviour();
    }
}
