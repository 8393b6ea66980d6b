/*
 * Drives a habitat building on the board: each frame it projects the coins earned since a stored
 * baseline, clamps them to the cap and moves the collector state when the cap is passed. A collect
 * takes the whole coins, derives experience in proportion, spawns pickups and queues a reclaim
 * task. The server reply to that task sets the pickups' real values and resets the baseline. In
 * visit mode a static counter shared by every habitat limits how many habitats can switch to
 * visitor collection, and the coin reward comes from level-scaled global parameters. The board
 * placement callbacks keep the two-way link between this habitat and nearby decorations in step.
 */
using Game;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Screens;
using Game.Tasks;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using System;
using System.Collections.Generic;
using UnityEngine;
using Game.Board;

public class HabitatBehaviour : CollectorBehaviour
{
	/// <summary>
	/// Projected coins; while collecting and below the cap, Update rebuilds this from the
	/// instance's stored baseline each frame, so a value set here is overwritten.
	/// </summary>
	[SerializeField]
	private float _coinsGen;

	/// <summary>
	/// Starts as experience only so the CurrencyType getter treats it as unresolved and picks coins
	/// or premium coins on the first read.
	/// </summary>
	private eCurrencyType _currencyType = eCurrencyType.experience;

	private float _yieldPerSec;

	private float _capCoins;

	private float _xpCap;

	private float _bonus;

	/// <summary>
	/// Amounts from the latest local collect; a new object is assigned on each collect rather than
	/// the old one being edited.
	/// </summary>
	private Currency _lastCollectedCurrency = new Currency();

	/// <summary>
	/// Static, so one count is shared by every habitat: how many habitats have switched to visitor
	/// collection; only the setter resets it.
	/// </summary>
	private static int _visitModehabitatCapCoinsCount = 0;

	public override eCurrencyType CurrencyType
	{
		get
		{
			// Resolved once and cached: after the first read the field holds coins or premium
			// coins and this branch is skipped. Two specific animal archetype ids give premium
			// coins and every other id gives coins.
			if (_currencyType != eCurrencyType.coins && _currencyType != eCurrencyType.premiumCoins)
			{
				HabitatInstance habitatInstance = base.BuildingInstance as HabitatInstance;
				string id = habitatInstance.GetAnimalArchetype().Id;
				if (id == "Vakypandy" || id == "Trotuman")
				{
					_currencyType = eCurrencyType.premiumCoins;
					return _currencyType;
				}
				_currencyType = eCurrencyType.coins;
			}
			return _currencyType;
		}
	}

	public Currency LastCollectedCurrency
	{
		get
		{
			return _lastCollectedCurrency;
		}
	}

	public float CoinsGen
	{
		get
		{
			return _coinsGen;
		}
	}

	public static int VisitModeHabitatCapCoinsCount
	{
		get
		{
			return _visitModehabitatCapCoinsCount;
		}
		set
		{
			_visitModehabitatCapCoinsCount = value;
		}
	}

