using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using Framework.Utils.Patterns;
using Game.Docs.Shared;

/// <summary>
/// Idle, feeding, flying and shop animation handling for an animal.
/// </summary>
public class AnimIdle : MonoBehaviour
{
    [SerializeField]
    public enum AnimalSize
    {
        Standard = 0,
        Grande = 1,
        MuyGrande = 2,
        Voluminoso = 3
    }

	public bool test = false;
	public bool isBrood = false;
	public bool isAcuatic = false;
	public ParticleSystem isAcuaticEstela;
	private bool eating = false;
	public bool fly = false;

	private int _randomRoll;
	private float broodMult;
	private int FlyCicles;
	private bool isFlying;
	private float speedMultiplier;

    public bool _setShop = false;
    public Animator[] animatorDependencies;
    [Range(0.0f, 1.0f)]
    public float varSpeed = 0.2f;

    private Vector3 _parentRotation;
    private string _parentBase;
    private Vector3 _parentLocalPos;
    private Vector3 _parentEulerAngles;

    private SkinnedMeshRenderer _animalMesh;

    #region Skin

    [SerializeField]
    private bool _shiny = false;

    [SerializeField]
    private AnimalInstance.Rarity _skin = AnimalInstance.Rarity.Common;

    private AnimalInstance.Rarity _lastSkin = AnimalInstance.Rarity.Common;

    #endregion

    [SerializeField]
    private AnimalSize _animalSize = AnimalSize.Standard;
    
	private void OnEnable ()
	{
        SkinnedMeshRenderer[] skinnedRends = transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (skinnedRends != null)
                _animalMesh = skinnedRends[0];

        SetAnimalSkin(_skin, _shiny);

        test = false;
     
		transform.SetAsFirstSibling ();

		if (isBrood) {
			broodMult = 2f;
			GetComponent<Animator> ().SetTrigger ("ForceBrood");
		} else {
			broodMult = 1f;
		}
			
		GetComponent<Animator> ().speed = Random.Range (1f - varSpeed, 1f + varSpeed) * broodMult;
        speedMultiplier = GetComponent<Animator>().speed;
        
        GetComponent<Animator> ().SetBool ("isBrood", isBrood);

        AnimatorStateInfo info1 = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (_setShop && !info1.IsName("Shop"))
        {
            SetShop(true);
        }

        if(animatorDependencies.Length > 0)
        {
            for(int i = 0; i < animatorDependencies.Length; i++)
            {
                animatorDependencies[i].speed = speedMultiplier;
            }
        }
	}
	
    private void LateUpdate () 
    {
    	_randomRoll = Random.Range (0, 1000);

        if (_skin != _lastSkin)
        {
            SetAnimalSkin(_skin, _shiny);
        }

        GetComponent<Animator> ().SetInteger ("Int", _randomRoll);

        AnimatorStateInfo info = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (_setShop && !info.IsName("Shop"))
        {
            SetShop(true);
        }

		if (isAcuatic && isAcuaticEstela != null) {
			if (GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("Idle")) {
				isAcuaticEstela.enableEmission = true;
			} else {
				isAcuaticEstela.enableEmission = false;
				isAcuaticEstela.Clear ();
			}
		}

		if (test) {
			GetComponent<Animator> ().SetBool ("eating", eating);
		}

		if (fly) {
			FlyCicles = Random.Range (0, 10000);

			if (_randomRoll > 500 && !isFlying) {
				GetComponent<Animator> ().SetTrigger ("Fly");
				isFlying = true;
			}
			if (isFlying && FlyCicles > 9950) {
				GetComponent<Animator> ().SetTrigger ("Fly");
				isFlying = false;
			}

		}
	}

    public void SetShop(bool scaleAnimal)
    {
        transform.parent.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        transform.parent.transform.parent.transform.localScale = Vector3.one;

        if (BoardBehaviour.Instance != null)
        {
            GetComponent<Animator>().SetTrigger("InShop");
            _setShop = true;
            if (scaleAnimal)
            {
                SetAnimalScale();
            }
        }
    }

