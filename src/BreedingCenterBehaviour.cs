/*
 * Drives a food collector building from the breed slots of its building instance. Each frame it
 * looks up the breed in every occupied slot and switches to Collect as soon as one is past its
 * collect date, otherwise to Idle. Collecting then opens the breeding center menu for this
 * building.
 */
using System;
using Framework.GUI;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Screens;
using UnityEngine;

public class BreedingCenterBehaviour : CollectorBehaviour
{
    public override eCurrencyType CurrencyType { get { return eCurrencyType.food; } }
    
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Update()
    {
        base.Update();

        // Set when at least one occupied slot holds a breed with zero or negative seconds left;
        // slots with an empty id or an id missing from the board are skipped.
        bool bFinished= false;

        BreedingCenterInstance breedingCenterInstance = BuildingInstance as BreedingCenterInstance;
        foreach (BreedSlot slot in breedingCenterInstance.BreedSlots)
        {
            if (slot.BreedInstanceId != Guid.Empty)
			{
                BreedInstance breed = null;
                if (Singleton<BoardBehaviour>.Instance.ZooBoard.BreedInstances.TryGetValue(slot.BreedInstanceId, out breed))
				{
                    float dtFinish = TimeSpanGame.SecondsLeft(breed.DateToCollect);
					if (dtFinish <= 0)
					{
                        bFinished = true;						
					}
				}
			}
        }

        // SetState runs only on a change. When nothing is finished, any other state, including
        // Collecting from Init, becomes Idle.
        if (bFinished && State != eCollectorState.Collect)
        {
            SetState(eCollectorState.Collect);
        }
        else if (!bFinished && State != eCollectorState.Idle)
        {
            SetState(eCollectorState.Idle);
        }
    }


    /// <summary>
    /// Enters Collecting if any slot is empty; with every slot occupied, the state stays as it is.
    /// </summary>
    public override void Init()
    {
        BreedingCenterInstance breedingCenterInstance = BuildingInstance as BreedingCenterInstance;
        if (breedingCenterInstance != null)
        {
            foreach (BreedSlot slot in breedingCenterInstance.BreedSlots)
            {
                if (slot.BreedInstanceId == Guid.Empty)
                {
                    SetState(eCollectorState.Collecting);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Closing the MAPHUD channel after showing the menu leaves only the breeding center screen up.
    /// </summary>
    public override void DoCollect()
    {
        base.DoCollect();

        // load breeding center screen
        ScreenControllerBreedingCenter breedingCenterScreen = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerBreedingCenter>(false);
        breedingCenterScreen.SetPlaceableBehaviour(this);
        ScreenManager.Instance.ShowScreen(breedingCenterScreen, new ScreenManager.ShowParameters(ScreenChannels.MENUS));

        ScreenManager.Instance.CloseScreen(ScreenChannels.MAPHUD);
    }

}
