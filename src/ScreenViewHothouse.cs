/*
 * Holds the hothouse screen's close button, crop scroll behaviour and background image behind
 * getters. It also keeps public per-slot lists for progress, availability, lock state, buttons,
 * texts and images, which callers index directly.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Screens.Components;

public class ScreenViewHothouse : ScreenView
{
    [SerializeField] private ControlInput _closeButton;
    [SerializeField] private Game.Screens.Components.ScrollItemsCropBehaviour _scrollItemsCrop;
    [SerializeField] private RawImage _backgroundRawImage;

    /// <summary>
    /// Unity serializes these public lists without [SerializeField], and each is independent, so
    /// slot i lines up across lists only if every list was entered in the same order. Callers can
    /// also reassign the lists outright.
    /// </summary>
    public List<ProgressBehaviourView> SlotProgress = new List<ProgressBehaviourView>();
    public List<GameObject> SlotAvailable = new List<GameObject>();
    public List<GameObject> SlotLocked = new List<GameObject>();
    public List<GameObject> Slots = new List<GameObject>();
    public List<ControlInput> SlotButtons = new List<ControlInput>();
    public List<Text> SlotButtonTexts = new List<Text>();
    public List<Image> SlotCropImages = new List<Image>();
    public List<Text> SkipButtonTexts = new List<Text>();
    public List<Image> VideoSkipButtons = new List<Image>();
    public List<Image> SkipButtonImages = new List<Image>();
    public List<Text> ClaimButtonTexts = new List<Text>();
    public List<ControlInput> UnlockSlotButtons = new List<ControlInput>();
    public List<Text> UnlockSlotButtonTexts = new List<Text>();

    public ControlInput CloseButton
    {
        get
        {
            return _closeButton;
        }
    }
    
    public Game.Screens.Components.ScrollItemsCropBehaviour ScrollItemsCropBehaviour
    {
        get
        {
            return _scrollItemsCrop;
        }
    }

    public RawImage BackgroundRawImage
    {
        get
        {
            return _backgroundRawImage;
        }
    }


}
