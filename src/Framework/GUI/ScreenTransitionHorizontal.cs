/*
 * Moves a screen horizontally toward its initial position, activating it before a transition in
 * and deactivating it on the last frame of a transition out.
 */
using UnityEngine;
using Framework.Utils.Patterns;

namespace Framework.GUI
{
	public class ScreenTransitionHorizontal : ScreenTransition
	{	
		private int _offset;
		
		public ScreenTransitionHorizontal(int offset)
		{
			_offset = offset;
		}

		public override void BeginTransition()
		{
			if (_isTransitionIn)
			{
				_screenController.ActivateScreen(true);
			}
		}
		
		public override void DoTransition(float t, bool lastFrame)
		{
			Vector3 initialPosition = Singleton<ScreenManager>.Instance.GetInitialScreenPosition(_screenController);
			
			// With offset 100, t = 0 places the screen 100 units along x from its initial position
			// and t = 1 places it exactly there.
			_screenController.transform.position = initialPosition + new Vector3((1.0f - t) * _offset, 0.0f, 0.0f);

			if (lastFrame)
			{
				if (!_isTransitionIn)
				{
					_screenController.ActivateScreen(false);
				}

				_screenController.transform.position = initialPosition;
			}
		}
	}
}
