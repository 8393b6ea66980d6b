/*
 * Displays one store package and passes the package to the caller when its buy button is tapped.
 * SetupView picks one of three layouts: a real-money purchase showing the store price, a
 * ticket-priced package, or a free package tied to a video. For the free kind, Update rewrites the
 * ticket label every frame, showing either the free text or a countdown. The countdown runs for
 * one hour from the last watch time stored in the daily ads data.
 */
using Framework.GameServices.IAP;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.Strings;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemIAPPackageView : MonoBehaviour
{
	[SerializeField]
	private ControlInput _buyButton;
	[SerializeField]
	private Text _nameText;
	[SerializeField]
	private Text _rewardText;
	[SerializeField]
	private Text _ticketText;
	[SerializeField]
	private Image _ticketImage;
	[SerializeField]
	private Image _buttonImage;
	[SerializeField]
	private Image _videoImage;
	[SerializeField]
	private Text _priceText;
	[SerializeField]
	private Image _packageImage;
	[SerializeField]
	private Sprite _freeSprite;
	[SerializeField]
	private Sprite _premiumSprite;

	private IAPDocument.Package _package;

	private Action<IAPDocument.Package> _onClickBuyButtonCallback;

	public void Update()
	{
		// Only free packages that are not purchases get the live label; purchase and ticket
		// packages keep the text set in SetupView.
		if (_package != null && !_package.IsPurchase && _package.TicketCost <= 0)
		{
			// No recorded watch, or more than 3600 seconds since it, shows the free text; a watch
			// 1000 seconds ago shows a countdown of 2600 seconds.
			if (!Singleton<BoardBehaviour>.Instance.dailyAdsData.DateFreeCoinsWatched.HasValue || (DateTime.Now - Singleton<BoardBehaviour>.Instance.dailyAdsData.DateFreeCoinsWatched.Value).TotalSeconds > 3600.0)
			{
				_ticketText.text = Singleton<LocalizeManager>.Instance.GetText("_FREE");
			}
			else
			{
				_ticketText.text = Singleton<LocalizeManager>.Instance.GetTimeFormat((float)(3600.0 - (DateTime.Now - Singleton<BoardBehaviour>.Instance.dailyAdsData.DateFreeCoinsWatched.Value).TotalSeconds), false);
			}
		}
	}

	public void SetupView(IAPDocument.Package package, Action<IAPDocument.Package> onClickBuyButtonCallback)
	{
		_package = package;
		_onClickBuyButtonCallback = onClickBuyButtonCallback;
		if (package != null)
		{
			if (_buyButton != null)
			{
				// Unsubscribing first leaves one handler after repeated setups; the tag lets the
				// button carry the package it was set up with.
				_buyButton.OnInputClickEvent -= OnClickBuyButtonCallback;
				_buyButton.OnInputClickEvent += OnClickBuyButtonCallback;
				_buyButton.Tag = package;
			}
			SetName(Singleton<LocalizeManager>.Instance.GetText("_IAP_TITLE_" + package.ID.ToUpper()));
			SetReward(package.Reward);
			SetIcon(package);
			if (package.IsPurchase)
			{
				ShowTickets(show: false);
				ShowVideo(show: false);
				ShowVideoAndTicketsText(show: false);
				// The price comes from the store product data for this package id; when no product
				// is found, the price label is hidden.
				ProductData productDataByKey = Singleton<IAPProxy>.Instance.GetProductDataByKey(package.ID);
				if (productDataByKey != null)
				{
					ShowPrice(show: true);
					SetPrice(productDataByKey.Price);
				}
				else
				{
					ShowPrice(show: false);
				}
			}
			else
			{
				ShowVideoAndTicketsText(show: true);
				ShowPrice(show: false);
				// A positive ticket cost shows the ticket icon; zero or less shows the video icon,
				// and SetTickets then writes the free text.
				if (package.TicketCost > 0)
				{
					ShowTickets(show: true);
					ShowVideo(show: false);
				}
				else
				{
					ShowTickets(show: false);
					ShowVideo(show: true);
				}
				SetTickets(package.TicketCost);
			}
		}
	}

	private void OnClickBuyButtonCallback(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (_onClickBuyButtonCallback != null)
		{
			_onClickBuyButtonCallback(_package);
		}
	}

	private void SetName(string name)
	{
		if (_nameText != null)
		{
			_nameText.text = name;
		}
	}

	private void SetReward(int reward)
	{
		if (_rewardText != null)
		{
			_rewardText.text = StringEx.GetCurrencyFormat(reward, 'M');
		}
	}

	private void SetTickets(int tickets)
	{
		if (_ticketText != null)
		{
			if (tickets > 0)
			{
				_ticketText.text = StringEx.GetCurrencyFormat(tickets, 'M');
			}
			else
			{
				_ticketText.text = Singleton<LocalizeManager>.Instance.GetText("_FREE");
			}
		}
	}

	private void ShowVideoAndTicketsText(bool show)
	{
		if (_ticketText != null)
		{
			_ticketText.gameObject.SetActive(show);
		}
	}

	private void ShowTickets(bool show)
	{
		if (_ticketImage != null)
		{
			_ticketImage.gameObject.SetActive(show);
		}
	}

	private void ShowVideo(bool show)
	{
		if (_videoImage != null)
		{
			_videoImage.gameObject.SetActive(show);
			if (show)
			{
				// The button sprite follows the video icon: the free sprite for video packages,
				// the premium sprite otherwise; it only changes when a video image is assigned.
				_buttonImage.sprite = _freeSprite;
			}
			else
			{
				_buttonImage.sprite = _premiumSprite;
			}
		}
	}

	private void SetPrice(string price)
	{
		if (_priceText != null)
		{
			_priceText.text = price;
		}
	}

	private void ShowPrice(bool show)
	{
		if (_priceText != null)
		{
			_priceText.gameObject.SetActive(show);
		}
	}

	private void SetIcon(IAPDocument.Package package)
	{
		if (_packageImage != null)
		{
			_packageImage.sprite = ResourceManager.GetIAPSprite(package);
		}
	}
}
