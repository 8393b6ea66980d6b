/*
 * Exposes the background, animal and offer images assigned in the Inspector as read-only
 * properties, so other code can change them.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialOfferPanelView : MonoBehaviour {

	[SerializeField]
	private Image _backgroundSprite;

	[SerializeField]
	private Image _animalSprite;

	[SerializeField]
	private Image _offerImage;
	
	public Image BackgroundSprite {
		get { 
			return _backgroundSprite; 
		}
	}

	public Image AnimalSprite {
		get { 
			return _animalSprite; 
		}
	}

	public Image OfferSprite {
		get { 
			return _offerImage; 
		}
	}
}
