/*
 * Holds a credits screen's Inspector-assigned close and scroll inputs, credits text, scroll area
 * and two timing values, exposing each through a read-only property.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.GUI;
using Framework.GUI.Controller;

namespace Game.Screens
{
  public class ScreenViewCredits : ScreenView
  {
    [SerializeField] private  ControlInput _closeButton;
    [SerializeField] private ControlInput _scrollInput;
    [SerializeField] private Text _creditsText;
    [SerializeField] private ScrollRect _scrollCredits;
    /// <summary>
    /// Range only limits the Inspector slider to 0–5; it does not clamp values set any other way.
    /// </summary>
    [SerializeField, Range(0, 5)] private float _scrollSpeed;
    [SerializeField, Range(0, 5)] private float _startDelay;

    public ControlInput CloseButton { get { return _closeButton; } }
    public ControlInput ScrollInput { get { return _scrollInput; } }
    public Text CreditsText { get { return _creditsText; } }
    public ScrollRect ScrollCredits { get { return _scrollCredits; } }
    public float ScrollSpeed { get { return _scrollSpeed; } }
    public float StartDelay { get { return _startDelay; } }

    /// <summary>
    /// Only forwards to ScreenView's Awake, so the base setup still runs.
    /// </summary>
    protected override void Awake()
    {
      base.Awake();
    }
  }
}
