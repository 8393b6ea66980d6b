/*
 * A collector building that earns premium coins and swaps its model as the user's level crosses
 * three thresholds. In visit mode, the visited player's level is used instead. Start reads the
 * thresholds from global params. On each frame, Update rebuilds the visual when the level changes
 * and projects coins from the stored amount plus elapsed time. Reaching the cap switches the state
 * to Collect. Collecting spawns a collectible and queues a ReclaimMapItemTask. The task callback
 * applies the server state, fills in the collectible values and returns the building to
 * Collecting.
 */
using UnityEngine;
using System;

using Game.Docs.Shared;
using Game.Tasks;
using Framework.Utils.Tasks;
using Framework.Utils.Patterns;

public class WonderBehaviour : CollectorBehaviour
{
	public override eCurrencyType CurrencyType 
	{
		get { return eCurrencyType.premiumCoins; }
	}

	#region Variables
	GameObject _startVisualObject;
	GameObject _currentVisualObject;

	int _lastUserLevel;
	int _currentWonderLevel;	
	int wonderMinLevel;
	int wonderLevel2;
	int wonderLevel3;

	Vector3 initPos;
	#endregion
	
	#region Public methods
	/// <summary>
	/// Determines if the wonder is unlocked.
	/// </summary>
	/// <returns><c>true</c> if this instance is unlocked; otherwise, <c>false</c>.</returns>
	public bool IsUnlocked()
	{		
		// The comparison is strict, so a user exactly at UnlockLevel is still locked.
		return BoardBehaviour.Instance.User.Level > UnlockLevel;
	}

	/// <summary>
	/// Gets the unlock level.
	/// </summary>
	/// <value>The unlock level.</value>
	public int UnlockLevel
	{
		get 
		{ 
			// This is the top tier threshold. It stays zero until Start has read the global
			// params.
			return wonderLevel3;
		}
	}
	#endregion

	[SerializeField]
	float _coins;
		
	public override void DoCollect()
	{
		WonderInstance wonderInstance = BuildingInstance as WonderInstance;
		
		if (wonderInstance != null)
		{
			base.DoCollect();

			// The collectible is created with the local CoinsGenerated amount.
			// OnReclaimMapItemTaskEnded later overwrites its value with the server reward.
			AddCollectibleBehaviour(ObjectFactory.CreateCollectible((int)wonderInstance.CoinsGenerated(), eCurrencyType.premiumCoins));

			ReclaimMapItemTask task = new ReclaimMapItemTask(Guid.Empty, BuildingInstance, System.Guid.Empty);
			// The handler is attached before the task is handed to TaskManager.
			task.OnTaskEnded += OnReclaimMapItemTaskEnded;
			
			TaskManager.Instance.AddTask(task);		
		}
	}	

	#region MonoBehaviour
	
	protected override void Start ()
	{		
		base.Start();
		
		// These thresholds map levels to tiers, with strict comparisons. For example, min = 5,
		// level2 = 10 and level3 = 15: level 12 gives tier 2, level 15 gives tier 2, and level 16
		// gives tier 3.
		wonderMinLevel = (int)BoardBehaviour.Instance.ZooDatabase.GetGlobalParam("UnlockWonderBuildingLevel1");
		wonderLevel2 = (int)BoardBehaviour.Instance.ZooDatabase.GetGlobalParam("UpgradeWonderBuildingLevel2");
		wonderLevel3 = (int)BoardBehaviour.Instance.ZooDatabase.GetGlobalParam("UpgradeWonderBuildingLevel3");

        BoxCollider boxCollider = GetComponent<BoxCollider>();

        // Statue
        boxCollider.center = new Vector3(-3.22f, 0.01f, -0.82f);

        Transform t = transform.GetChild(0).transform.GetChild(0).transform;

        // Saved so tier 3 can restore this child after tier 0 has moved it to its own offset.
        initPos = t.localPosition;
    }
	
	// Update is called once per frame
	protected override void Update () 
	{        
        base.Update();

        if (BoardBehaviour.Instance != null)
		{			
			int userLevel = BoardBehaviour.Instance.User.Level;

			if (BoardBehaviour.Instance.IsVisitMode && BoardBehaviour.Instance.ForeignerInfo != null)
			{
				userLevel = BoardBehaviour.Instance.ForeignerInfo.UserLevel;
			}

			// _lastUserLevel starts at 0, so the visual is first built on the first frame with a
			// nonzero level.
			if (_lastUserLevel != userLevel)
			{
				_lastUserLevel = userLevel;

				CheckVisualBuilding();
			}

			if (State == eCollectorState.Collecting && BuildingInstance != null && BuildingInstance.ConstructionState == BuildingInstance.eConstructionState.Operative)
			{
				// For example, 10 stored coins, a yield of 0.5 per second and 40 seconds elapsed
				// give 30. With a cap of 25, the total clamps to 25 and the state becomes Collect.
				float secDelta = (float)(TimeSpanGame.Now() - BuildingInstance.LastCoinsAccumDate).TotalSeconds;

				if (secDelta < 0f)
				{
					_coins = 0f;
				}

				WonderInstance wonderInstance = BuildingInstance as WonderInstance;
				_coins = wonderInstance.CoinsAccumulated + (secDelta * wonderInstance.CalculateYieldPerSec());

				if (_coins > wonderInstance.CalculateCoinsCap())
				{
					_coins = wonderInstance.CalculateCoinsCap();
					SetState(eCollectorState.Collect);
				}
			}
			else if (State == eCollectorState.Collect && BoardBehaviour.Instance.ZooBoard.AutoCollectEnabled && !BoardBehaviour.Instance.IsVisitMode)
			{
				DoCollect();
			}
		}		
	}
	#endregion
		
