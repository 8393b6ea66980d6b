/*
 * Lets the player act on the nests of a breeding center. Setup binds each breed slot to a nest
 * view. A click on a nest shows a server-loading screen and refreshes the game time, then acts on
 * that slot: it starts a paid skip of the remaining breeding time, opens the new-animal screen for
 * a finished breed, or starts unlocking a locked empty slot. The skip and the unlock run as tasks
 * queued on the task manager, and _bLockInput blocks further clicks until their end callbacks
 * clear it. On success those callbacks subtract the cost from the user's currency locally and
 * update the breed instance or the slot and its view.
 */
using UnityEngine;
using Framework.GUI;
using Game.Screens;
using Game.Docs.Shared;
using Framework.Utils.Patterns;
using Game.Tasks;
using System;
using Framework.Localize;
using Framework.Audio;
using Game.Network;
using Framework.IO.DocumentService;
using Framework.Utils.Tasks;
using UnityEngine.EventSystems;
#pragma warning disable 109

public class BreedNestSlotsBehaviour : MonoBehaviour
{
    /// <summary>
    /// Nest views indexed like the breed slots; Setup fills them only when the slot count fits
    /// within this array.
    /// </summary>
    [SerializeField] private ItemNestView[] _nestView = new ItemNestView[3]; 

    private Game.Docs.Shared.BreedingCenterInstance _breedingCenterInstance;
    private PlaceableBehaviour _placeableBehaviour;
    /// <summary>
    /// The nest clicked last, kept across the asynchronous time refresh so the refresh callback
    /// knows which slot to act on.
    /// </summary>
    private ItemNestView _currentItemNest;

    /// <summary>
    /// Set while a skip or unlock task is in flight and cleared in that task's end callback, so a
    /// second click cannot queue another purchase meanwhile.
    /// </summary>
    private bool _bLockInput = false;

    public void Setup(Game.Docs.Shared.BreedingCenterInstance breedingCenterInstance, PlaceableBehaviour placeableBehaviour)
    {
        _breedingCenterInstance = breedingCenterInstance;
        _placeableBehaviour = placeableBehaviour;

        // Stops before touching any view if either argument is null or there are more slots than
        // nest views, since index i would run past _nestView; _bLockInput is then left as it was.
        if (_breedingCenterInstance == null || _placeableBehaviour == null || _breedingCenterInstance.BreedSlots.Count > _nestView.Length)
        {
            return;
        }

        for (int i = 0; i < breedingCenterInstance.BreedSlots.Count; i++)
        {
            // Each view gets its slot, its index and the shared click handler, so every nest
            // routes clicks through OnNestButtonClick.
            _nestView[i].SetupView(breedingCenterInstance.BreedSlots[i], i, OnNestButtonClick);
        }

        _bLockInput = false;
    }

    private void OnNestButtonClick(Framework.GUI.Controller.IControlInput controlInput, PointerEventData eventData)
    {
        // Clicks are ignored during screen transitions or loading and while a skip or unlock task
        // is pending.
        if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState() || _bLockInput)
        {
            return;
        }

        // The clicked control carries its nest view in Tag; a control without one, or a nest with
        // no slot, is ignored.
        ItemNestView itemNest = controlInput.Tag as ItemNestView;
        if (itemNest == null || itemNest.BreedSlot == null)
            return;

        _currentItemNest = itemNest;

