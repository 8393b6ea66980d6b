/*
 * Forwards loading progress to an image's fill amount and skips the update when no image is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.GUI;

namespace Game.Screens
{
	public class LoadingProgressUpdateZoo : LoadingProgressUpdate
	{
		[SerializeField]
		private Image _loadingFill;

		public override void OnLoadingProgressUpdate(float progress)
		{
			if (_loadingFill != null)
			{
				_loadingFill.fillAmount = progress;
			}
		}
	}
}
