/*
 * Schedules local push notifications for pending game events when the app is paused, and cancels
 * them when it resumes. ScheduleNotifications is the single entry point. It checks that
 * notifications are enabled, looks up the localized game title once, then calls five schedulers.
 * Each scheduler reads board state through the BoardBehaviour singleton or the GameUser document
 * and queues at most one notification under its own id from 1 to 5. Remaining times measured
 * against server time by TimeSpanGame are added to the local DateTime.Now, so each trigger lands
 * on the device clock.
 */
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Utils;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using UnityEngine;


namespace Game
{
    public class ZooPushNotificationsProxy : PushNotificationsProxy
    {
    #region Methods

        /// <summary>
        /// A true paused flag queues every kind of notification; a false flag calls
        /// CancellNotifications instead.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                this.ScheduleNotifications();
            }
            else
            {
                CancellNotifications();
            }
        }

        private void ScheduleNotifications()
        {
            // Nothing is scheduled unless both singletons exist and NotificationsEnabled returns
            // true; the title is fetched here once and passed to each scheduler as the
            // notification header.
            if (LocalizeManager.Instance != null && PushNotificationsProxy.Instance != null && PushNotificationsProxy.Instance.NotificationsEnabled())
            {
                string gameTitle = LocalizeManager.Instance.GetText("_GAME_TITLE");

                this.ScheduleNotificationAnimals(gameTitle);
                this.ScheduleNotificationBox(gameTitle);
                this.ScheduleNotificationWelcomeBack(gameTitle);
                this.ScheduleNotificationBuilding(gameTitle);
                this.ScheduleNotificationFood(gameTitle);
            }
        }

        private void ScheduleNotificationBox(string gameTitle)
        {
            // The box reminder applies only once the named campaign mission stat is above zero;
            // each link of the singleton chain is null-checked before that stat is read.
            if (LocalizeManager.Instance != null && DocumentService.Instance != null && BoardBehaviour.Instance != null && BoardBehaviour.Instance.ZooBoard != null && BoardBehaviour.Instance.ZooBoard.ZooStats != null && BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.MissionViewed, "Mission_Campaign_217") > 0)
            {
                string text = LocalizeManager.Instance.GetText("_PUSH_NOTIFICATION_BOX");
                GameUser gameUser = DocumentService.Instance.GetDocument<GameUser>("GameUser");

                if (gameUser != null)
                {
                    // A future free-box date is used as it is. Otherwise the box is already due
                    // and the reminder goes 7200 seconds ahead, so pausing at 10:00 gives 12:00.
                    // The check uses local DateTime.Now, not server time.
                    if (gameUser.NextFreePremiumBoxDate > System.DateTime.Now)
                    {
                        this.ScheduleNotification(gameTitle, text, gameUser.NextFreePremiumBoxDate, 1);
                    }
                    else
                    {
                        System.DateTime auxTime = System.DateTime.Now + System.TimeSpan.FromSeconds(7200);
                        this.ScheduleNotification(gameTitle, text, auxTime, 1);
                    }
                }
            }
        }

        private void ScheduleNotificationWelcomeBack(string gameTitle)
        {
            if (LocalizeManager.Instance != null)
            {
                // Unity's integer Random.Range excludes the maximum, so the delay is 14400 to
                // 21599 seconds: between four and just under six hours after the pause.
                int animalsSeconds = UnityEngine.Random.Range(14400, 21600);
                System.DateTime animalsTime = System.DateTime.Now + System.TimeSpan.FromSeconds(animalsSeconds);
                string text = LocalizeManager.Instance.GetText("_PUSH_NOTIFICATION_ANIMAL");
                this.ScheduleNotification(gameTitle, text, animalsTime, 2);
            }
        }

        private void ScheduleNotificationAnimals(string gameTitle)
        {
            if (LocalizeManager.Instance != null && DocumentService.Instance != null && BoardBehaviour.Instance != null && BoardBehaviour.Instance.ZooBoard.BreedingCenter != null)
            {
                // Walks the slots in list order and stops at the first unlocked, occupied slot
                // whose breed still has time left. Only one breeding reminder is queued, for that
                // slot, which is not necessarily the one that finishes soonest.
                for (int i = 0; i < BoardBehaviour.Instance.ZooBoard.BreedingCenter.BreedSlots.Count; i++)
                {
                    BreedSlot breedSlot = BoardBehaviour.Instance.ZooBoard.BreedingCenter.BreedSlots[i];

                    BreedInstance breedInstance;
                    if (breedSlot != null && breedSlot.bUnlocked && breedSlot.BreedInstanceId != System.Guid.Empty && BoardBehaviour.Instance.ZooBoard.BreedInstances.TryGetValue(breedSlot.BreedInstanceId, out breedInstance) && breedInstance != null)
                    {
                        // SecondsLeft is measured against server-corrected time, and adding it to
                        // local Now turns it into a device time; for example, 900 s left schedules
                        // the reminder 15 minutes from now. Breeds with zero or negative time left
                        // are skipped and the loop moves on.
                        float secondsLeft = TimeSpanGame.SecondsLeft(breedInstance.DateToCollect);

                        if (secondsLeft > 0)
                        {
                            System.DateTime collectTime = System.DateTime.Now + System.TimeSpan.FromSeconds(secondsLeft);
                            string collectText = LocalizeManager.Instance.GetText("_PUSH_NOTIFICATION_ANIMAL_BREEDING");
                            PushNotificationsProxy.Instance.ScheduleNotification(gameTitle, collectText, collectTime, 3);
                            break;
                        }
                    }
                }
            }
        }

        private void ScheduleNotificationBuilding(string gameTitle)
        {
            if (LocalizeManager.Instance != null && DocumentService.Instance != null && BoardBehaviour.Instance != null)
            {
                // Goes through every board instance and takes the first BuildingInstance still
                // InConstruction; the dictionary's enumeration order is the only ordering applied.
                System.Collections.Generic.Dictionary<System.Guid, ArchetypeInstance>.Enumerator enumerator = BoardBehaviour.Instance.ZooBoard.Instances.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    System.Collections.Generic.KeyValuePair<System.Guid, ArchetypeInstance> current = enumerator.Current;
                    BuildingInstance buildingInstance = current.Value as BuildingInstance;

                    if (buildingInstance != null && buildingInstance.ConstructionState == BuildingInstance.eConstructionState.InConstruction)
                    {
                        // The delay is the archetype's DeployTime in seconds added to local Now;
                        // the cast expects the building's archetype to be a BuildingArchetype.
                        System.DateTime buildingReadyTime = System.DateTime.Now + System.TimeSpan.FromSeconds((buildingInstance.Archetype as Game.Docs.Shared.Archetypes.BuildingArchetype).DeployTime);
                        string text = LocalizeManager.Instance.GetText("_PUSH_NOTIFICATION_BUILDING");
                        PushNotificationsProxy.Instance.ScheduleNotification(gameTitle, text, buildingReadyTime, 4);
                        break;
                    }
                }
            }
        }

        private void ScheduleNotificationFood(string gameTitle)
        {
            // Holds the longest remaining crop time across all hothouses. It stays zero when no
            // crop is growing, and then no food notification is sent.
            System.TimeSpan timeSpanLongestFood = System.TimeSpan.Zero;
            if (LocalizeManager.Instance != null && DocumentService.Instance != null && BoardBehaviour.Instance != null && BoardBehaviour.Instance.ZooBoard != null)
            {
                foreach (System.Collections.Generic.KeyValuePair<System.Guid, ArchetypeInstance> current in BoardBehaviour.Instance.ZooBoard.Instances)
                {
                    if (current.Value != null && current.Value is HothouseInstance)
                    {
                        HothouseInstance hothouseInstance = current.Value as HothouseInstance;

                        for (int i = 0;i < hothouseInstance.CropSlots.Count;i++)
                        {
                            CropSlot cropSlot = hothouseInstance.CropSlots[i];

                            CropInstance cropInstance;
                            if (cropSlot != null && cropSlot.bUnlocked && cropSlot.CropsInstanceId != System.Guid.Empty && BoardBehaviour.Instance.ZooBoard.CropInstances.TryGetValue(cropSlot.CropsInstanceId, out cropInstance) && cropInstance != null)
                            {
                                float secondsLeft = TimeSpanGame.SecondsLeft(cropInstance.DateToCollect);

                                // Only positive remaining times compete. For example, crops with
                                // 600 s and 1800 s left leave 1800 s here, so a single reminder
                                // fires when the last crop is ready.
                                if (secondsLeft > 0 && System.TimeSpan.FromSeconds(secondsLeft) > timeSpanLongestFood)
                                {
                                    timeSpanLongestFood = System.TimeSpan.FromSeconds(secondsLeft);
                                }
                            }
                        }                       
                    }
                }

                if (timeSpanLongestFood > System.TimeSpan.Zero)
                {
                    System.DateTime scheduledTime = System.DateTime.Now + timeSpanLongestFood;
                    string text = LocalizeManager.Instance.GetText("_PUSH_NOTIFICATION_FOOD");
                    PushNotificationsProxy.Instance.ScheduleNotification(gameTitle, text, scheduledTime, 5);
                }
            }
        }

    #endregion
    }
}
