/*
 * Collector building that grows food crops. Update first finds the three state sprites among its
 * children. After that, each frame it checks the hothouse's crop slots against the board's crop
 * instances to see whether anything is growing or ripe. It then moves the collector state between
 * Idle, Collecting and Collect and shows one matching sprite. DoCollect creates a food collectible
 * from a local estimate and sends a reclaim task to the server, and a flag blocks more requests
 * until the callback runs. On success the callback applies the server state, replaces collectible
 * values with the server reward, runs base collection, and removes the reclaimed crops from both
 * the board and their slots.
 */
using System;
using System.Collections.Generic;
using Game.Docs.Shared;
using Game.Tasks;
using Framework.Utils;
using Framework.Utils.Tasks;
using Game;


public class HothouseBehaviour : CollectorBehaviour
{
    // ------------------------------------------------------------------------
    // Members
    // ------------------------------------------------------------------------
    private float _duration;
    /// <summary>
    /// Found by child name in Update rather than Awake; the state logic waits until all three
    /// exist.
    /// </summary>
    private UnityEngine.GameObject _stateEmptyImage;
    private UnityEngine.GameObject _stateInProgressImage;
    private UnityEngine.GameObject _stateFullImage;

    // Hack for avoiding duplicated request.
    private bool _bAwaitingReclamation = false;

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

        // The search is repeated every frame until all three sprites are found; that frame itself
        // does no state update.
        if (_stateInProgressImage == null || _stateEmptyImage == null || _stateFullImage == null)
        {
            _stateEmptyImage = Framework.Utils.Scene.SearchForChildByGameObject(gameObject, GameConstants.StrHothouseEmptySprite);
            _stateInProgressImage = Framework.Utils.Scene.SearchForChildByGameObject(gameObject, GameConstants.StrHothouseInProgressSprite);
            _stateFullImage = Framework.Utils.Scene.SearchForChildByGameObject(gameObject, GameConstants.StrHothouseFullSprite);
        }

