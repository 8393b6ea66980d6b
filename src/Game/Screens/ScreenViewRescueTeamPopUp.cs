/*
 * Container whose public fields, set in the inspector, hold the cancel and accept buttons, a
 * reward view and the time, description and title texts.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewRescueTeamPopUp : ScreenView
    {
        public ControlInput ButtonCancel;
        public ControlInput ButtonAccept;
        public DailyRewardInfoView Reward;
        public Text Time;
        public Text Description;
        public Text Title;
    }
}
