/*
 * Show binds the prompt to one placeable and anchors it over that building; from then on, Update
 * rereads the building each frame, hides the prompt once the building is gone or no longer under
 * construction, and otherwise refreshes the price. A skip-button click runs
 * SkipWithPlaceableBehaviour, which queues a SkipTimeTask behind the server loading screen. The
 * task's end callback then finishes the building and takes the coins. A click on the background
 * grid hides the prompt at any time.
 */
using System;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Board;
using Game.Docs.Shared;
using Game.Network;
using Game.Screens;
using Game.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Prompt over a building under construction that finishes it at once for premium coins, placed on
/// the board through BoardToUI.
/// </summary>
public class BuildingSkipInputBehaviour : MonoBehaviour
{
    [SerializeField]
    private ControlInput _skipButton;

    [SerializeField]
    private Text _textTickets;

    private PlaceableBehaviour _placeableBehaviour;

    private void Start()
    {
        // Starts hidden; Show activates it.
        gameObject.SetActive(false);
        // Subscribed in Start rather than OnEnable, so hiding the prompt keeps this subscription;
        // it is dropped only in OnDestroy.
        RegionInputBehaviour.OnBackgroundGridClickEvent += OnBackgroundGridClickCallback;
    }

    private void OnEnable()
    {
        // Removing first keeps repeated enables from adding the handler twice, which would queue
        // two skip tasks for one click.
        _skipButton.OnInputClickEvent -= OnSkipButtonClickCallback;
        _skipButton.OnInputClickEvent += OnSkipButtonClickCallback;
    }

    private void OnDisable()
    {
        _skipButton.OnInputClickEvent -= OnSkipButtonClickCallback;
    }

    private void OnDestroy()
    {
        RegionInputBehaviour.OnBackgroundGridClickEvent -= OnBackgroundGridClickCallback;
    }

    private void Update()
    {
        // Once a skip or the timer finishes, the state leaves InConstruction and the prompt hides
        // itself here.
        if (_placeableBehaviour == null || _placeableBehaviour.BuildingInstance == null ||
            _placeableBehaviour.BuildingInstance.ConstructionState != BuildingInstance.eConstructionState.InConstruction)
        {
            Hidden();
            return;
        }

        // The price falls as the construction goes on.
        _textTickets.text = GetSkipCost(_placeableBehaviour).ToString();
    }

    public void Show(PlaceableBehaviour placeableBehaviour)
    {
        _placeableBehaviour = placeableBehaviour;
        gameObject.SetActive(true);
        // Reuses the anchor component left by an earlier Show and adds one only the first time;
        // the anchor is set up with no offset.
        BoardToUI boardToUI = GetComponent<BoardToUI>();
        if (boardToUI == null)
        {
            boardToUI = gameObject.AddComponent<BoardToUI>();
        }
        boardToUI.Setup(placeableBehaviour.gameObject, Vector3.zero);
    }

    public void Hidden()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the local balance is checked here; the coins are taken off once the server accepts.
    /// </summary>
    public void SkipWithPlaceableBehaviour(PlaceableBehaviour placeableBehaviour)
    {
        int cost = GetSkipCost(placeableBehaviour);
        GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
        if (user.Currency.PremiumCoins >= cost)
        {
            ScreenControllerServerLoading.Show();
            SkipTimeTask task = new SkipTimeTask(placeableBehaviour.BuildingInstance, placeableBehaviour.BuildingInstance.ArchetypeID,
                NetworkConstantsZoo.eSkipTimeParam.SkipConstructionTime, cost);
            task.OnTaskEnded += OnSkipTimeTaskEndedCallback;
            Singleton<TaskManager>.Instance.AddTask(task);
        }
        else
        {
            ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
        }
    }

    private int GetSkipCost(PlaceableBehaviour placeableBehaviour)
    {
        // Truncated to whole seconds, so 90.7 seconds left gives 90; once the date has passed the
        // value goes negative, and the board's conversion sets the price for that case.
        int secondsLeft = (int)(placeableBehaviour.BuildingInstance.DateToInaugurate - TimeSpanGame.Now()).TotalSeconds;
        return (int)Singleton<BoardBehaviour>.Instance.GetTicketCostFotPendingTime(secondsLeft);
    }

    private void OnSkipButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
    {
        // Clicks during a screen transition or load are dropped, so no skip is queued behind them.
        if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
        {
            return;
        }
        SkipWithPlaceableBehaviour(_placeableBehaviour);
    }

    /// <summary>
    /// The building is found from the server result; its construction ends on the next frame of
    /// PlaceableBehaviour, which then waits for the deploy tap.
    /// </summary>
    private void OnSkipTimeTaskEndedCallback(TaskResult result)
    {
        ScreenControllerServerLoading.Hide();

        SkipTimeTaskResult skipTimeTaskResult = result as SkipTimeTaskResult;
        // On a failed or missing result only the loading screen closes: no coins are taken and the
        // prompt stays up.
        if (skipTimeTaskResult != null && skipTimeTaskResult.IsOK)
        {
            // Found again from the result's instance guid rather than from _placeableBehaviour,
            // which Show may have pointed at another building in the meantime; a building no
            // longer on the board is passed over.
            PlaceableBehaviour placeableBehaviour = Singleton<BoardBehaviour>.Instance.GetBehaviourByArchetypeInstanceId(new Guid(skipTimeTaskResult.StrInstanceGuid));
            if (placeableBehaviour != null)
            {
                placeableBehaviour.BuildingInstance.DateToInaugurate = TimeSpanGame.Now();
            }

            GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
            // Takes the amount the server reports rather than the cost computed at the click, so
            // the balance follows the server even if the price changed while waiting.
            user.Currency.PremiumCoins -= skipTimeTaskResult.SkipTimeCost;

            Hidden();
        }
    }

    private void OnBackgroundGridClickCallback(TerrainTile tileClick)
    {
        Hidden();
    }
}
