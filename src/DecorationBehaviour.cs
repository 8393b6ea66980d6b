/*
 * Shows a percentage label over each habitat that a decoration improves, while that decoration is
 * selected and the board is in the BuildingEdition, Buy or PlaceFromInventory state, and draws a
 * debug outline of the decoration's area. Awake subscribes to board events and sets the show-mode
 * flag from the current zoo state. The push and pop state handlers then turn that flag on and off,
 * and the selection handler sets _bIsSelected. ShowBonusInfoes runs only when both flags are true.
 * Labels are borrowed from BonusInfoManager and kept per habitat id until ClearBonusInfoes hands
 * them back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;

public class DecorationBehaviour : PlaceableBehaviour
{    
    /// <summary>
    /// True while the board is in one of the three editing states; Awake and the push handler set
    /// it, and the pop handler clears it.
    /// </summary>
    private bool _bBonusShowMode;
    private bool _bIsSelected;
    /// <summary>
    /// Maps a habitat id to the pooled label shown for it. OnDestroy sets it to null, which is why
    /// ClearBonusInfoes checks for null.
    /// </summary>
    private Dictionary<System.Guid, Text> _ShownBonusInfoes = new Dictionary<System.Guid, Text>(new Framework.Utils.GUID());

    protected override void Awake()
    {
        base.Awake();

        // Removing a handler that was never added does nothing, so remove-then-add leaves exactly
        // one subscription even if Awake runs again.
        Singleton<BoardBehaviour>.Instance.OnBoardPopState -= OnInstanceOnBoardPopState;
        Singleton<BoardBehaviour>.Instance.OnBoardPopState += OnInstanceOnBoardPopState;

        Singleton<BoardBehaviour>.Instance.OnBoardPushState -= OnInstanceOnBoardPushState;
        Singleton<BoardBehaviour>.Instance.OnBoardPushState += OnInstanceOnBoardPushState;

        Singleton<BoardBehaviour>.Instance.OnMoveInstance -= OnMoveInstance;
        Singleton<BoardBehaviour>.Instance.OnMoveInstance += OnMoveInstance;

        Singleton<BoardBehaviour>.Instance.OnDeleteBuilding -= OnDeleteBuilding;
        Singleton<BoardBehaviour>.Instance.OnDeleteBuilding += OnDeleteBuilding;

        Singleton<BoardBehaviour>.Instance.OnBuildingSelection -= OnBuildingSelection;
        Singleton<BoardBehaviour>.Instance.OnBuildingSelection += OnBuildingSelection;

        // The board may already be in an editing state when this decoration is created, after its
        // push event has fired, so the flag is set from the current state here.
        eZooStates currentState = Singleton<BoardBehaviour>.Instance.ZooState;
        if (currentState == eZooStates.BuildingEdition || currentState == eZooStates.Buy || currentState == eZooStates.PlaceFromInventory)
        {
            _bBonusShowMode = true;
        }
    }

    protected override void Update()
    {
        base.Update();

        if (_bBonusShowMode && Singleton<BoardBehaviour>.Instance.SelectedInstance == BuildingInstance)
        {
            DecorationArchetype archetype = (DecorationArchetype)BuildingInstance.Archetype;            

            // The footprint grows by Area tiles on every side, but only the low edges are clamped
            // to 0. Example: X=1, Area=3, Width=2 gives TopLeft.x = -2, clamped to 0, and
            // BottomRight.x = 1+2-1+3 = 5.
            Vector2 TopLeft     = new Vector2(BuildingInstance.X - archetype.Area, BuildingInstance.Y - archetype.Area);
            if (TopLeft.x < 0)
            {
                TopLeft = new Vector2(0, TopLeft.y);
            }
            if (TopLeft.y < 0)
            {
                TopLeft = new Vector2(TopLeft.x, 0);
            }

            Vector2 BottomRight = new Vector2(BuildingInstance.X + archetype.Width  - 1 + archetype.Area, BuildingInstance.Y + archetype.Height - 1 + archetype.Area);

            // The two remaining corners each take one coordinate from TopLeft and the other from
            // BottomRight.
            Vector2 TopRight    = new Vector2(TopLeft.x, BottomRight.y);
            Vector2 BottomLeft  = new Vector2(BottomRight.x, TopLeft.y);

            // Each corner asks Terrain for a different point of its tile, so the outline follows
            // tile corners rather than tile centres.
            Vector3 TL = Singleton<BoardBehaviour>.Instance.Terrain.GetTilePosStart((int)TopLeft.x, (int)TopLeft.y);
            Vector3 BR = Singleton<BoardBehaviour>.Instance.Terrain.GetTilePosEnd((int)BottomRight.x, (int)BottomRight.y);
            Vector3 TR = Singleton<BoardBehaviour>.Instance.Terrain.GetTilePosCorner2((int)TopRight.x, (int)TopRight.y);
            Vector3 BL = Singleton<BoardBehaviour>.Instance.Terrain.GetTilePosCorner1((int)BottomLeft.x, (int)BottomLeft.y);

            Debug.DrawLine(TL, TR);
            Debug.DrawLine(TL, BL);
            Debug.DrawLine(TR, BR);
            Debug.DrawLine(BL, BR);
        }
    }

    protected override void OnDestroy()
    {
        // Labels go back to the manager while the dictionary still exists; the dictionary is set
        // to null further down.
        ClearBonusInfoes();

        // The board singleton may already be gone, for example during teardown, so unsubscribing
        // is skipped in that case.
        if (Singleton<BoardBehaviour>.Instance)
        {
            Singleton<BoardBehaviour>.Instance.OnBoardPopState -= OnInstanceOnBoardPopState;
            Singleton<BoardBehaviour>.Instance.OnBoardPushState -= OnInstanceOnBoardPushState;
            Singleton<BoardBehaviour>.Instance.OnMoveInstance -= OnMoveInstance;
            Singleton<BoardBehaviour>.Instance.OnDeleteBuilding -= OnDeleteBuilding;
            Singleton<BoardBehaviour>.Instance.OnBuildingSelection -= OnBuildingSelection;
        }

        _ShownBonusInfoes = null;

        base.OnDestroy();
    }

    // -----------------------------------------------------------------------

    public void ShowBonusInfoes()
    {
        // Labels appear only for a selected decoration while an editing state is active.
        if (!_bBonusShowMode || !_bIsSelected)
        {
            return;
        }

        // Gathers the labels still in use during this pass, so that labels for habitats no longer
        // improved can be released afterwards.
        HashSet<Text> ShownTexts = new HashSet<Text>();

        DecorationInstance myInstance = BuildingInstance as DecorationInstance;

        if (myInstance != null)
        {
            // Runs backwards because unknown ids are removed from HabitatsImproved inside the
            // loop, and removing an entry does not shift the indices still to be visited.
            for (int i = myInstance.HabitatsImproved.Count - 1; i >= 0; --i)
            {
                System.Guid guid = myInstance.HabitatsImproved[i];

                HabitatInstance habitatNear;
                if (Singleton<BoardBehaviour>.Instance.ZooBoard.HabitatInstances.TryGetValue(guid, out habitatNear))
                {
                    // An existing label is kept as it is; its text and colour are not recomputed.
                    if (!_ShownBonusInfoes.ContainsKey(habitatNear.Id))
                    {
                        // The habitat's behaviour is found by its board position.
                        HabitatBehaviour habitat = Singleton<BoardBehaviour>.Instance.GetBuildingAt(habitatNear.X, habitatNear.Y) as HabitatBehaviour;

                        Text BonusInfo = Singleton<BonusInfoManager>.Instance.GetBonusInfoHelper();
                        BonusInfo.GetComponent<BoardToUI>().Setup(habitat.gameObject, Vector3.zero);

                        // The bonus fraction becomes a whole percent, truncated toward zero: 0.157
                        // becomes 15.7, then 15. Any value of 0 or less gets the red colour.
                        float fbonus = habitatNear.GetBonusFor(myInstance) * 100.0f;
                        int bonus = (int)fbonus;

                        BonusInfo.color = (bonus > 0) ? Color.green : Color.red;
                        BonusInfo.text = "+" + bonus.ToString() + "%";

                        _ShownBonusInfoes.Add(habitatNear.Id, BonusInfo);
                    }

                    ShownTexts.Add(_ShownBonusInfoes[habitatNear.Id]);
                }
                else
                {
                    // Ids with no matching habitat on the board are dropped from the decoration's
                    // list.
                    myInstance.HabitatsImproved.Remove(guid);
                }                
            }

            // Keys are copied to a separate list because the dictionary cannot be changed while it
            // is being enumerated.
            List<System.Guid> remove = new List<System.Guid>();
            foreach (System.Guid key in _ShownBonusInfoes.Keys)
            {
                if (!ShownTexts.Contains(_ShownBonusInfoes[key])) 
                {
                    remove.Add(key);                    
                }
            }


            foreach (System.Guid key in remove)
            {
                Singleton<BonusInfoManager>.Instance.ReleaseBonusInfoHelper(_ShownBonusInfoes[key]);
                _ShownBonusInfoes.Remove(key);
            }
        }
    }

    public void ClearBonusInfoes()
    {
        if (_ShownBonusInfoes == null)
        {
            return;
        }

        // If the manager is gone, the labels are not returned, but the dictionary is still
        // emptied.
        if (Singleton<BonusInfoManager>.Instance != null)
        {
            foreach (Text key in _ShownBonusInfoes.Values)
            {
                Singleton<BonusInfoManager>.Instance.ReleaseBonusInfoHelper(key);
            }
        }

        _ShownBonusInfoes.Clear();        
    }

    // -----------------------------------------------------------------------    
    
    public override void OnMoveInstance(PlaceableBehaviour instance, bool purchased, bool goodPlace)
    {
        base.OnMoveInstance(instance, purchased, goodPlace);

        // Only this decoration moving to an invalid spot hides its labels. A valid move does not
        // show them again here.
        if (instance == this && !goodPlace)
        {
            ClearBonusInfoes();              
        }
    }

    public override void OnDeleteBuilding(PlaceableBehaviour instance)
    {
        base.OnDeleteBuilding(instance);

        if (instance == this)
        {
            ClearBonusInfoes();          
        }
    }

    public override void OnNewBuilding(PlaceableBehaviour instance)
    {
        base.OnNewBuilding(instance);

        if (instance == this)
        {
            // Still subject to the show-mode and selection flags checked inside ShowBonusInfoes.
            ShowBonusInfoes();
        }
    }

    public override void OnBuildingSelection(PlaceableBehaviour oldInstance, PlaceableBehaviour newInstance)
    {
        base.OnBuildingSelection(oldInstance, newInstance);

        // Any other selection, including none, deselects this decoration and hides its labels.
        if (newInstance == this)
        {    
            _bIsSelected = true;
            ShowBonusInfoes();
        }
        else
        {
            _bIsSelected = false;
            ClearBonusInfoes();
        }
    }

    private void OnRevertBuildingChages(PlaceableBehaviour instance)
    {
        if (instance == this)
        {            
            ShowBonusInfoes();
        }
    }

    private void OnInstanceOnBoardPushState(eZooStates state)
    {
        // Entering an editing state only turns on show mode; labels appear on the next selection
        // or placement.
        if (state == eZooStates.BuildingEdition || state == eZooStates.Buy || state == eZooStates.PlaceFromInventory)
        {
            _bBonusShowMode = true;
        }
    }

    private void OnInstanceOnBoardPopState(eZooStates oldState, eZooStates newState)
    {
        // The check uses the state being left, not the state being entered.
        if (oldState == eZooStates.BuildingEdition || oldState == eZooStates.Buy || oldState == eZooStates.PlaceFromInventory)
        {
            _bBonusShowMode = false;
            ClearBonusInfoes();
        }
    }

    // -----------------------------------------------------------------------
}