	protected override void Awake()
	{
		base.Awake();
	}	

	#region Privates Methods
	/// <summary>
	/// Checks the visual building.
	/// </summary>
	private void CheckVisualBuilding()
	{
		GameObject newVisual = null;

		// The highest threshold is tested first, so each level falls into exactly one tier.
		if (_lastUserLevel > wonderLevel3)
		{
			if (_currentWonderLevel != 3)
			{
				_currentWonderLevel = 3;
				newVisual = ResourceManager.GetVisualWonderObject(BuildingInstance.Archetype, 3);

                WonderInstance wonder = BuildingInstance as WonderInstance;
                // Only tier 3 recomputes the yield, restores the child position and restarts
                // collecting.
                wonder.YieldPerSec = wonder.CalculateYieldPerSec();

                Transform t = transform.GetChild(0).transform.GetChild(0).transform;
                t.localPosition = initPos;

                StartCollecting();
            }
			
		}
		else if (_lastUserLevel > wonderLevel2)
		{
			if (_currentWonderLevel != 2)
			{
				_currentWonderLevel = 2;
				newVisual = ResourceManager.GetVisualWonderObject(BuildingInstance.Archetype, 2);
			}	
		}
		else if (_lastUserLevel > wonderMinLevel)
		{
			if (_currentWonderLevel != 1)
			{
				_currentWonderLevel = 1;
				newVisual = ResourceManager.GetVisualWonderObject(BuildingInstance.Archetype, 1);
			}			
		}
		else
		{
			// This branch has no _currentWonderLevel guard, so every level change within tier 0
			// reloads the visual.
			_currentWonderLevel = 0;
			newVisual = ResourceManager.GetVisualWonderObject(BuildingInstance.Archetype, 0);

            Vector3 offset = new Vector3(-2.03f, 0.32f, -2.22f);
            Transform t = transform.GetChild(0).transform.GetChild(0).transform;
            t.localPosition = offset;
		}	

		// The base VisualObject is destroyed and the previous wonder visual is returned to
		// ResourceManager before the new one is parented at zero.
		if (newVisual != null)
		{
			if (VisualObject != null)
			{
				ObjectFactory.DestroyVisualBuilding(VisualObject);
			}

			if (_currentVisualObject != null)
			{				
				ResourceManager.ReleaseVisualWonderObject(_currentVisualObject);
			}						

			_currentVisualObject = newVisual;

			_currentVisualObject.transform.SetParent(this.transform);
			_currentVisualObject.transform.localPosition = Vector3.zero;
			_currentVisualObject.transform.localEulerAngles = Vector3.zero;

			SpriteRenderer sprite = _currentVisualObject.transform.FindChild("Sprite_Building").GetComponent<SpriteRenderer>();	
			
			if (sprite != null)
			{
				sprite.transform.localRotation = Quaternion.Euler(30f,-45f, 0f);

				sprite.sortingOrder = Game.Screens.SortingOrders.Buildings;
			}
		}
	}	
	#endregion
	
	#region Callbacks	
	private void OnReclaimMapItemTaskEnded (TaskResult result)
	{		
		WonderInstance wonderInstance = BuildingInstance as WonderInstance;
			
		// Success and failure both clear the collectibles and resume Collecting. Only success
		// applies the server state and reward values. Other result types change nothing.
		if (result is ReclaimMapItemTaskResult)
		{
			ReclaimMapItemTaskResult reclaimMapItemTaskResult = result as ReclaimMapItemTaskResult;
			
			if (reclaimMapItemTaskResult.IsOK)
			{
				BoardBehaviour.Instance.ApplyNewServerUserState(reclaimMapItemTaskResult.NewServerUserState);	
			
				foreach (var collectBeh in _collectiblesBehaviour)
				{
					collectBeh.SetValid();

					// Each collectible takes the reward amount for its own currency. Unlisted
					// currency types keep their value.
					switch (collectBeh.Type)
					{
						case eCurrencyType.coins:
							collectBeh.Value = (int)reclaimMapItemTaskResult.Reward.Coins;
							break;
						case eCurrencyType.premiumCoins:
							collectBeh.Value = (int)reclaimMapItemTaskResult.Reward.PremiumCoins;
							break;
						case eCurrencyType.food:
							collectBeh.Value = (int)reclaimMapItemTaskResult.Reward.Food;
							break;
						case eCurrencyType.experience:
							collectBeh.Value = (int)reclaimMapItemTaskResult.Reward.Experience;
							break;
						default:
							break;
					}
				}
				_collectiblesBehaviour.Clear();
				SetState(eCollectorState.Collecting);
			}
			else
			{				
				_collectiblesBehaviour.Clear();
				SetState(eCollectorState.Collecting);
			}
		}
		else
		{			
			
		}		
	}
	#endregion

}
