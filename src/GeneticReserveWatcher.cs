/*
 * Keeps the genetic reserve claims the server reports as pending, keyed by animal Id, and
 * announces new ones. A server response is parsed into claims, and a popup is shown for the first
 * claim whose animal has not been announced yet. All claims are then recorded as announced and
 * pending. The popup's go action opens the donate request screen, or moves an already open one to
 * its donate slots.
 */
using System;
using System.Collections.Generic;
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Network;
using Game.Screens;
using Newtonsoft.Json.Linq;
using Framework.GUI;
using Framework.Localize;
using Newtonsoft.Json;

public class GeneticReserveWatcher : Singleton<GeneticReserveWatcher>
{
	/// <summary>
	/// Only the first claim seen for an animal Id is stored; later claims for the same animal leave
	/// it unchanged.
	/// </summary>
	private Dictionary<Guid, GeneticReservePendingClaim> _pendingClaims;

	/// <summary>
	/// Only the keys matter, since the values are always true; a key here keeps a second popup from
	/// showing for that animal.
	/// </summary>
	private Dictionary<Guid, bool> _notifiedAnimals;
	private Dictionary<Guid, bool> _notifiedExpirations;

	private bool _bInitialized;
	private float _fTimer;

	public Dictionary<Guid, GeneticReservePendingClaim> PendingClaims
	{
		get { return _pendingClaims; }
	}

	public override void Awake()
	{
		base.Awake();

		_pendingClaims = new Dictionary<Guid, GeneticReservePendingClaim>();
		_notifiedAnimals = new Dictionary<Guid, bool>();
		_notifiedExpirations = new Dictionary<Guid, bool>();
	}

	void Update()
	{
	}

	/// <summary>
	/// Scans the singleton instance's claims in order and returns the first one with that slot, or
	/// null if none matches.
	/// </summary>
	public GeneticReservePendingClaim GetClaimFromSlot(int nSlot)
	{
		foreach (var pendingClaim in Singleton<GeneticReserveWatcher>.Instance.PendingClaims)
		{
			if (pendingClaim.Value.Slot == nSlot)
			{
				return pendingClaim.Value;
			}
		}

		return null;
	}

	/// <summary>
	/// An Id that is not present is ignored.
	/// </summary>
	public void RemoveExpiration(AnimalInstance animalInstance)
	{
		if (_notifiedExpirations.ContainsKey(animalInstance.Id))
		{
			_notifiedExpirations.Remove(animalInstance.Id);
		}
	}

	private void OnCheckGeneticReservePendingClaimsResponse(NetworkMessage message)
	{
		// If any check in this chain fails (no response, a result other than OK, an empty string,
		// or a null or empty list), nothing changes.
		if (message.State == NetworkMessage.MessageState.HasResponse)
		{
			if (message.JSONResponse["Result"].Value<int>() == (int) CommandBuilder.WebResult.OK)
			{
				string sPendingClaims = message.JSONResponse["PendingClaimsGR"].Value<string>();

				if (!String.IsNullOrEmpty(sPendingClaims))
				{
					var claims = CommandBuilder.Deserialize<GeneticReservePendingClaims>(sPendingClaims);

					if (claims != null)
					{
						if (claims.PendingClaims != null)
						{
							if (claims.PendingClaims.Count > 0)
							{
								ScreenControllerHabitat sc = ScreenManager.Instance.GetScreen<ScreenControllerHabitat>();

								// No se notifica mientras se está habitando el hábitat
								if (sc != null && sc.isActiveAndEnabled)
								{
									return;
								}

								// For claims on animals A (already announced), B and C, only B
								// gets a popup, and the loop below then marks C as announced too.
								foreach (var claim in claims.PendingClaims)
								{
									if (!_notifiedAnimals.ContainsKey(claim.Animal.Id))
									{
										ScreenControllerPopupGeneric newclaim =
												ScreenControllerPopupGeneric.GetGlobal();
											newclaim.Configure2Buttons(string.Format(LocalizeManager.Instance.GetText("_GENETICRESERVE_NEWCLAIM"),
													ScreenControllerGeneticReserveDonateRequest.GetAnimalNameLocalized(claim.Animal), 
													claim.Coins),
												LocalizeManager.Instance.GetText("_LATER"), LocalizeManager.Instance.GetText("_GENETICRESERVE_NEWCLAIM_GO"),
												false,
												null,
												OnClaimGeneticReserve,
												null,
												ScreenViewPopupGeneric.CharacterType.None);
												
											newclaim.ShowWithoutTransition(ScreenChannels.POPUPGENETICRESERVE);

										break;
									}
								}

								foreach (var claim in claims.PendingClaims)
								{
									if (!_notifiedAnimals.ContainsKey(claim.Animal.Id))
									{
										_notifiedAnimals.Add(claim.Animal.Id, true);
									}

									if (!_pendingClaims.ContainsKey(claim.Animal.Id))
									{
										_pendingClaims.Add(claim.Animal.Id, claim);
									}
								}
							}
						}
					}
				}
			}
		}
	}


	void OnClaimGeneticReserve()
	{
		ScreenControllerGeneticReserveDonateRequest screenController =
			ScreenManager.Instance.GetScreen<ScreenControllerGeneticReserveDonateRequest>();

		// The screen counts as a first init when it has not been loaded yet or is loaded but
		// hidden.
		bool bIsFirstInit = false;

		if (screenController == null)
		{
			screenController = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerGeneticReserveDonateRequest>(false);

			bIsFirstInit = true;
		}
		else
		{
			bIsFirstInit = !screenController.gameObject.activeSelf;
		}

		if (bIsFirstInit)
		{
			// Se pone a false si no, se quedaría ya abierta al mostrarlo en el otro método, si ya estaba inicializada. 
			screenController.StartInRequest = false;

			ScreenManager.Instance.CloseAllScreens(ScreenChannels.MAPHUD, true);
			ScreenManager.Instance.CloseAllScreens(ScreenChannels.MENUSPOPUP, true);

			ScreenManager.Instance.ShowScreen(
						screenController,
						new ScreenManager.ShowParameters(ScreenChannels.MENUS,
						0f,
						0f,
						false,
						ScreenManager.ShowMode.Push,
						ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha(), null));

		}
		else
		{
			// If the screen is already visible, it is not shown again; it goes straight to the
			// donate slots.
			screenController.GoToDonateSlots();
		}
	}
}