	protected override void Update()
	{
		base.Update();
		// Nothing accrues until the building is operative.
		if (base.BuildingInstance.ConstructionState != BuildingInstance.eConstructionState.Operative)
		{
			return;
		}
		if (State == eCollectorState.Collecting)
		{
			HabitatInstance habitatInstance = base.BuildingInstance as HabitatInstance;
			// Rates are re-read every frame, so changes made on the instance take effect on the
			// next frame.
			_capCoins = habitatInstance.CapCoins;
			_bonus = habitatInstance.Bonus;
			_yieldPerSec = habitatInstance.YieldPerSec;
			_xpCap = habitatInstance.XPCap;
			// Once the cap is reached this block is skipped, so the value stays at the cap until a
			// collect lowers it.
			if (_coinsGen < _capCoins)
			{
				TimeSpan timeSpan = TimeSpanGame.Now() - base.BuildingInstance.LastCoinsAccumDate;
				// Example: 10 coins stored, 30 s since the baseline date and 0.5 per second give
				// 25, which a cap of 20 clamps to 20 below. A negative elapsed time can push the
				// sum under zero, hence the floor.
				_coinsGen = base.BuildingInstance.CoinsAccumulated + (float)timeSpan.TotalSeconds * _yieldPerSec;
				if (_coinsGen < 0f)
				{
					_coinsGen = 0f;
				}
				if (_coinsGen > _capCoins)
				{
					_coinsGen = _capCoins;
					// Outside visit mode a capped habitat waits in Collect for the player or for
					// auto-collect.
					if (!Singleton<BoardBehaviour>.Instance.IsVisitMode)
					{
						SetState(eCollectorState.Collect);
					}
					else
					{
						ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
						ZooStats zooStats = Singleton<DocumentService>.Instance.GetDocument<ZooStats>("ZooStats");
						// Photo limit is the global base plus each bought upgrade's Value1,
						// rounded to nearest by adding 0.5 and truncating; a base of 3 with a 1.6
						// upgrade gives 5.
						var maxPhotos = (int)Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(GameConstants.StrPhotosPerVisit);
						if (zooStats.GetUpgradesBought().Contains(GameConstants.StrUpgradePhotoPerVisit1) && archetypeDatabase.BuildingElements.TryGetValue(GameConstants.StrUpgradePhotoPerVisit1, out BuildingElementArchetype armPhotoPerVisit1))
							maxPhotos += (int)(armPhotoPerVisit1.Value1 + 0.5f);
						if (zooStats.GetUpgradesBought().Contains(GameConstants.StrUpgradePhotoPerVisit2) && archetypeDatabase.BuildingElements.TryGetValue(GameConstants.StrUpgradePhotoPerVisit2, out BuildingElementArchetype armPhotoPerVisit2))
							maxPhotos += (int)(armPhotoPerVisit2.Value1 + 0.5f);
						// Once the shared counter reaches the limit, further capped habitats stay
						// in Collecting.
						if (VisitModeHabitatCapCoinsCount < maxPhotos)
						{
							SetState(eCollectorState.CollectVisitor);
							VisitModeHabitatCapCoinsCount++;
						}
					}
				}
			}
		}
		else if (State == eCollectorState.Collect && Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollectEnabled && !Singleton<BoardBehaviour>.Instance.IsVisitMode)
		{
			// Auto-collect runs the same path as a manual collect, but never in visit mode.
			DoCollect();
		}
	}

	public void DoCollectFromServerAutoCollectResponse()
	{
		// Only local state is cleared here: no pickups are spawned and the state goes straight
		// back to Collecting.
		_lastCollectedCurrency = new Currency();
		_coinsGen = 0f;
		_lastCollectedCurrency.Coins = 0f;
		_lastCollectedCurrency.Experience = 0f;
		_collectiblesBehaviour.Clear();
		SetState(eCollectorState.Collecting);
	}

	public override bool CanCollect()
	{
		// Collecting needs the map screen controller to exist and its view not to be blocked.
		return ScreenControllerMap.Controller != null && !ScreenControllerMap.Controller.View.IsBlockedAndInteresting;
	}

	public override void DoCollect()
	{
		_lastCollectedCurrency = new Currency();
		// Only whole coins are taken and the fraction stays in _coinsGen; 25.7 collects 25 and
		// leaves 0.7.
		var coinsToCollect = (int)_coinsGen;
		_coinsGen -= coinsToCollect;
		if (!Singleton<BoardBehaviour>.Instance.IsVisitMode)
		{
			HabitatInstance habitatInstance = base.BuildingInstance as HabitatInstance;
			habitatInstance.CheckVideoAdsBonusTimeOut();
			coinsToCollect = Mathf.RoundToInt(coinsToCollect);
		}
		_lastCollectedCurrency.Coins = coinsToCollect;
		int coinsCap = (int)CalculateCoinsCap;
		// Experience scales with the share of the cap collected: an XP cap of 10, 25 coins and a
		// coins cap of 50 give 5.
		int xpToCollect = (int)(CalculateXPCap * (float)coinsToCollect / (float)coinsCap);
		_lastCollectedCurrency.Experience = xpToCollect;
		if (coinsToCollect > 0 || xpToCollect > 0)
		{
			base.DoCollect();
			if (coinsToCollect > 0)
			{
				if (!Singleton<BoardBehaviour>.Instance.IsVisitMode)
				{
					// Pickups are spawned with the local estimate; the reclaim reply overwrites
					// their values.
					AddCollectibleBehaviour(ObjectFactory.CreateCollectible(coinsToCollect, CurrencyType));
				}
				else if (Singleton<BoardBehaviour>.Instance.IsVisitMode)
				{
					var keys = new[]
					{
						GameConstants.StrZooVisitCoinsMinReward,
						GameConstants.StrZooVisitCoinsMaxReward,
						GameConstants.StrMaxLevel
					};
					var minReward = (int)Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(keys[0]);
					var maxReward = (int)Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(keys[1]);
					var maxLevel = (int)Singleton<BoardBehaviour>.Instance.ZooDatabase.GetGlobalParam(keys[2]);
					// Visit reward ignores the habitat's coins and grows linearly with the user's
					// level, using integer division: min 10, max 110, max level 50 and level 5
					// give 100 / 50 * 5 + 10 = 20.
					coinsToCollect = (maxReward - minReward) / maxLevel * Singleton<BoardBehaviour>.Instance.User.Level + minReward;
					AddCollectibleBehaviour(ObjectFactory.CreateCollectible(coinsToCollect, eCurrencyType.coins));
				}
			}
			if (xpToCollect > 0 && !Singleton<BoardBehaviour>.Instance.IsVisitMode)
			{
				AddCollectibleBehaviour(ObjectFactory.CreateCollectible(xpToCollect, eCurrencyType.experience));
			}
			// The reply arrives in OnReclaimMapItemTaskEnded, which sets the values of the pickups
			// added above and returns the state to Collecting.
			ReclaimMapItemTask task = new ReclaimMapItemTask(Singleton<BoardBehaviour>.Instance.ForeignerGuid, base.BuildingInstance, Guid.Empty);
			task.OnTaskEnded += OnReclaimMapItemTaskEnded;
			Singleton<TaskManager>.Instance.AddTask(task);
		}
	}