        // The loading screen stays up until OnNestButtonClickEndedRefreshTime hides it, and the
        // decision waits for the refreshed time so the remaining time and skip cost use it.
        ScreenControllerServerLoading.Show();
        TimeSpanGame.RefreshTime(OnNestButtonClickEndedRefreshTime);
    }

    /// <summary>
    /// Unlocked slot with a breed instance leads to skip or collect; locked slot with no breed
    /// instance leads to unlock; any other combination only hides the loading screen. The result
    /// argument is not inspected.
    /// </summary>
    private void OnNestButtonClickEndedRefreshTime(TaskResult result)
    {
        if (_currentItemNest.BreedSlot.bUnlocked)
        {
            if (_currentItemNest.BreedSlot.BreedInstanceId != Guid.Empty)
            {
                BreedInstance breedInstance = null;
                // A breed id not found on the board leaves breedInstance null, and nothing further
                // happens for this click.
                Singleton<BoardBehaviour>.Instance.ZooBoard.BreedInstances.TryGetValue(_currentItemNest.BreedSlot.BreedInstanceId, out breedInstance);
                if (breedInstance != null)
                {
                    // Seconds until the breed can be collected; zero or less means it is finished.
                    float fTimeTaskLeft = TimeSpanGame.SecondsLeft(breedInstance.DateToCollect);

                    if (fTimeTaskLeft > 0f)
                    {
                        // Premium-coin price for skipping the remaining time, truncated by the int
                        // cast, so a cost of 12.7 becomes 12.
                        int iCostSkipTime = (int)(Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime(fTimeTaskLeft));
                        GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");

                        // Affordability is checked locally before the request; the coins are only
                        // subtracted once the task reports success.
                        if (user.Currency.PremiumCoins >= iCostSkipTime)
                        {
                            SkipTimeTask task = new SkipTimeTask(breedInstance, Singleton<BoardBehaviour>.Instance.ZooBoard.BreedingCenter.ArchetypeID, NetworkConstantsZoo.eSkipTimeParam.SkipCrossBreed, iCostSkipTime);
                            task.OnTaskEnded += OnSkipTimeTaskTaskEndedCallback;
                            Singleton<TaskManager>.Instance.AddTask(task);
                            _bLockInput = true;
                        }
                        else
                        {
                            // We don't have enough premium coins, load screen to buy
                            ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
                        }
                    }
                    else
                    {
                        // Is done. Take the animal
                        Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS);
                        // The menus channel is closed first, then the new-animal screen is loaded
                        // or reused and given the placeable and slot index before it is shown as a
                        // popup.
                        ScreenControllerBreedingNewAnimal breedCtrl = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerBreedingNewAnimal>();
                        breedCtrl.SetPlaceableBehaviour(_placeableBehaviour);
                        breedCtrl.SlotNumber = _currentItemNest.SlotIndex;
                        Singleton<ScreenManager>.Instance.ShowScreen(breedCtrl, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP));
                    }
                }
            }
        }
        else
        {
            // A locked slot that still holds a breed instance is left alone.
            if (_currentItemNest.BreedSlot.BreedInstanceId == Guid.Empty)
            {
                // We need to unlock slot
                UnlockSlotTask task = new UnlockSlotTask(_breedingCenterInstance, NetworkConstantsZoo.eUnlockSlotParam.UnlockSlotBreedingCenter , _currentItemNest.SlotIndex);
                task.OnTaskEnded += OnUnlockSlotTaskTaskEndedCallback;
                Singleton<TaskManager>.Instance.AddTask(task);
                _bLockInput = true;
            }
        }
        // Reached on every branch, so the loading screen is hidden even when no task starts; a
        // started task keeps input locked on its own.
        ScreenControllerServerLoading.Hide();

    }
    /// <summary>
    /// Clears the input lock whatever the outcome; on success marks the breed collectable now and
    /// charges the skip cost.
    /// </summary>
    private void OnSkipTimeTaskTaskEndedCallback(TaskResult result)
    {
        _bLockInput = false;

        SkipTimeTaskResult skipBoostResult = result as SkipTimeTaskResult;

        if (_breedingCenterInstance != null && skipBoostResult != null && skipBoostResult.IsOK)
        {
            // The server returns the breed instance id as a string; the Guid constructor throws if
            // it is not in a valid Guid format.
            Guid guidInstace = new Guid(skipBoostResult.StrInstanceGuid);
            //Compruebo el nido antes de dejar la row por si acaso
            BreedInstance breedInstance = null;
            Singleton<BoardBehaviour>.Instance.ZooBoard.BreedInstances.TryGetValue(guidInstace, out breedInstance);
            if (breedInstance != null)
            {
                // With the collect date set to now, SecondsLeft is zero or less on the next click,
                // so the collect branch runs.
                breedInstance.DateToCollect = TimeSpanGame.Now();
            }

            GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");

            // Discount the currency
            user.Currency.PremiumCoins -= skipBoostResult.SkipTimeCost;
        }
    }

    /// <summary>
    /// Clears the lock, then on success charges both currencies, marks the slot unlocked and
    /// refreshes its view; otherwise a negative coin or premium amount in the result picks which
    /// no-resources screen to show.
    /// </summary>
    private void OnUnlockSlotTaskTaskEndedCallback(TaskResult result)
    {
        _bLockInput = false;

        UnlockSlotTaskResult unlockSlotTaskResult = result as UnlockSlotTaskResult;

        if (_breedingCenterInstance != null && unlockSlotTaskResult != null && unlockSlotTaskResult.IsOK)
        {
            GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");

            // Discount the currency
            user.Currency.SetCoins(user.Currency.Coins - unlockSlotTaskResult.Cost.Coins);
            // Both currencies are charged, so a cost with zero in one of them leaves that balance
            // unchanged.
            user.Currency.SetPremiumCoins(user.Currency.PremiumCoins - unlockSlotTaskResult.Cost.PremiumCoins);

            // SlotNumber from the result indexes both the slot list and the nest views.
            _breedingCenterInstance.BreedSlots[unlockSlotTaskResult.SlotNumber].bUnlocked = true;

            _nestView[unlockSlotTaskResult.SlotNumber].UpdateView();
        }
        else if (unlockSlotTaskResult.Cost.Coins < 0)
        {
            // Not enough coins
            ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
        }
        else if (unlockSlotTaskResult.Cost.PremiumCoins < 0)
        {
            // Not enough premium coins, load screen to buy
            ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
        }
    }
}
