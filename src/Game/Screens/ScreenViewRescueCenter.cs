/*
 * Screen view that exposes the exit, fuel and tickets controls with their value texts.
 * PopulateGrid sizes the mission grid, then caches the RescueMissionView components found under it
 * so a controller can fill each one.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewRescueCenter : ScreenView
    {
        /// <summary>
        /// Set only by PopulateGrid, and hidden from the inspector, so read it after that call.
        /// </summary>
        [HideInInspector]
        public RescueMissionView[] RescueViews;

        public ControlInput ExitButton
        {
            get { return _exitButton; }
        }
        public ControlInput FuelButton
        {
            get { return _FuelButtonControlInput; }
        }
        public Text FuelValueText
        {
            get { return _fuelValueText; }
        }
        public ControlInput TicketsButton
        {
            get { return _ticketsButtonControlInput; }
        }
        public Text TicketsValueText
        {
            get { return _ticketsValueText; }
        }       

        [SerializeField]
        private ControlInput _exitButton;
        [SerializeField]
        private ControlInput _FuelButtonControlInput;
        [SerializeField]
        private ControlInput _ticketsButtonControlInput;
        [SerializeField]
        private Text _fuelValueText;
        [SerializeField]
        private Text _ticketsValueText;

        [SerializeField]
        private GameObject _gridObject;


        public void PopulateGrid(int missionsCount, string assetBundleName, string prefabName, GameObject sceneRoot)
        {
            Scene.ResizeGridItems(_gridObject, missionsCount, assetBundleName, prefabName, sceneRoot,false);
            // Runs after the resize so the array matches the new children. Passing true also
            // collects views on inactive objects, so inactive entries are included too.
            RescueViews = _gridObject.GetComponentsInChildren<RescueMissionView>(true);
        }
    }
}
