/*
 * Fills a ScrollRect's content with one social row per user and routes each row's visit-button
 * click back to a delegate supplied by the caller. Setup stores the delegate. SetItemsSocialScroll
 * sizes the content to the user count and sorts the list in place, descending by the chosen
 * leaderboard metric. It then gives each user a dense rank, where tied users share a rank, and
 * hands that user to the child at the same index. UpdateVisitButtons refreshes the visit button on
 * every row already built. The ScrollRect is cached in Awake, so calls made before Awake find it
 * null.
 */
using Framework.GUI.Controller;
using Framework.Utils;
using static Game.Docs.Shared.LeaderboardRewards;
using Game.Screens.Components;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Screens.Components
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollItemsSocialBehaviour : MonoBehaviour
    {
        #region Public Delegates
        public delegate void OnVisitButtonClickDelegate(Docs.Shared.UserInfo userInfo);
        #endregion

        #region Private Variables
        /// <summary>
        /// Cached in Awake; the RequireComponent attribute guarantees a ScrollRect on the same
        /// object.
        /// </summary>
        private ScrollRect _itemsScroll = null;
        /// <summary>
        /// Stays null until Setup runs, and while it is null visit clicks are ignored.
        /// </summary>
        private OnVisitButtonClickDelegate _onVisitButtonClickCallback = null;
        #endregion

        #region Public Properties
		public ScrollRect ItemsScroll
		{
			get
			{
				return _itemsScroll;
			}
		}
		#endregion

		#region Unity Methods

		private void Awake()
        {
            _itemsScroll = GetComponent<ScrollRect>();
        }

        #endregion

        #region Public methods

        public void Setup(OnVisitButtonClickDelegate onVisitButtonClickCallback)
        {
            _onVisitButtonClickCallback = onVisitButtonClickCallback;
        }

        /// <summary>
        /// Sets the items social scroll.
        /// </summary>
        /// <param name="userInfos"> user infos.</param>
        /// <param name="assetBundleName"> asset bundle name.</param>
        /// <param name="prefabName"> prefab item name.</param>
        /// <param name="sceneRoot"> scene root to instantiate the items</param>
        
        public void SetItemsSocialScroll(List<Docs.Shared.UserInfo> userInfos, string assetBundleName, string prefabName, GameObject sceneRoot, LeaderboardType leaderboardType = LeaderboardType.Exp, bool showRankingsItems = false)
		{            
            // The loop below reads content.GetChild(i) for every user, so this call must leave at
            // least userInfos.Count children under the content.
            Framework.Utils.Scene.ResizeGridItems(_itemsScroll.content.gameObject, userInfos.Count, assetBundleName, prefabName, sceneRoot, false);

            // Chosen once and used both for sorting and for the tie test in the ranking loop, so
            // ranks always follow the sort order.
            Comparison<Docs.Shared.UserInfo> comparisonLeaderboardData;

            if (leaderboardType == LeaderboardType.Exp)
            {
                comparisonLeaderboardData = CompareExperience;
            }
            else if (leaderboardType == LeaderboardType.AnimalsReleased)
            {
                comparisonLeaderboardData = CompareAnimalsReleased;
            }
            else
            {
                // Any leaderboard type other than Exp or AnimalsReleased ranks by coins generated.
                comparisonLeaderboardData = CompareCoinsGenerated;
            }                

            // Sorts the caller's own list in place. List.Sort is not stable, so tied users may
            // come out in any order.
            userInfos.Sort(comparisonLeaderboardData);

            // Dense rank, zero-based here and shown one-based by SetItemSocial. For example,
            // experiences 500, 500 and 300 display as ranks 1, 1 and 2.
            int ranking = 0;
            
            for (int i = 0; i < userInfos.Count; i++)
            {
                SetItemSocial(userInfos[i], _itemsScroll.content.GetChild(i), ranking, leaderboardType, showRankingsItems);

                // The last user has no successor to compare against.
                if (i < userInfos.Count - 1)
                {
                    // The rank advances only when the next user differs; equal values keep the
                    // same rank.
                    if (comparisonLeaderboardData(userInfos[i], userInfos[i + 1]) != 0)
                    {
                        ranking++;
                    }
                }
            }

            // Normalized (0,0) is the bottom-left of the scroll area.
            _itemsScroll.normalizedPosition = Vector2.zero;
		}

        /// <summary>
        /// The comparison is b against a, not a against b, so higher values sort first. The other
        /// two comparers follow the same pattern.
        /// </summary>
        private int CompareExperience(Docs.Shared.UserInfo a, Docs.Shared.UserInfo b)
        {
            return b.UserCurrency.Experience.CompareTo(a.UserCurrency.Experience);
        }

        private int CompareCoinsGenerated(Docs.Shared.UserInfo a, Docs.Shared.UserInfo b)
        {
            return b.CoinsGenerated.CompareTo(a.CoinsGenerated);
        }

        private int CompareAnimalsReleased(Docs.Shared.UserInfo a, Docs.Shared.UserInfo b)
        {
            return b.AnimalsReleased.CompareTo(a.AnimalsReleased);
        }

        /// <summary>
        /// Updates the visit buttons.
        /// </summary>

        public void UpdateVisitButtons()
        {
            // Walks every direct child of the content and skips any child without an
            // ItemSocialView.
            foreach (Transform child in _itemsScroll.content)
            {
                var itemSocailView = child.GetComponent<ItemSocialView>();
                if (itemSocailView != null)
                {
                    itemSocailView.SetVisitButton();
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Raises the item visit click callback event.
        /// </summary>
        /// <param name="controlInput">Control input.</param>
        /// <param name="eventData">Event data.</param>
        private void OnItemVisitClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // A tag that is null or not a UserInfo is ignored.
            if (controlInput.Tag is Docs.Shared.UserInfo)
            {
                if (_onVisitButtonClickCallback != null)
                {
                    _onVisitButtonClickCallback(controlInput.Tag as Docs.Shared.UserInfo);
                }
            }
        }
        /// <summary>
        /// Sets the item social.
        /// </summary>
        /// <param name="userInfo">user holder of the item.</param>
        /// <param name="transform">transform panel holder of the item.</param>
        private void SetItemSocial(Docs.Shared.UserInfo userInfo, Transform transform, int index, LeaderboardType leaderboardType = LeaderboardType.Exp, bool showRankingsItems = false)
        {
            ItemSocialView itemSocialView = transform.GetComponent<ItemSocialView>();

            if (itemSocialView != null)
            {
                if (itemSocialView.VisitButton != null)
                {
                    itemSocialView.VisitButton.Tag = userInfo;
                    // Removing before adding keeps at most one subscription from this handler when
                    // rows are reused across repeated calls.
                    itemSocialView.VisitButton.OnInputClickEvent -= OnItemVisitClickCallback;
                    itemSocialView.VisitButton.OnInputClickEvent += OnItemVisitClickCallback;
                }

                // index is the zero-based dense rank, and the view receives it as one-based.
                itemSocialView.SetupView(userInfo, index + 1, leaderboardType, showRankingsItems);
            }
        }

        #endregion
    }
}
