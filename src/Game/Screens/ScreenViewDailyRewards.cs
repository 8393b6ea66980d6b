/*
 * Holds a daily-rewards screen's grid layout, its exit, claim, video, previous and next controls,
 * a today slot, and two sprites labelled random and special. All are read-only references set in
 * the inspector.
 */
using Framework;
using Framework.GUI.Controller;
using Game.Screens.Components;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewDailyRewards : Framework.GUI.ScreenView
    {
		[SerializeField]	    private GridLayoutGroup _grid;
		[SerializeField]	    private ControlInput _exitButton;
		[SerializeField]	    private ControlInput _claimButton;
		[SerializeField]	    private ControlInput _videoButton;
		[SerializeField]	    private GameObject _todaySlot;
		[SerializeField] 		private ControlInput _previousButton;
		[SerializeField] 	    private ControlInput _nextButton;
		/// <summary>
		/// These two sprites are assets, not scene objects, so they can be assigned from the
		/// project and reused by whatever reads them.
		/// </summary>
		[SerializeField]	    private Sprite _spriteRandom;
		[SerializeField]	    private Sprite _spriteSpecial;

		public GridLayoutGroup Grid{ get { return _grid; } }
		public ControlInput ExitButton{ get { return _exitButton; } }
		public ControlInput ClaimButton{ get { return _claimButton; } }
		public ControlInput VideoButton{ get { return _videoButton; } }
		public GameObject TodaySlot { get { return _todaySlot; }}
		public ControlInput PreviousButton { get { return _previousButton; } }
		public ControlInput NextButton { get { return _nextButton; } }
		public Sprite SpriteRandom { get { return _spriteRandom; } }
		public Sprite SpriteSpecial { get { return _spriteSpecial; } }
    }
}