	public void DoFreedAnimal()
	{
		// Spawns a zero-value experience pickup at 0.3 scale, set through KeepScale when the
		// pickup has one and on the transform otherwise.
		CollectibleBehaviour collectibleBehaviour = ObjectFactory.CreateCollectible(0, eCurrencyType.experience);
		if (collectibleBehaviour != null)
		{
			Vector3 scale = new Vector3(0.3f, 0.3f, 0.3f);
			KeepScale keepScale = collectibleBehaviour.GetComponent<KeepScale>();
			if (keepScale != null)
			{
				keepScale.SetFixScale(scale);
			}
			else
			{
				collectibleBehaviour.transform.localScale = scale;
			}
		}
	}

	/// <summary>
	/// Each placement callback follows one rule: a changed decoration is re-evaluated against this
	/// habitat, a change to this habitat re-evaluates every decoration on the board, and other
	/// buildings are ignored.
	/// </summary>
	public override void OnPlaceBuilding(PlaceableBehaviour instance)
    {
		base.OnPlaceBuilding(instance);
		DecorationBehaviour decoration = instance as DecorationBehaviour;
		if (decoration != null)
		{
			UpdateDecorations(decoration);
		}
		else if (instance == this)
		{
			List<DecorationBehaviour> decorations = Singleton<BoardBehaviour>.Instance.GetDecorationList();
            foreach (DecorationBehaviour decorationBh in decorations)
			{
				UpdateDecorations(decorationBh);
			}
		}
	}

	public override void OnNewBuilding(PlaceableBehaviour instance)
    {
		base.OnNewBuilding(instance);
		if (instance is DecorationBehaviour)
        {
			UpdateDecorations(instance as DecorationBehaviour);
        }
		else if (instance == this)
        {
			List<DecorationBehaviour> decorations = Singleton<BoardBehaviour>.Instance.GetDecorationList();
			foreach (DecorationBehaviour decorationBh in decorations)
			{
				UpdateDecorations(decorationBh);
			}

		}
	}

	/// <summary>
	/// UpdateDecorations drops the link when either building is no longer among the board's
	/// instances.
	/// </summary>
	public override void OnDeleteBuilding(PlaceableBehaviour instance)
    {
		base.OnDeleteBuilding(instance);
		if (instance is DecorationBehaviour)
		{
			UpdateDecorations(instance as DecorationBehaviour);
		}
		else if (instance == this)
		{
			List<DecorationBehaviour> decorations = Singleton<BoardBehaviour>.Instance.GetDecorationList();
			foreach (DecorationBehaviour decorationBh in decorations)
			{
				UpdateDecorations(decorationBh);
			}
		}
	}

	public override void OnRevertBuildingChanges(PlaceableBehaviour instance)
    {
		base.OnRevertBuildingChanges(instance);
		DecorationBehaviour decoration = instance as DecorationBehaviour;
		if (decoration != null)
		{
			UpdateDecorations(decoration);
		}
		else if (instance == this)
		{
			List<DecorationBehaviour> decorations = Singleton<BoardBehaviour>.Instance.GetDecorationList();
			foreach (DecorationBehaviour decorationBh in decorations)
			{
				UpdateDecorations(decorationBh);
			}
		}
	}

	public override void OnMoveInstance(PlaceableBehaviour instance, bool purchased, bool goodPlace)
    {
		base.OnMoveInstance(instance, purchased, goodPlace);
		// Only a valid drop position re-evaluates links; a move to a bad spot leaves them as they
		// were.
		if (goodPlace)
		{
			DecorationBehaviour decoration = instance as DecorationBehaviour;
			if (decoration != null)
			{
				UpdateDecorations(decoration);
			}
			else if (instance == this)
			{
				List<DecorationBehaviour> decorations = Singleton<BoardBehaviour>.Instance.GetDecorationList();
				foreach (DecorationBehaviour decorationBh in decorations)
				{
					UpdateDecorations(decorationBh);
				}
			}
		}
	}