    [ContextMenu("Activar Alimentar")]
    public void FeedAnimalState(bool instanced, Vector3 posParent, Vector3 rotParent)
    {
		if (!eating || instanced) {
            _parentRotation = transform.parent.transform.localEulerAngles;
            _parentBase = transform.parent.gameObject.name;            
            GetComponent<Animator> ().SetTrigger ("StartMinigame");
			if (isAcuatic) {
                if(instanced)
                {
                    _parentLocalPos = posParent;
                    _parentEulerAngles = rotParent;
                }
                else
                {
                    _parentLocalPos = transform.parent.transform.localPosition;
                    _parentEulerAngles = transform.parent.transform.localEulerAngles;
                }
                
                Transform ptFeed = transform.parent.parent.transform.FindChild ("PtFeed" + _parentBase);
				transform.parent.transform.localPosition = ptFeed.localPosition;
				transform.parent.transform.localEulerAngles = ptFeed.localEulerAngles;
				transform.localPosition = Vector3.zero;
                transform.localEulerAngles = Vector3.zero;
			}else{
				transform.parent.transform.localEulerAngles = new Vector3 (0f, 170f, 0f);
			}
			eating = true;
		}
    }
		
    [ContextMenu("Desactivar Alimentar")]
	public void ResetFeedAnimalState() {
		if (eating) {
			if (isAcuatic) {
                transform.parent.localPosition = _parentLocalPos;
                transform.parent.localEulerAngles = _parentEulerAngles;
                transform.localPosition = Vector3.zero;
                transform.localEulerAngles = Vector3.zero;
			} else {
				transform.parent.transform.localEulerAngles = _parentRotation;
			}
			GetComponent<Animator> ().SetTrigger ("FinishMinigame");
			eating = false;
		}
    }
    
	public void SetAnimalSkin(AnimalInstance.Rarity _type, bool isShiny = false) {
        Color _color;
        switch (_type)
        {
            case AnimalInstance.Rarity.Common:
                _color = Color.red;
                _color.a =  isShiny ? (0.3f): (0.0f);
                _animalMesh.material.SetColor("_TecCode", _color);
                break;
            case AnimalInstance.Rarity.Exotic:
                _color = Color.green;
                _color.a = isShiny ? (0.3f) : (0.0f);
                _animalMesh.material.SetColor("_TecCode", _color);
                break;
            case AnimalInstance.Rarity.Fantastic:
                _color = Color.blue;
                _color.a = isShiny ? (0.3f) : (0.0f);
                _animalMesh.material.SetColor("_TecCode", _color);
                break;
            case AnimalInstance.Rarity.Legendary:
                _color = Color.black;
                _color.r = isShiny ? (0.7f) : (Color.black.r);
                _color.a = 1.0f;
                _animalMesh.material.SetColor("_TecCode", _color);
                break;
            default:
                _color = new Color(255, 0, 0, 0); //normal
                _color.a = isShiny ? (0.3f) : (0.0f);
                _animalMesh.material.SetColor("_TecCode", _color);
                break;
        }

        _shiny = isShiny;

        _skin = _type;
        _lastSkin = _type;
    }

	public void decreaseCicle() {
		FlyCicles--;

	}

    public AnimalInstance.Rarity GetSkin()
    {
        return _skin;
    }

    private void SetAnimalScale()
    {
        switch (_animalSize)
        {
            case AnimalSize.Voluminoso:
                transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                break;

            case AnimalSize.Grande:
                transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
                break;

            case AnimalSize.MuyGrande:
                transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                break;

            case AnimalSize.Standard:
                transform.localScale = new Vector3(1f, 1f, 1f);
                break;

            default:
                transform.localScale = new Vector3(1f, 1f, 1f);
                break;
        }
    }
}
