/*
 * Switches the attached canvas to screen-space-camera mode in Start. While the canvas has no world
 * camera, each frame looks up a scene object by name and assigns its Camera. FitMainCamera takes
 * precedence, and FitBattleCamera is only checked when FitMainCamera is false.
 */
using UnityEngine;

namespace Game.Screens
{
	public class FindMainCamera : MonoBehaviour
	{
		Canvas rootCanvas;

		public Camera Cam;

		public bool FitBattleCamera = false;

		public bool FitMainCamera = true;

		// Use this for initialization
		void Start()
		{
			rootCanvas = GetComponent<Canvas>();

			rootCanvas.renderMode = RenderMode.ScreenSpaceCamera;
		}

		// Update is called once per frame
		void Update()
		{

			// The lookup repeats every frame until a camera is assigned, and it resumes if that
			// camera is later destroyed.
			if (rootCanvas.worldCamera == null)
			{
				if (FitMainCamera)
				{
					if (GameObject.Find("Main Camera") != null)
					{
						Cam = GameObject.Find("Main Camera").GetComponent<Camera>();

						rootCanvas.worldCamera = Cam;
					}
				}
				else
				{
					if (FitBattleCamera)
					{
						if (GameObject.Find("Battle Camera") != null)
						{
							Cam = GameObject.Find("Battle Camera").GetComponent<Camera>();

							rootCanvas.worldCamera = Cam;
						}
					}
				}
			}
		}
	}
}