        else
        {
            HothouseInstance hothouse = BuildingInstance as HothouseInstance;

            bool readyToCollect = false;
            bool isInProgress = false;

            foreach (Game.Docs.Shared.CropSlot cropSlot in hothouse.CropSlots)
            {
                // Empty slots are skipped. A slot whose id is missing from CropInstances is also
                // ignored.
                if (cropSlot.CropsInstanceId != System.Guid.Empty)
                {
                    CropInstance cropInstance = null;
                    if (BoardBehaviour.Instance.ZooBoard.CropInstances.TryGetValue(cropSlot.CropsInstanceId, out cropInstance))
                    {
                        // Any crop found counts as in progress, even one that is already ripe.
                        isInProgress = true;

                        float secondsLeft = TimeSpanGame.SecondsLeft(cropInstance.DateToCollect);

                        if (secondsLeft <= 0f)
                        {
                            readyToCollect = true;
                        }
                    }
                }
            }
            // Example: the building is in Collect but nothing is ripe any more. It goes to
            // Collecting if crops remain and to Idle if none do.
            if (State == eCollectorState.Collect && !readyToCollect)
            {
                SetState((isInProgress ? eCollectorState.Collecting : eCollectorState.Idle));
            }

            // Idle with a ripe crop goes to Collecting and returns early, so Collect is reached on
            // the next frame and the sprites wait until then.
            if (State == eCollectorState.Idle && readyToCollect)
            {
                SetState(eCollectorState.Collecting);
                return;
            }

            // This check comes after the Idle check, so Collecting can still move to Collect in
            // the same frame.
            if (State == eCollectorState.Collecting && readyToCollect)
            {
                SetState(eCollectorState.Collect);
            }

            // The three cases exclude each other. SetActive is called only when the wanted sprite
            // is inactive, so stable frames change nothing.
            if (readyToCollect && _stateFullImage.activeSelf == false)
            {
                _stateFullImage.SetActive(true);
                _stateInProgressImage.SetActive(false);
                _stateEmptyImage.SetActive(false);
            }

            else if (readyToCollect == false && isInProgress && _stateInProgressImage.activeSelf == false)
            {
                _stateFullImage.SetActive(false);
                _stateInProgressImage.SetActive(true);
                _stateEmptyImage.SetActive(false);
            }

            else if (readyToCollect == false && isInProgress == false && _stateEmptyImage.activeSelf == false)
            {
                _stateFullImage.SetActive(false);
                _stateInProgressImage.SetActive(false);
                _stateEmptyImage.SetActive(true);
            }
        }
    }


    public override void Init()
    {

        // If any slot is empty, the building starts in Collecting. A hothouse with every slot
        // filled keeps its current state.
        HothouseInstance hothouse = BuildingInstance as HothouseInstance;

        if (hothouse != null)
        {
            foreach (Game.Docs.Shared.CropSlot cropSlot in hothouse.CropSlots)
            {
                if (cropSlot.CropsInstanceId == System.Guid.Empty)
                {
                    SetState(eCollectorState.Collecting);
                    break;
                }
            }
        }
    }


    public override void DoCollect()
    {
        if (_bAwaitingReclamation == false)
        {
            // Request the reward to the server.
            HothouseInstance hothouse = BuildingInstance as HothouseInstance;
            List<Guid> items;
            // Casting to int cuts off the fraction, so 12.7 becomes 12. This local amount is
            // replaced by Reward.Food when the server answers.
            float value = hothouse.GetFoodToCollect(true, out items);
            // Clearing first leaves exactly one collectible for the callback to fill with the
            // server value.
            _collectiblesBehaviour.Clear();
            AddCollectibleBehaviour(ObjectFactory.CreateCollectible((int)value, eCurrencyType.food));

            ReclaimMapItemTask task = new ReclaimMapItemTask(Guid.Empty, BuildingInstance, Guid.Empty);
            task.OnTaskEnded += OnReclaimMapItemTaskEnded;

            TaskManager.Instance.AddTask(task);

            // Reset in the callback. Until then, more calls to DoCollect do nothing.
            _bAwaitingReclamation = true;
        }
    }

    // Respond to current reward.
    void OnReclaimMapItemTaskEnded(Framework.Utils.Tasks.TaskResult result)
    {
        // Cleared before the result is checked, so failures and unexpected result types also allow
        // another request.
        _bAwaitingReclamation = false;
        if (result is ReclaimMapItemTaskResult)
        {
            ReclaimMapItemTaskResult reclaimMapItemTaskResult = result as ReclaimMapItemTaskResult;
            // On failure nothing else changes; the collectible stays in the list until the next
            // DoCollect clears it.
            if (reclaimMapItemTaskResult.IsOK)
            {
                BoardBehaviour.Instance.ApplyNewServerUserState(reclaimMapItemTaskResult.NewServerUserState);

                // Each collectible takes the server amount for its currency; any other currency
                // type keeps the value it already had.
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

                // Runs only after the values are replaced, so base collection works with the
                // server's amounts and not the local estimate.
                base.DoCollect();

                HothouseInstance hothouse = BuildingInstance as HothouseInstance;
                // For each reclaimed id, every slot is checked, and the crop instance that matches
                // is removed from the board.
                foreach (Guid id in reclaimMapItemTaskResult.ReclaimedItems)
                {
                    foreach (Game.Docs.Shared.CropSlot cropSlot in hothouse.CropSlots)
                    {
                        CropInstance cropInstance = null;

                        if (BoardBehaviour.Instance.ZooBoard.CropInstances.TryGetValue(cropSlot.CropsInstanceId,out cropInstance))
                        {
                            if (cropInstance != null)
                            {
                                if (cropInstance.Id.Equals(id))
                                {
                                    BoardBehaviour.Instance.ZooBoard.RemoveInstance(cropInstance);

                                    // Emptying the slot makes Update stop counting this crop, so
                                    // the state can fall back to Collecting or Idle.
                                    cropSlot.CropsInstanceId = System.Guid.Empty;
                                }
                            }
                        }
                    }
                }
                // Cleared only on success; after a failed request the collectible is removed by
                // the next DoCollect.
                _collectiblesBehaviour.Clear();
            }
        }
    }
    #endregion
}
