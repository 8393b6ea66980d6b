/*
 * Collects a screen's exit and breed controls, a scroll view, and three game-specific components
 * for render textures, nest slots and habitat filter tabs. All are filled from the inspector and
 * exposed read-only.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.GUI.Controller;
using Framework;

namespace Game.Screens
{
    public class ScreenViewBreedingCenter : Framework.GUI.ScreenView
    {
		[SerializeField] 				private ControlInput _exitButton;
		[SerializeField] 				private ControlInput _breedButton;
		[SerializeField]				private ScrollRect _breedScroll;
		/// <summary>
		/// This view only stores the three game components below and calls nothing on them, so
		/// their setup and updates happen wherever the properties are read.
		/// </summary>
		[SerializeField]				private BreedingRenderTextureController _breedingRenderTextureController;
		[SerializeField]				private BreedNestSlotsBehaviour _breedNestSlotsBehaviour;
		[SerializeField]				private TabsFilterHabitatBehaviour _tabsFilterHabitatBehaviour;


		public ControlInput 	ExitButton{ get { return _exitButton; } }
		public ControlInput 	BreedButton { get { return _breedButton; } }
		public ScrollRect BreedScroll{ get { return _breedScroll; } }
		public BreedingRenderTextureController BreedingRenderTextureController { get { return _breedingRenderTextureController; } } 
		public BreedNestSlotsBehaviour BreedNestSlotsBehaviour { get { return _breedNestSlotsBehaviour; } }
		public TabsFilterHabitatBehaviour TabsFilterHabitatBehaviour { get { return _tabsFilterHabitatBehaviour; } }
	}
}
