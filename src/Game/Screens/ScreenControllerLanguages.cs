using System;
using System.Collections.Generic;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.Network;
using Framework.Utils;
using Framework.Utils.Patterns;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Screens
{
	public class ScreenControllerLanguages : ScreenController
	{
		public override string SceneName
		{
			get { return "Scr_Languages"; }
		}

		public override ScreenManager.PersistenceHint Persistence
		{
			get { return ScreenManager.PersistenceHint.UnloadAlways; }
		}

		public override string AudioName
		{
			get { return string.Empty; }
		}

		public override bool AudioOverrides
		{
			get { return false; }
		}

		public override string WorldCameraName
		{
			get { return string.Empty; }
		}

		public static ScreenControllerOptions Controller
		{
			get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerOptions>(); }
		}

		private ScreenViewLanguages _view;

		public override void OnScreenLoaded()
		{
			base.OnScreenLoaded();

			_view = View as ScreenViewLanguages;
		}

		public override void OnScreenActivate()
		{
			base.OnScreenActivate();

			SetupLanguages();
		}

		public override void OnFocus(bool bEnable)
		{
			base.OnFocus(bEnable);

			if (bEnable)
			{
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
				_view.CloseButton.OnInputClickEvent += OnCloseButtonClickCallback;
			}
			else
			{
				_view.CloseButton.OnInputClickEvent -= OnCloseButtonClickCallback;
			}
		}

		private void OnCloseButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
		{
			if (!Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
			{
				Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP);
			}
		}

		private void SetupLanguages()
		{
			List<string> availableLanguages = Singleton<LocalizeManager>.Instance.GetAvailableLanguages();

			Scene.ResizeGridItems(_view.ScrollObject, availableLanguages.Count, "main", "Assets/Game/Prefabs/Main/ItemLanguage.prefab", gameObject, false);

			for (int i = 0; i < availableLanguages.Count; i++)
			{
				string currLang = availableLanguages[i];
				ItemLanguageView itemLanguageView = _view.ScrollObject.transform.GetChild(i).GetComponent<ItemLanguageView>();
				if (itemLanguageView != null)
				{
					itemLanguageView.Toggle.isOn = false;
					itemLanguageView.SetupView(currLang, _view.ToggleGroup);

					if (string.Equals(currLang, Singleton<LocalizeManager>.Instance.CurrentLanguage))
					{
						itemLanguageView.Toggle.isOn = true;
					}
				}
			}
		}
	}
}
