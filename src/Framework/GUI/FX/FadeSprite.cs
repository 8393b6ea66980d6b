/*
 * Fades the alpha of the Image on the same GameObject. While fewer than TimeActive seconds have
 * passed since Start and DoIn is set, alpha eases toward FadeIN at SpeedIn. After that, if DoOut
 * is set, it eases toward FadeOUT at SpeedOut. When DoIn is set, Start first sets alpha to zero so
 * the fade-in begins from transparent. The properties are plain wrappers over the serialized
 * fields.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Framework.GUI.FX
{
	public class FadeSprite : MonoBehaviour {

	
		[SerializeField] private float _fadeIN=0;
	
		[SerializeField] private float _fadeOUT=0;

		[SerializeField] private bool _doOut;
	
		[SerializeField] private bool _doIn;
	
		[SerializeField] private float _speedIn;
	
		[SerializeField] private float _speedOut;
	
		[SerializeField] private float _timeActive=0;

		public float FadeIN {
			get {
				return this._fadeIN;
			}
			set {
				_fadeIN = value;
			}
		}

		public float FadeOUT {
			get {
				return this._fadeOUT;
			}
			set {
				_fadeOUT = value;
			}
		}

		public bool DoIn {
			get {
				return this._doIn;
			}
			set {
				_doIn = value;
			}
		}
	
		public bool DoOut {
			get {
				return this._doOut;
			}
			set {
				_doOut = value;
			}
		}

		public float SpeedIn {
			get {
				return this._speedIn;
			}
			set {
				_speedIn = value;
			}
		}

		public float SpeedOut {
			get {
				return this._speedOut;
			}
			set {
				_speedOut = value;
			}
		}
			

		public float TimeActive {
			get {
				return this._timeActive;
			}
			set {
				_timeActive = value;
			}
		}
		
		private float _startTime;
		
		private Image _image;

		private void Start(){
		
			this._image = this.gameObject.GetComponent<Image>();
		
			if (this.DoIn == true)
				this._image.color = new Vector4(this._image.color.r,this._image.color.g,this._image.color.b,0);
		
			this._startTime = Time.time;
		}
	
		private void Update(){
			
			if((Time.time < this._startTime+this.TimeActive)&&(this.DoIn == true)){
				FadeIn();
			}
			else if(Time.time > this._startTime+this.TimeActive && this.DoOut == true){
				FadeOut();
			}
		}

		private void FadeOut(){
			
			if(this._image.color.a != this.FadeOUT)
				this._image.color = Color.Lerp(this._image.color,new Vector4(this._image.color.r,this._image.color.g,this._image.color.b,this.FadeOUT),Time.deltaTime*this.SpeedOut);
		}
		
		private void FadeIn(){
			// Lerp with a factor of deltaTime times speed closes a fraction of the remaining gap
			// each frame, so alpha nears the target more and more slowly; speed 2 at 60 fps closes
			// about 3% of the gap per frame.
			this._image.color = Color.Lerp(this._image.color,new Vector4(this._image.color.r,this._image.color.g,this._image.color.b,this.FadeIN),Time.deltaTime*this.SpeedIn);
		}
	}
	}
