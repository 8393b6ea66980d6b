/*
 * Switches between a Friends and a General tab using two toggles, each with a label shown only
 * while its toggle is on. Setup clears the callbacks, turns on the starting toggle, then stores
 * the callbacks and tab and fires the matching callback once. OnFocus attaches the toggle handlers
 * on focus and detaches them otherwise. A toggle turning on changes the current tab and fires that
 * tab's callback, while a toggle turning off only hides its label.
 */
using Framework.GUI.Controller;
using Framework.Utils;
using Game.Docs.Shared;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TabsFriendAndGeneralBehaviour : MonoBehaviour
{
    #region Public Delegates
    public delegate void OnActiveTabDelegate();
    #endregion

    #region Enums
    public enum Tabs
    {
        Friends,
        General,
    }
    #endregion

    #region Inspector Variables
    [SerializeField]
    private Toggle _friendsToggle = null;
    [SerializeField]
    private Toggle _generalToggle = null;

    [SerializeField]
    private Text _friendsTabText = null;
    [SerializeField]
    private Text _generalTabText = null;
    #endregion

    #region Private Variables
    private OnActiveTabDelegate _onActiveFriendTabCallback = null;
    private OnActiveTabDelegate _onActiveGeneralTabCallback = null;
    private Tabs _currentTab = Tabs.Friends;
    #endregion

    #region Public Properties
    public Toggle FriendsToggle
    {
        get
        {
            return _friendsToggle;
        }
    }

    public Toggle GeneralToggle
    {
        get
        {
            return _generalToggle;
        }
    }

    public Text FriendsTabText
    {
        get
        {
            return _friendsTabText;
        }
    }

    public Text GeneralTabText
    {
        get
        {
            return _generalTabText;
        }
    }

    public Tabs CurrentTab
    {
        get
        {
            return _currentTab;
        }
    }
    #endregion

    #region Public Methods

    public void Setup(OnActiveTabDelegate onActiveFriendTabCallback, OnActiveTabDelegate onActiveGeneralTabCallback, Tabs startTab)
    {
        // Clearing the callbacks before setting isOn means the toggle change cannot fire either
        // callback if the handlers are attached. The single notification comes from
        // InvokeActiveTab at the end.
        _onActiveFriendTabCallback = null;
        _onActiveGeneralTabCallback = null;

        if (startTab == Tabs.General)
        {
            // If the handlers are attached, setting isOn runs them, which also updates label
            // visibility.
            GeneralToggle.isOn = true;
        }
        else
        {
            FriendsToggle.isOn = true;
        }

        _onActiveFriendTabCallback = onActiveFriendTabCallback;
        _onActiveGeneralTabCallback = onActiveGeneralTabCallback;
        _currentTab = startTab;

        // Fires even when the tab did not change, so callers get exactly one notification per
        // Setup.
        InvokeActiveTab();
    }

    public void OnFocus(bool focus)
    {
        if (focus == true)
        {
            // Removing before adding keeps a single listener per toggle across repeated focus
            // calls.
            _friendsToggle.onValueChanged.RemoveListener(OnFriendsToggleValueChangedCallback);
            _friendsToggle.onValueChanged.AddListener(OnFriendsToggleValueChangedCallback);

            _generalToggle.onValueChanged.RemoveListener(OnGeneralToggleValueChangedCallback);
            _generalToggle.onValueChanged.AddListener(OnGeneralToggleValueChangedCallback);
        }
        else
        {
            _friendsToggle.onValueChanged.RemoveListener(OnFriendsToggleValueChangedCallback);

            _generalToggle.onValueChanged.RemoveListener(OnGeneralToggleValueChangedCallback);
        }
    }

    #endregion

    #region Private Methods

    private void OnFriendsToggleValueChangedCallback(bool isOn)
    {
        // Only the turn-on event changes the tab; a turn-off event leaves the tab alone.
        if (isOn)
        {
            if (_currentTab != Tabs.Friends)
            {
                _currentTab = Tabs.Friends;

                InvokeActiveTab();
            }
        }

        // The label follows the toggle on every event, whether on or off.
        _friendsTabText.gameObject.SetActive(isOn);
    }

    private void OnGeneralToggleValueChangedCallback(bool isOn)
    {
        if (isOn)
        {
            if (_currentTab != Tabs.General)
            {
                _currentTab = Tabs.General;

                InvokeActiveTab();
            }
        }

        _generalTabText.gameObject.SetActive(isOn);
    }

    /// <summary>
    /// Dispatches to the callback for the current tab and skips it when it is missing.
    /// </summary>
    private void InvokeActiveTab()
    {
        switch (_currentTab)
        {
            case Tabs.Friends:

                if (_onActiveFriendTabCallback != null)
                {
                    _onActiveFriendTabCallback();
                }

                break;
            case Tabs.General:

                if (_onActiveGeneralTabCallback != null)
                {
                    _onActiveGeneralTabCallback();
                }

                break;
        }
    }

    #endregion
}
