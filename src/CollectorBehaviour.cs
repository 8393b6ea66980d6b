using System.Collections.Generic;
using Game.Docs.Shared;

/// <summary>
/// Base of the buildings that produce something to collect. Subclasses move the state through
/// Collecting and Collect in their Update and their reclaim callbacks; the base collect only leaves
/// the Collect state.
/// </summary>
public abstract class CollectorBehaviour : PlaceableBehaviour
{
    private eCollectorState _state = eCollectorState.Idle;

    /// <summary>
    /// Collectibles spawned by a collect and still waiting for the server reward; the subclass
    /// callbacks give them the reward values and clear the list.
    /// </summary>
    protected List<CollectibleBehaviour> _collectiblesBehaviour = new List<CollectibleBehaviour>();

    public abstract eCurrencyType CurrencyType { get; }

    public eCollectorState State
    {
        get { return _state; }
    }

    protected float CalculateCoinsCap
    {
        get
        {
            HabitatInstance habitatInstance = BuildingInstance as HabitatInstance;
            return habitatInstance != null ? habitatInstance.CalculateCoinsCap() : 0f;
        }
    }

    protected float CalculateXPCap
    {
        get
        {
            HabitatInstance habitatInstance = BuildingInstance as HabitatInstance;
            return habitatInstance != null ? habitatInstance.CalculateXPCap() : 0f;
        }
    }

    public void StartCollecting()
    {
        SetState(eCollectorState.Collecting);
    }

    public virtual bool CanCollect()
    {
        return true;
    }

    /// <summary>
    /// Leaves the Collect state so that taps and auto-collect do not collect again while the server
    /// answers.
    /// </summary>
    public virtual void DoCollect()
    {
        SetState(eCollectorState.Idle);
    }

    protected void SetState(eCollectorState state)
    {
        _state = state;
    }

    /// <summary>
    /// The collectible starts at this building and is kept until the reclaim answer.
    /// </summary>
    protected void AddCollectibleBehaviour(CollectibleBehaviour collectibleBehaviour)
    {
        collectibleBehaviour.transform.position = transform.position;
        _collectiblesBehaviour.Add(collectibleBehaviour);
    }
}
