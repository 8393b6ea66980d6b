/*
 * Collector building for research. Outside visit mode, Update compares research slots with the
 * board's investigation instances and keeps the state at Collect while any research is finished,
 * and Idle otherwise. DoCollect runs base collection first, then sends a reclaim task that
 * includes the gate shop's id when one exists. On success the callback applies the server state,
 * sets collectible values from the reward, turns each reclaimed research into a bought upgrade
 * while emptying its slot, then updates zoo stats and decoration bonuses.
 */
using System.Collections.Generic;
using Game.Docs.Shared;
using Game.Tasks;
using Framework.Utils;
using Framework.Utils.Tasks;

public class InvestigationCenterBehaviour : CollectorBehaviour
{
    // ------------------------------------------------------------------------
    // Members
    // ------------------------------------------------------------------------

    private float _duration;
    

    #region CollectorBehaviour

    public override eCurrencyType CurrencyType
    {
        get
        {
            return eCurrencyType.food;
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Update()
    {
        base.Update();

        // In visit mode the state is left untouched, so collection cannot change while viewing
        // another board.
        if (!BoardBehaviour.Instance.IsVisitMode)
        {
            InvestigationCenterInstance investigationCenter = BuildingInstance as InvestigationCenterInstance;

            bool readyToCollect = false;

            foreach (Game.Docs.Shared.InvestigationSlot slot in investigationCenter.InvestigationSlots)
            {
                // Empty slots and ids missing from InvestigationInstances never count as ready.
                if (slot.InvestigationInstanceId != System.Guid.Empty)
                {
                    InvestigationInstance investigationInstance = null;
                    if (BoardBehaviour.Instance.ZooBoard.InvestigationInstances.TryGetValue(slot.InvestigationInstanceId,out investigationInstance))
                    {
                        float secondsLeft = TimeSpanGame.SecondsLeft(investigationInstance.DateToCollect);

                        if (secondsLeft <= 0f)
                        {
                            readyToCollect = true;
                        }
                    }
                }
            }

            // Only Collect and Idle are used here. A Collecting state set by Init becomes one of
            // them on the first frame outside visit mode.
            if (readyToCollect && State != eCollectorState.Collect)
            {
                SetState(eCollectorState.Collect);
            }

            else if (readyToCollect == false && State != eCollectorState.Idle)
            {
                SetState(eCollectorState.Idle);
            }
        }
    }


    public override void Init()
    {

        // If any slot is empty, the building starts in Collecting; if every slot is full, the
        // state is left as it was.
        InvestigationCenterInstance investigationCenter = BuildingInstance as InvestigationCenterInstance;

        if (investigationCenter != null)
        {
            foreach (Game.Docs.Shared.InvestigationSlot slot in investigationCenter.InvestigationSlots)
            {
                if (slot.InvestigationInstanceId == System.Guid.Empty)
                {
                    SetState(eCollectorState.Collecting);
                    break;
                }
            }
        }
    }

    public override void DoCollect()
    {
        // Base collection runs before the server answers. Each call sends a new reclaim task,
        // because nothing here waits for the previous one.
        base.DoCollect();

        ShopInstance gateInstance = null;

        // Checks every shop and keeps the last one with the "Gate" archetype; if there is none,
        // the task gets Guid.Empty.
        foreach (KeyValuePair<System.Guid,ShopInstance> current in BoardBehaviour.Instance.ZooBoard.ShopInstances)
            if (current.Value.ArchetypeID == "Gate")
                gateInstance = current.Value;

        // Sends this building and the gate's id, or Guid.Empty when no gate was found, to the
        // server.
        ReclaimMapItemTask task = new ReclaimMapItemTask(System.Guid.Empty, BuildingInstance, gateInstance != null ? gateInstance.Id : System.Guid.Empty);

        task.OnTaskEnded += OnReclaimMapItemTaskEnded;

        TaskManager.Instance.AddTask(task);
    }

    // Respond to current reward.
    void OnReclaimMapItemTaskEnded(Framework.Utils.Tasks.TaskResult result)
    {
        // Only a ReclaimMapItemTaskResult that reports IsOK changes anything; any other result
        // leaves the board and collectibles as they are.
        if (result is ReclaimMapItemTaskResult)
        {
            ReclaimMapItemTaskResult reclaimMapItemTaskResult = result as ReclaimMapItemTaskResult;
            if (reclaimMapItemTaskResult.IsOK)
            {
                BoardBehaviour.Instance.ApplyNewServerUserState(reclaimMapItemTaskResult.NewServerUserState);
                
                // Each collectible takes the server amount for its currency; other currency types
                // keep their value.
                foreach (CollectibleBehaviour current in _collectiblesBehaviour)
                {
                    current.SetValid();
                    switch (current.Type)
                    {
                        case eCurrencyType.coins:
                            {
                                current.Value = (int)reclaimMapItemTaskResult.Reward.Coins;
                            }
                            break;
                        case eCurrencyType.premiumCoins:
                            {
                                current.Value = (int)reclaimMapItemTaskResult.Reward.PremiumCoins;
                            }
                            break;
                        case eCurrencyType.food:
                            {
                                current.Value = (int)reclaimMapItemTaskResult.Reward.Food;
                            }
                            break;
                        case eCurrencyType.experience:
                            {
                                current.Value = (int)reclaimMapItemTaskResult.Reward.Experience;
                            }
                            break;
                    }
                }

                // For each reclaimed id, every slot is checked, and the matching research is
                // removed from the board.
                InvestigationCenterInstance investigationCenter = BuildingInstance as InvestigationCenterInstance;
                foreach (System.Guid id in reclaimMapItemTaskResult.ReclaimedItems)
                {
                    foreach (Game.Docs.Shared.InvestigationSlot investigationSlot in investigationCenter.InvestigationSlots)
                    {
                        InvestigationInstance investigationInstance = null;

                        // A slot whose id is not in the dictionary is skipped, including an
                        // already empty slot.
                        if (BoardBehaviour.Instance.ZooBoard.InvestigationInstances.TryGetValue(investigationSlot.InvestigationInstanceId, out investigationInstance))
                        {
                            if (investigationInstance != null)
                            {
                                if (investigationInstance.Id.Equals(id))
                                {
                                    BoardBehaviour.Instance.ZooBoard.RemoveInstance(investigationInstance);

                                    investigationSlot.InvestigationInstanceId = System.Guid.Empty;
                                    // Each reclaimed research becomes a bought upgrade.
                                    BoardBehaviour.Instance.ZooBoard.AddBoughtUpgrade(investigationInstance.ArchetypeID);

                                }
                            }
                        }
                    }
                }

                // update Zoo stat
                BoardBehaviour.Instance.UpdateServerZooStats(BoardBehaviour.Instance.ZooBoard.ZooStats, new List<ZooStats.eStat>());
                // Decoration bonuses are recomputed with the new upgrades.
                BoardBehaviour.Instance.UpdateDecorationBonuses();
                // Runs after the upgrades are recorded, so stats and bonuses include them; the
                // collectibles are cleared only on success.
                _collectiblesBehaviour.Clear();
            }
        }
    }
    #endregion
}
