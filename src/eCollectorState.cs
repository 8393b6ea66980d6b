/// <summary>
/// Where a CollectorBehaviour is in its cycle: Collecting while it fills, Collect once it can be
/// collected, CollectVisitor for a habitat a visitor may collect from.
/// </summary>
public enum eCollectorState
{
    Idle,
    Collecting,
    Collect,
    CollectVisitor
}