	/// <summary>
	/// Keeps the habitat's decoration improvements and the decoration's HabitatsImproved list in
	/// step by updating both sides together.
	/// </summary>
	public void UpdateDecorations(DecorationBehaviour instance)
    {
		DecorationInstance decInstance = instance.BuildingInstance as DecorationInstance;
		if (decInstance != null)
		{
			DecorationArchetype decArch = decInstance.Archetype as DecorationArchetype;
			if (decArch != null)
			{
				int area = decArch.Area;
				// Range is the decoration's footprint grown by Area tiles on every side: at tile
				// (10,10), 2x2 with Area 3, it spans (7,7) to (14,14) inclusive.
				bool containsHabitat = ZooBoard.AreaContainsBuilding(new Vector2(instance.TileX - area, instance.TileY - area), new Vector2(instance.TileX + decArch.Width + area - 1, instance.TileY + decArch.Height + area - 1), this.BuildingInstance);
				bool instanceExists = Singleton<BoardBehaviour>.Instance.ZooBoard.Instances.ContainsKey(decInstance.Id);
				bool myInstanceExists = Singleton<BoardBehaviour>.Instance.ZooBoard.Instances.ContainsKey(this.BuildingInstance.Id);
				bool decAware = decInstance.HabitatsImproved.Contains(this.BuildingInstance.Id);
				// Link is dropped if either building is gone from the board, or if the habitat is
				// out of range while the decoration still lists it.
				if (!myInstanceExists || !instanceExists || (!containsHabitat && decAware))
				{
					(this.BuildingInstance as HabitatInstance).RemoveDecorationImprovement(decInstance);
					decInstance.RemoveHabitatImproved(this.BuildingInstance as HabitatInstance);
				}
				else if (containsHabitat && BuildingInstance != null && !decInstance.HabitatsImproved.Contains(BuildingInstance.Id))
				{
					// Link is added only when the habitat is in range and the decoration does not
					// list it yet, so it is never added twice.
					HabitatInstance hab = this.BuildingInstance as HabitatInstance;
					if (hab != null)
					{
						hab.AddDecorationImprovement(decInstance);
						decInstance.AddHabitatImproved(this.BuildingInstance as HabitatInstance);
					}
				}
				// Bonus display refreshes whether or not the link changed.
				instance.ShowBonusInfoes();
			}
		}
	}

	private void OnReclaimMapItemTaskEnded(TaskResult result)
    {
		// Results of any other type are ignored, which leaves the state and the pending pickups
		// untouched.
		if (result is ReclaimMapItemTaskResult)
        {
			ReclaimMapItemTaskResult reclaimMapItemTaskResult = result as ReclaimMapItemTaskResult;
			// On success the stored coins and their date are reset, so Update's projection starts
			// again from zero at this moment.
			if (reclaimMapItemTaskResult.IsOK)
			{
				(this.BuildingInstance as HabitatInstance).CoinsAccumulated = 0f;
				(this.BuildingInstance as HabitatInstance).LastCoinsAccumDate = TimeSpanGame.Now();
				Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(reclaimMapItemTaskResult.NewServerUserState);
				foreach (CollectibleBehaviour collectiblesBehaviour in _collectiblesBehaviour)
				{
					// Each pending pickup takes the server's reward for its currency type in place
					// of the local estimate; types outside the four cases keep their value.
					collectiblesBehaviour.SetValid();
					switch (collectiblesBehaviour.Type)
					{
					case eCurrencyType.coins:
						collectiblesBehaviour.Value = (int)reclaimMapItemTaskResult.Reward.Coins;
						break;
					case eCurrencyType.premiumCoins:
						collectiblesBehaviour.Value = (int)reclaimMapItemTaskResult.Reward.PremiumCoins;
						break;
					case eCurrencyType.food:
						collectiblesBehaviour.Value = (int)reclaimMapItemTaskResult.Reward.Food;
						break;
					case eCurrencyType.experience:
						collectiblesBehaviour.Value = (int)reclaimMapItemTaskResult.Reward.Experience;
						break;
					}
				}
				_collectiblesBehaviour.Clear();
				SetState(eCollectorState.Collecting);
			}
			else
			{
				// On failure the baseline is unchanged, so the next Update projects the full
				// amount again from the old date.
				_collectiblesBehaviour.Clear();
				SetState(eCollectorState.Collecting);
			}
		}
	}
}
