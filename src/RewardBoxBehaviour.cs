/*
 * Drives a reward box through its Animator. OnEnable caches the Animator and passes the premium
 * flag, and OpenBox fires the Open trigger. LaunchParticle plays the launch effect and reveals
 * whichever sprite or text reward was registered earlier through SetupSpriteReward or
 * AddTextReward. SetupAnimalReward reparents an animal under the box's anchor and resets its
 * transform.
 */
using UnityEngine;
using Game.Docs.Shared.Archetypes;

public class RewardBoxBehaviour : MonoBehaviour {
	[SerializeField]
	public GameObject _animalParent = null;
	[SerializeField]
	public bool _isPremium = false;
	GameObject _spriteReward = null;
	GameObject _textReward = null;
	Animator _animator = null;
	AnimalArchetype _animalArq;
	public AnimalArchetype AnimalArq{
		get { return _animalArq; }
		set { _animalArq = value;}
	}
	public ParticleSystem _ParticleLaunch = null;
	public ParticleSystem _ParticleGusanito = null;

	public void OnEnable(){
		_animator = gameObject.GetComponent<Animator>();
		_animator.SetBool ("IsPremium", _isPremium);
	}

	void Update(){
		if(_isPremium){
			// Premium boxes get a new random idle2 value between 0 and 100 every frame.
			_animator.SetFloat("idle2", Random.Range(0f, 100f));
		}
	}
	public void LaunchGusanitos(){
		_ParticleGusanito.Play ();
	}

	public void LaunchParticle(){
		_ParticleLaunch.Play ();
		if(_textReward != null){	
			_textReward.SetActive (true);
		}
		if(_spriteReward){
			_spriteReward.SetActive (true);
		}
	}

	/// <summary>
	/// Expects the animal's first child to carry an AnimIdle; a CenterPosition is added and pointed
	/// at that AnimIdle.
	/// </summary>
	public void SetupAnimalReward(GameObject Animal){
		Animal.transform.parent = _animalParent.transform;
		
		Animal.transform.GetChild (0).GetComponent<AnimIdle> ().SetShop (false) ;
		Animal.transform.GetChild (0).transform.localPosition = new Vector3(0,0,0);

		Animal.gameObject.AddComponent<CenterPosition> ();

		Animal.gameObject.GetComponent<CenterPosition> ().AnimalIdle = Animal.transform.GetChild (0).GetComponent<AnimIdle> ();

		Animal.transform.localPosition = new Vector3(0,0,0) ;
		Animal.transform.localScale = new Vector3(1,1,1 );	
		Animal.transform.localEulerAngles = new Vector3(0,270,270);
	}

	public void SetupSpriteReward(GameObject SprReward = null){
		_spriteReward = SprReward;
	}
	public void AddTextReward(GameObject TxtReward = null){		
		_textReward = TxtReward;
	}
		
	public void OpenBox(){		
		_animator.SetTrigger("Open");
	}
}
