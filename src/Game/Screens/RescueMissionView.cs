/*
 * Drives one rescue mission card that has an idle look and an active look. SetupRescueMission
 * fills in the static data (reward, fuel, duration, title, icon) and then calls ActivateMission to
 * set colours and toggle the timer, fuel and button objects. SetupActiveRescueMission runs that
 * setup with the active look and then overrides the claim and complete buttons by completion
 * state. SetTimerActive refreshes the countdown, the progress bar and the ticket price, and it
 * switches to the claim state once the time has run out. The claim and missionComplete objects are
 * toggled by all of these, so the order of calls decides what ends up visible.
 */
using System;
using Framework.Localize;
using Framework.Strings;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Screens;
using UnityEngine;

using UnityEngine.UI;

namespace Game.Screens
{
    public class RescueMissionView : MonoBehaviour
    {
        [SerializeField]
        private DailyRewardInfoView rewardView;
        [SerializeField]
        private Text fuelCost;
        [SerializeField]
        private Text timeCost;
        [SerializeField]
        private Text completeForTicketsText;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Text title;
        [SerializeField]
        private Text timerText;
        [SerializeField]
        private Image timeSlider;
        [SerializeField]
        private Image background;
        [SerializeField]
        private GameObject timerON;
        [SerializeField]
        private GameObject timerOFF;
        [SerializeField]
        private GameObject FuelObject;
        [SerializeField]
        private GameObject missionComplete; 
        [SerializeField]
        private GameObject claim;

        private readonly Color32 _colorBackgroundActive = new Color32(0xff, 0x5c, 0x00, 0xC8);
        private readonly Color32 _colorBackgroundInactive = new Color32(0xff, 0xff, 0xff, 0xC8);
        private readonly Color32 _colorTextTitleInactive = new Color32(0x3c, 0x32, 0x0d, 0xff);

        public Button MissionCompleteButton;
        public Button ClaimButton;
        public Button MissionPopUpButton;
        public string MissionId { get; private set; }

        public void SetupRescueMission(string missionId, string titleKey, RescueMissionReward reward, int fuelCost, int timeCost, Sprite icon,
            ArchetypeDatabase database, bool isActive = false)
        {
            MissionId = missionId;
            // When an animal is rewarded, the reward view gets the "AnimalRandom" entry with a
            // count of 1; otherwise it gets an empty id and a count of 0. The currency is passed
            // in both cases.
            rewardView.SetupView(reward.IsAnimalRewarded() ? "AnimalRandom" : string.Empty, reward.IsAnimalRewarded() ? 1 : 0, reward.GetCurrency(),
                database);
            this.fuelCost.text = fuelCost.ToString();
            // timeCost is in seconds and only whole hours or whole minutes are shown. For example,
            // 2700 gives 0 h, so the text is "45 m"; 5400 gives "1 h" and the extra 30 minutes are
            // truncated.
            int  hours   = timeCost / 3600;
            int  minutes = timeCost / 60;
            int  seconds = timeCost % 60;
            if (hours == 0)
            {
                this.timeCost.text = minutes + " m";
            }
            else
            {
                this.timeCost.text = hours + " h";
            }
            title.text = Singleton<LocalizeManager>.Instance.GetText(titleKey);
            this.icon.sprite = icon;
            // Claim starts hidden here, and SetupActiveRescueMission turns it back on afterwards
            // for completed missions.
            claim.SetActive(false);
            ActivateMission(isActive);
        }

        public void SetupActiveRescueMission(string missionId,TimeSpan timeRemaining, DateTime dateEnd, bool isCompleted, 
            string titleKey, RescueMissionReward reward, int fuelCost, int timeCost, Sprite icon, ArchetypeDatabase database)
        {
            // This passes isActive true, so ActivateMission switches missionComplete on; the next
            // two lines then override it and claim according to isCompleted.
            SetupRescueMission(missionId,titleKey,reward,fuelCost,timeCost,icon,database,true);
            claim.SetActive(isCompleted);
            missionComplete.SetActive(!isCompleted);
            if(!isCompleted)
            {
                // The countdown is only drawn for unfinished missions; completed ones keep the
                // claim button instead.
                SetTimerActive(timeRemaining, timeCost);
            }
        }

        /// <summary>
        /// Active means an orange background, a white title, the timer shown and the fuel hidden.
        /// Inactive reverses these and also forces claim off.
        /// </summary>
        public void ActivateMission(bool activate)
        {
            if (activate)
            {
                background.color = _colorBackgroundActive;
                title.color = Color.white;
            }
            else
            {
                background.color = _colorBackgroundInactive;
                title.color = _colorTextTitleInactive;
                claim.SetActive(false);
            }
            timerOFF.SetActive(!activate);
            timerON.SetActive(activate);
            FuelObject.SetActive(!activate);
            missionComplete.SetActive(activate);
        }

        public void SetTimerActive(TimeSpan timeRemaining, int timeCost)
        {
            // Negative remaining time means the mission has finished. The card shows claim, hides
            // the complete-for-tickets button, displays the completed text and fills the bar.
            // Exactly zero still takes the countdown branch.
            if (timeRemaining.Ticks < 0)
            {
                if (!claim.activeSelf)
                {
                    claim.SetActive(true);
                }
                
                if(missionComplete.activeSelf)
                {
                    missionComplete.SetActive(false);       
                }
                timerText.text = Singleton<LocalizeManager>.Instance.GetText("_RESCUECENTER_MISSIONCOMPLETED");
                timeSlider.fillAmount = 1;
            }
            else
            {
                // This uses the TimeSpan components, so whole days are not shown; 1 day 2 h 5 m
                // reads "2 h 5 m 0 s".
                timerText.text = timeRemaining.Hours + " h " + timeRemaining.Minutes + " m " + timeRemaining.Seconds + " s";
                // The bar fills with the elapsed fraction, where timeCost is the full duration in
                // seconds. For example, 900 s left of 3600 gives 1 - 0.25 = 0.75.
                double time = (1 - ((float)timeRemaining.TotalSeconds / timeCost));
                timeSlider.fillAmount = (float) time;
                // The board prices the remaining seconds in tickets, and the result is truncated
                // to an int.
                int ticketCost =(int) Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime((float)timeRemaining.TotalSeconds);
                // The localized "_COMPLETE_FOR" text supplies the format, and the ticket count
                // fills its placeholder.
                completeForTicketsText.text = string.Format(Singleton<LocalizeManager>.Instance.GetText("_COMPLETE_FOR"), ticketCost);
            }
        }
    }
}
