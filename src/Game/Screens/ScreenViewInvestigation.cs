using Framework.GUI;
using Framework.GUI.Controller;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
	/// <summary>
	/// Screen View Investigation.
	/// </summary>
	public class ScreenViewInvestigation : ScreenView
	{
		/// <summary>
		/// The close button.
		/// </summary>
		[SerializeField] private ControlInput _closeButton;
		/// <summary>
		/// The investigation roots.
		/// </summary>
		[SerializeField] List<GameObject> _investigationRoots = new List<GameObject>();
		/// <summary>
		/// The slot progress.
		/// </summary>
		public List<ProgressBehaviourView> SlotProgress = new List<ProgressBehaviourView>();
		/// <summary>
		/// The slot available.
		/// </summary>
		public List<GameObject> SlotAvailable = new List<GameObject>();
		/// <summary>
		/// The slot locked.
		/// </summary>
		public List<GameObject> SlotLocked = new List<GameObject>();
		/// <summary>
		/// The slots.
		/// </summary>
		public List<GameObject> Slots = new List<GameObject>();

		/// <summary>
		/// The investigation descriptions.
		/// </summary>
		[SerializeField] List<UnityEngine.UI.Text> _investigationDescriptions = new List<UnityEngine.UI.Text>();
		/// <summary>
		/// The investigation titles.
		/// </summary>
		[SerializeField] List<UnityEngine.UI.Text> _investigationTitles = new List<UnityEngine.UI.Text>();
		/// <summary>
		/// The investigation images.
		/// </summary>
		[SerializeField] List<UnityEngine.UI.Image> _investigationImages = new List<UnityEngine.UI.Image>();
		/// <summary>
		/// The investigation coins.
		/// </summary>
		[SerializeField] List<GameObject> _investigationCoins = new List<GameObject>();
		/// <summary>
		/// The investigation tickets.
		/// </summary>
		[SerializeField] List<GameObject> _investigationTickets = new List<GameObject>();
		/// <summary>
		/// The investigation buttons.
		/// </summary>
		[SerializeField] List<ControlInput> _investigationButtons = new List<ControlInput>();
		/// <summary>
		/// The investigation button texts.
		/// </summary>
		[SerializeField] List<UnityEngine.UI.Text> _investigationButtonTexts = new List<UnityEngine.UI.Text>();
		/// <summary>
		/// The investigation arrows.
		/// </summary>
		[SerializeField] List<GameObject> _investigationArrows = new List<GameObject>();

		/// <summary>
		/// The slot buttons.
		/// </summary>
		public List<ControlInput> SlotButtons = new List<ControlInput>();
		/// <summary>
		/// The slot button texts.
		/// </summary>
		public List<UnityEngine.UI.Text> SlotButtonTexts = new List<UnityEngine.UI.Text>();
		/// <summary>
		/// The slot images.
		/// </summary>
		public List<UnityEngine.UI.Image> SlotImages = new List<UnityEngine.UI.Image>();
		/// <summary>
		/// The skip buttons.
		/// </summary>
		public List<ControlInput> SkipButtons = new List<ControlInput>();
		/// <summary>
		/// The skip button texts.
		/// </summary>
		public List<UnityEngine.UI.Text> SkipButtonTexts = new List<UnityEngine.UI.Text>();
		/// <summary>
		/// The skip button images.
		/// </summary>
		public List<UnityEngine.UI.Image> SkipButtonImages = new List<UnityEngine.UI.Image>();
		/// <summary>
		/// The claim button texts.
		/// </summary>
		public List<UnityEngine.UI.Text> ClaimButtonTexts = new List<UnityEngine.UI.Text>();
		/// <summary>
		/// The unlock slot buttons.
		/// </summary>
		public List<ControlInput> UnlockSlotButtons = new List<ControlInput>();
		/// <summary>
		/// The unlock slot button texts.
		/// </summary>
		public List<UnityEngine.UI.Text> UnlockSlotButtonTexts = new List<UnityEngine.UI.Text>();

		/// <summary>
		/// Gets the close button.
		/// </summary>
		/// <value>The close button.</value>
		public ControlInput CloseButton{get{ return _closeButton; }}
		/// <summary>
		/// Gets the investigation roots.
		/// </summary>
		/// <value>The investigation roots.</value>
		public List<GameObject> InvestigationRoots { get { return _investigationRoots; } }
		/// <summary>
		/// Gets the investigation descriptions.
		/// </summary>
		/// <value>The investigation descriptions.</value>
		public List<UnityEngine.UI.Text> InvestigationDescriptions { get { return _investigationDescriptions; } }
		/// <summary>
		/// Gets the investigation titles.
		/// </summary>
		/// <value>The investigation titles.</value>
		public List<UnityEngine.UI.Text> InvestigationTitles { get { return _investigationTitles; } }
		/// <summary>
		/// Gets the investigation images.
		/// </summary>
		/// <value>The investigation images.</value>
		public List<UnityEngine.UI.Image> InvestigationImages { get { return _investigationImages; } }
		/// <summary>
		/// Gets the investigation coins.
		/// </summary>
		/// <value>The investigation coins.</value>
		public List<GameObject> InvestigationCoins { get { return _investigationCoins; } }
		/// <summary>
		/// Gets the investigation tickets.
		/// </summary>
		/// <value>The investigation tickets.</value>
		public List<GameObject> InvestigationTickets { get { return _investigationTickets; } }
		/// <summary>
		/// Gets the investigation buttons.
		/// </summary>
		/// <value>The investigation buttons.</value>
		public List<ControlInput> InvestigationButtons { get { return _investigationButtons; } }
		/// <summary>
		/// Gets the investigation button texts.
		/// </summary>
		/// <value>The investigation button texts.</value>
		public List<UnityEngine.UI.Text> InvestigationButtonTexts { get { return _investigationButtonTexts; } }
		/// <summary>
		/// Gets the investigation arrows.
		/// </summary>
		/// <value>The investigation arrows.</value>
		public List<GameObject> InvestigationArrows { get { return _investigationArrows; } }

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake() {
			// The public slot lists and the serialized investigation lists are parallel by index,
			// filled in the Inspector; nothing here checks that their lengths match, so callers
			// indexing one list by another's index rely on the scene wiring keeping them aligned.
			// Awake only defers to the base screen view, so any setup the base class does still
			// runs before this screen is used, and an override added later must keep this call
			// first.
			base.Awake();
		}
	}
}
