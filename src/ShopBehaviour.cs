/*
 * Drives a coin-producing building through a cycle of Collecting and Collect states. While
 * Collecting and operative, Update derives the shown total from the stored amount plus elapsed
 * seconds times yield, and switches to Collect once the total passes the cap. In Collect it
 * collects by itself when the board enables auto-collect outside visit mode. DoCollect spawns a
 * coin collectible and queues a reclaim task, whose handler applies the server state, fills in the
 * rewards and returns the shop to Collecting.
 */
using Framework.Utils.Logging;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Board;
using Game.Docs;
using Game.Docs.Shared;
using Game.Tasks;
using UnityEngine;
using System;

public class ShopBehaviour : CollectorBehaviour
{
    [SerializeField] private float _coins;
    [SerializeField] private float _bonus;

    public override eCurrencyType CurrencyType
    {
        get
        {
            return eCurrencyType.coins;
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Update()
    {
        base.Update();

        // Example: 10 stored coins, 30 elapsed seconds and a yield of 0.5 per second give 25; with
        // a cap of 20 the value is clamped to 20 and the state becomes Collect, which stops
        // accumulation in this branch.
        if (State == eCollectorState.Collecting && BuildingInstance != null && BuildingInstance.ConstructionState == BuildingInstance.eConstructionState.Operative)
        {
			float seconds = (float)(TimeSpanGame.Now() - BuildingInstance.LastCoinsAccumDate).TotalSeconds;        
			if(seconds < 0){
				_coins = 0;
			}

			var shop = BuildingInstance as ShopInstance;

            _coins = shop.CoinsAccumulated + (seconds * shop.YieldPerSec);
			_bonus = shop.SpeedBonusByItemsBought;

		    if (_coins > shop.CalculateCoinsCap())
            {
				_coins = shop.CalculateCoinsCap();

                SetState(eCollectorState.Collect);
            }
        }
		else if(State == eCollectorState.Collect && BoardBehaviour.Instance.ZooBoard.AutoCollectEnabled && !BoardBehaviour.Instance.IsVisitMode)
        {
            DoCollect();
		}
	}

    public override void Init()
    {        
        SetState(eCollectorState.Collecting);
    }

    /// <summary>
    /// Resets the shop after the server has collected on its behalf: no task is queued and pending
    /// collectibles are dropped.
    /// </summary>
    public void DoCollectFromServerAutoCollectResponse()
    {
        _coins = 0;
        _collectiblesBehaviour.Clear();
        SetState(eCollectorState.Collecting);
    }

    public override void DoCollect()
    {
        ShopInstance shop = BuildingInstance as ShopInstance;
        if (shop != null)
        {
            base.DoCollect();

            // The collectible starts with the locally computed amount; OnReclaimMapItemTaskEnded
            // overwrites its value with the server reward.
            AddCollectibleBehaviour(ObjectFactory.CreateCollectible((int)shop.CoinsGenerated(), eCurrencyType.coins));
            
            ReclaimMapItemTask task = new ReclaimMapItemTask(Guid.Empty, BuildingInstance, Guid.Empty);
            // The handler is attached before queuing, so it is in place whenever the task ends.
            task.OnTaskEnded += OnReclaimMapItemTaskEnded;
        
            TaskManager.Instance.AddTask(task);
        }
    }

    public override void Deploy()
    {
        base.Deploy();        
        SetState(eCollectorState.Collecting);
    }

    /// <summary>
    /// On success the server user state is applied before collectible values are set. On failure
    /// the collectibles are dropped and the shop goes back to Collecting.
    /// </summary>
    private void OnReclaimMapItemTaskEnded(TaskResult result)
    {
        var shop = BuildingInstance as ShopInstance;
        if (result is ReclaimMapItemTaskResult)
        {
            var reclaimResult = result as ReclaimMapItemTaskResult;

            if (reclaimResult.IsOK)
            {
                BoardBehaviour.Instance.ApplyNewServerUserState(reclaimResult.NewServerUserState);

                // Every pending collectible is marked valid and takes its value from the matching
                // reward field; types other than the four listed keep their earlier value.
                foreach (var collectible in _collectiblesBehaviour)
                {
                    collectible.SetValid();

                    switch (collectible.Type)
                    { 
                        case eCurrencyType.coins:
                            collectible.Value = (int)reclaimResult.Reward.Coins;
                            break;
                        case eCurrencyType.premiumCoins:
                            collectible.Value = (int)reclaimResult.Reward.PremiumCoins;
                            break;
                        case eCurrencyType.food:
                            collectible.Value = (int)reclaimResult.Reward.Food;
                            break;
                        case eCurrencyType.experience:
                            collectible.Value = (int)reclaimResult.Reward.Experience;
                            break;
                    }
                }

                _collectiblesBehaviour.Clear();
                SetState(eCollectorState.Collecting);
            }
            else
            {
                Log.Warning("OnReclaimMapItemTaskEnded() not IsOK: " + reclaimResult.ResultCode);
                _collectiblesBehaviour.Clear();
                SetState(eCollectorState.Collecting);
            }
        }
        else
        {
            // The collectibles and the state are left as they were.
            Log.Warning("OnReclaimMapItemTaskEnded() is not ReclaimMapItemTaskResult: " + result);
        }
    }
}
