/*
 * Base hook for showing loading progress; Start reports 0 to any override.
 */
using UnityEngine;

namespace Framework.GUI
{
	public class LoadingProgressUpdate : MonoBehaviour
	{
		private void Start()
		{
			this.OnLoadingProgressUpdate(0);
		}

		public virtual void OnLoadingProgressUpdate(float progress)
		{
		}
	}
}
