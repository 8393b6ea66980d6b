using UnityEngine;
using UnityEngine.UI;
using Framework.GUI;
using Framework.GUI.Controller;

namespace Game.Screens
{
	/// <summary>
	/// Screen view mail office.
	/// </summary>
	public class ScreenViewMailOffice : ScreenView
	{
		/// <summary>
		/// The close button.
		/// </summary>
		[SerializeField] private ControlInput _closeButton;
		/// <summary>
		/// The freemium timer.
		/// </summary>
		[SerializeField] private UnityEngine.UI.Text _freemiumTimer;
		/// <summary>
		/// The freemium text.
		/// </summary>
		[SerializeField] private UnityEngine.UI.Text _freemiumText;
		/// <summary>
		/// These three fields carry no public getter; they are reached only through the Show
		/// methods below, which tolerate them being left unassigned in the Inspector.
		/// </summary>
		[SerializeField] private UnityEngine.UI.Image _freemiumImage;
		[SerializeField] private UnityEngine.UI.Image _freemiumVideoImage;
		[SerializeField] private UnityEngine.UI.Text _freemiumFreeOnText;
	

		/// <summary>
		/// The premium timer.
		/// </summary>
		[SerializeField] private UnityEngine.UI.Text _premiumTimer;
		/// <summary>
		/// The premium text.
		/// </summary>
		[SerializeField] private UnityEngine.UI.Text _premiumText;
		/// <summary>
		/// The premium free on text.
		/// </summary>
		[SerializeField] private UnityEngine.UI.Text _premiumFreeOnText;

		/// <summary>
		/// The freemium buy button.
		/// </summary>
		[SerializeField] private ControlInput _freemiumBuyButton;
		/// <summary>
		/// The premium buy button.
		/// </summary>
		[SerializeField] private ControlInput _premiumBuyButton;

		/// <summary>
		/// Gets the close button.
		/// </summary>
		/// <value>The close button.</value>
		public ControlInput CloseButton{get{ return _closeButton; } }
		/// <summary>
		/// Gets the freemium timer.
		/// </summary>
		/// <value>The freemium timer.</value>
		public UnityEngine.UI.Text FreemiumTimer{get{ return _freemiumTimer; } }
		/// <summary>
		/// Gets the freemium text.
		/// </summary>
		/// <value>The freemium text.</value>
		public UnityEngine.UI.Text FreemiumText{get{ return _freemiumText; } }

		/// <summary>
		/// Gets the premium timer.
		/// </summary>
		/// <value>The premium timer.</value>
		public UnityEngine.UI.Text PremiumTimer{get{ return _premiumTimer; } }
		/// <summary>
		/// Gets the premium text.
		/// </summary>
		/// <value>The premium text.</value>
		public UnityEngine.UI.Text PremiumText{get{ return _premiumText; } }

		/// <summary>
		/// Gets the freemium buy button.
		/// </summary>
		/// <value>The freemium buy button.</value>
		public ControlInput FreemiumBuyButton{get{ return _freemiumBuyButton; } }
		/// <summary>
		/// Gets the premium buy button.
		/// </summary>
		/// <value>The premium buy button.</value>
		public ControlInput PremiumBuyButton{get{ return _premiumBuyButton; } }

		/// <summary>
		/// Toggles the freemium image's GameObject; if the field is unassigned the call does
		/// nothing instead of throwing, so layouts without this element still work.
		/// </summary>
		public void ShowFreemiumImage(bool show)
		{
			if (_freemiumImage != null) {
				_freemiumImage.gameObject.SetActive (show);
			}
		}

		/// <summary>
		/// Same null-tolerant toggle for the freemium video image.
		/// </summary>
		public void ShowFreemiumVideoImage(bool show)
		{
			if (_freemiumVideoImage != null) {
				_freemiumVideoImage.gameObject.SetActive (show);
			}
		}

		/// <summary>
		/// Same null-tolerant toggle for the freemium "free on" text.
		/// </summary>
		public void ShowFreemiumFreeOnText(bool show)
		{
			if (_freemiumFreeOnText != null) {
				_freemiumFreeOnText.gameObject.SetActive (show);
			}
		}

		/// <summary>
		/// Same null-tolerant toggle for the premium "free on" text; the premium timer and text are
		/// exposed directly and get no such guard.
		/// </summary>
		public void ShowPremiumFreeOnText(bool show)
		{
			if (_premiumFreeOnText != null) {
				_premiumFreeOnText.gameObject.SetActive (show);
			}
		}
	}
}
