/*
 * Spins the transform each frame about one local axis chosen by _axis, at 45 degrees per second
 * times RotateSpeed, turning in the negative direction unless RotateLeft is set.
 */
using UnityEngine;

namespace Framework.GUI.FX
{
	public class RotateObject : MonoBehaviour {

		[SerializeField]
		public enum RotateAxis
		{
			AxisX,AxisY,AxisZ
		};

		[SerializeField] private float _rotateSpeed=0;

		public float RotateSpeed {
			get {
				return this._rotateSpeed;
			}
			set {
				_rotateSpeed = value;
			}
		}

		[SerializeField] private RotateAxis _axis = RotateAxis.AxisZ;

		/// <summary>
		/// This property can only be set; Update reads the _axis field directly.
		/// </summary>
		public RotateAxis Axis {
			set {
				_axis = value;
			}
		}

		[SerializeField] private bool _rotateLeft;
		
		public bool RotateLeft{
			get{ return this._rotateLeft;}
			set{ _rotateLeft = value;}
		}
	
		// Use this for initialization
		void Start () {
			
		}
		
		// Update is called once per frame
		void Update () {
			
			switch(this._axis)
			{
				case RotateAxis.AxisZ:
					if(RotateLeft==false)
						this.transform.Rotate(new Vector3(0,0,-45)*Time.deltaTime*RotateSpeed);
					else
						this.transform.Rotate(new Vector3(0,0,45)*Time.deltaTime*RotateSpeed);
					break;
					
				case RotateAxis.AxisY:
					
					if(RotateLeft==false)
						this.transform.Rotate(new Vector3(0,-45,0)*Time.deltaTime*RotateSpeed);
					else
						this.transform.Rotate(new Vector3(0,45,0)*Time.deltaTime*RotateSpeed);
					
					break;
					
				case RotateAxis.AxisX:
					if(RotateLeft==false)
						this.transform.Rotate(new Vector3(-45,0,0)*Time.deltaTime*RotateSpeed);
					else
						this.transform.Rotate(new Vector3(45,0,0)*Time.deltaTime*RotateSpeed);
					
					break;
			}
			
		}
	}
}
