/*
 * Holds the objects of a screen showing a newly bred animal: claim and share controls, a
 * render-texture controller, the new animal instance, and fusion and hybrid effects, each with its
 * own father and mother object. A rarity Text completes the set.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework;
using Framework.GUI.Controller;

namespace Game.Screens
{
	public class ScreenViewBreedingNewAnimal : Framework.GUI.ScreenView
	{
		/// <summary>
		/// These two buttons are public fields and can be reassigned by any code, unlike the
		/// serialized private fields below, which are exposed through get-only properties.
		/// </summary>
		public ControlInput ButtonClaim;
		public ControlInput ButtonShare;
		[SerializeField] private NewAnimalRenderTextureController _newAnimalRenderTextureController;
		[SerializeField] private GameObject _newAnimalinstance;
		[SerializeField] private GameObject _fusionEffect;
		[SerializeField] private GameObject _hybridEffect;
		[SerializeField] private GameObject _fusionfather;
		[SerializeField] private GameObject _fusionmother;
		[SerializeField] private GameObject _hybridfather;
		[SerializeField] private GameObject _hybridmother;
		[SerializeField] private Text _rarityText;


		public GameObject FusionFather {get {return _fusionfather;}}
		public GameObject FusionMother {get {return _fusionmother;}}
		public GameObject HybridFather {get {return _hybridfather;}}
		public GameObject HybridMother {get {return _hybridmother;}}
		public GameObject FusionEffect {get {return _fusionEffect;}}
		public GameObject HybridEffect {get {return _hybridEffect;}}
		public GameObject NewAnimal {get {return _newAnimalinstance;}}
		public NewAnimalRenderTextureController NewAnimalRenderTextureController {get {return _newAnimalRenderTextureController;}}
        public Text RarityAnimalText { get {return _rarityText; } } 
    }
}
