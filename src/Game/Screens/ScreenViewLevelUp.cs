using UnityEngine;
using UnityEngine.UI;
using Game.Screens.Components;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils;

namespace Game.Screens
{
	/// <summary>
	/// Screen view level up.
	/// </summary>
	public class ScreenViewLevelUp : ScreenView
	{
		/// <summary>
		/// The big volume.
		/// </summary>
		[SerializeField] float _bigVolume = 6f;
		/// <summary>
		/// The big scale of the animals when reward for share.
		/// </summary>
		[SerializeField] Vector3 _BigAnimalsScale = Vector3.one;
		/// <summary>
		/// The normal scale of the animals when normal reward.
		/// </summary>
		[SerializeField] Vector3 _NormalAnimalsScale = new Vector3 (1f, 1f, 1f);

		/// <summary>
		/// The claim button.
		/// </summary>
		[SerializeField] private ControlInput _claimButton;
		/// <summary>
		/// The share button.
		/// </summary>
		[SerializeField] private ControlInput _shareButton;

		/// <summary>
		/// The share reward sprite.
		/// </summary>
		[SerializeField] Image _shareRewardSprite;
		/// <summary>
		/// The unlocked item scroll.
		/// </summary>
		[SerializeField] private ScrollRect _unlockedItemScroll;
		/// <summary>
		/// The reward item grid.
		/// </summary>
		[SerializeField] private GameObject _rewardItemGrid;
		/// <summary>
		/// The title text.
		/// </summary>
		[SerializeField] private UnityEngine.UI.Text _titleText;
		/// <summary>
		/// The share text.
		/// </summary>
		[SerializeField] private UnityEngine.UI.Text _shareText;
		/// <summary>
		/// The share reward value text.
		/// </summary>
		[SerializeField] private UnityEngine.UI.Text _shareRewardValueText;

		/// <summary>
		/// The level up render texture controller.
		/// </summary>
		[SerializeField] LevelUpRenderTextureController _levelUpRenderTextureController;
		/// <summary>
		/// The panel rect transform.
		/// </summary>
		[SerializeField] RectTransform _panelRectTransform;

		/// <summary>
		/// The unlock text.
		/// </summary>
		[SerializeField] private UnityEngine.UI.Text _unlockText;

		/// <summary>
		/// Gets the claim button.
		/// </summary>
		/// <value>The claim button.</value>
		public ControlInput ClaimButton { get{ return _claimButton; } }
		/// <summary>
		/// Gets the share button.
		/// </summary>
		/// <value>The share button.</value>
		public ControlInput ShareButton { get{ return _shareButton; } }

		/// <summary>
		/// Gets the share text.
		/// </summary>
		/// <value>The share text.</value>
		public UnityEngine.UI.Text ShareText { get{ return _shareText; } }
		/// <summary>
		/// Gets the share reward value text.
		/// </summary>
		/// <value>The share reward value text.</value>
		public UnityEngine.UI.Text ShareRewardValueText { get{ return _shareRewardValueText; } }

		/// <summary>
		/// Gets the share reward sprite.
		/// </summary>
		/// <value>The share reward sprite.</value>
		public Image ShareRewardSprite { get{ return _shareRewardSprite; } }

		/// <summary>
		/// Gets the unlocked item scroll.
		/// </summary>
		/// <value>The unlocked item scroll.</value>
		public ScrollRect UnlockedItemScroll {get{ return _unlockedItemScroll; } }
		/// <summary>
		/// Gets the reward item grid.
		/// </summary>
		/// <value>The reward item grid.</value>
		public GameObject RewardItemGrid {get{ return _rewardItemGrid; } }
		/// <summary>
		/// Gets the title text.
		/// </summary>
		/// <value>The title text.</value>
		public UnityEngine.UI.Text TitleText { get{ return _titleText; } }

		/// <summary>
		/// Gets the level up render texture controller.
		/// </summary>
		/// <value>The level up render texture controller.</value>
		public LevelUpRenderTextureController LevelUpRenderTextureController { get{ return _levelUpRenderTextureController; } }
		/// <summary>
		/// Gets the big volume.This is used when share button is clicked
		/// </summary>
		/// <value>The big volume.</value>
		public float BigVolume {get{ return _bigVolume; } }
		/// <summary>
		/// Gets the scale of the big animals.
		/// </summary>
		/// <value>The size of the big animals.</value>
		public Vector3 BigAnimalScale{get{ return _BigAnimalsScale; } }
		/// <summary>
		/// Gets the scale of the normal animals.
		/// </summary>
		/// <value>The size of the normal animals.</value>
		public Vector3 NormalAnimalScale { get{ return _NormalAnimalsScale; }} 

		/// <summary>
		/// Gets the panel rect transform.
		/// </summary>
		/// <value>The panel rect transform.</value>
		public RectTransform PanelRectTransform {get{ return _panelRectTransform; } }
		/// <summary>
		/// Gets the unlock text.
		/// </summary>
		/// <value>The unlock text.</value>
		public UnityEngine.UI.Text UnlockText { get { return _unlockText; } }

	}
}
