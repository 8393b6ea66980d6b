/*
 * Downloads an asset bundle manifest, hands every bundle it lists to AssetBundleManager, and waits
 * until the manager holds all of them. UpdateTask runs three phases across frames: it starts the
 * manifest coroutine on TaskManager, registers each bundle, then polls the manager and reports
 * progress. The coroutine talks to UpdateTask only through shared fields, and it sets _bundles
 * last to move UpdateTask into the next phase. A short timer then runs before OnDownloadFinish
 * fires and the task is marked finished.
 */
using System.Collections;
using UnityEngine;
using System;
using Framework.Utils.Patterns;

namespace Framework.Utils.Tasks {

    public class DownloadAssetBundleTask : ITask {

        public delegate void OnDownloadFinishDelegate(bool success);

        public OnDownloadFinishDelegate OnDownloadFinish;

        public delegate void OnDownloadProgressDelegate(float bundleProgress, float progress);

        public OnDownloadProgressDelegate OnDownloadProgressEvent;

        private AssetBundleManifest _manifest;
        /// <summary>
        /// Zero until every bundle is present; once positive it accumulates elapsed time, and
        /// passing 1 ends the task.
        /// </summary>
        private float _timeToEnd;

        private string _rootURL;
        private string _manifestName;

        /// <summary>
        /// True while a manifest coroutine is in flight, so UpdateTask does not start a second one.
        /// </summary>
        private bool _downloadingManifest = false;
        private bool _downloading = false;

        /// <summary>
        /// Error text from the last manifest attempt; a non-empty value makes UpdateTask start the
        /// download again on the next frame.
        /// </summary>
        private string _errorBundles;

        string[] _bundles;

        public DownloadAssetBundleTask(string rootURL,string manifestName) {

            _timeToEnd = 0.0f;
            _rootURL = rootURL;
            _manifestName = manifestName;

        }

        public override void BeginTask()
        {
        }

        public override void UpdateTask(float fElapsed)
        { 
            // With 0.016 per frame the timer gains that amount both here and in the polling branch
            // below, so it passes 1 after roughly 32 frames.
            if (_timeToEnd > 0)
            {
                _timeToEnd += fElapsed;

                if (_timeToEnd > 1)
                {
                    _timeToEnd = 0f;
                    if (OnDownloadFinish != null)
                    {
                        OnDownloadFinish.Invoke(true);
                    }
                    _bIsFinished = true;
                }
            }


            if (_bundles == null) {

                if (!string.IsNullOrEmpty(_errorBundles) || !_downloadingManifest) {

                    _downloadingManifest = true;
                    _errorBundles = null;

                    Singleton<TaskManager>.Instance.StartCoroutine(DownloadManifest(_rootURL, _manifestName));
                }	
            }
            else if (!_downloading) {
                // Set before the loop so that each bundle is registered with the manager only
                // once.
                _downloading = true;

                foreach( var bundle in _bundles) {
                    string bundleNameToDownload = bundle; // store local value in local var to pass it like a parameter to callback
                    Singleton<AssetBundleManager>.Instance.AddAssetBundle(bundleNameToDownload,_rootURL + bundleNameToDownload, _manifest.GetAssetBundleHash(bundle), true);
                }
            }

            // Else means the manifest has the bundles we have to download, let's do it
            else {
                bool everyBundleIsFinished = false;
                int bundlesLeft = 0;
                if (_manifest != null) {
                    // Update progress: only rely on manager downloading track
                    foreach( var bundle in _bundles) {
                        if (!Singleton<AssetBundleManager>.Instance.HasAssetBundle(bundle)) {
                            bundlesLeft++;
                        }
                    }
                }
                // Only bundles the manager does not yet have are counted, so a bundle that never
                // arrives keeps the task running.
                everyBundleIsFinished = (bundlesLeft == 0);

                // Update delegate
                if(OnDownloadProgressEvent != null)
                {
                    OnDownloadProgressEvent.Invoke(Singleton<AssetBundleManager>.Instance.DownloadProgressBundles,Singleton<AssetBundleManager>.Instance.DownloadProgress);
                }
                
                // Update time if finished
                if (everyBundleIsFinished) {
                    // The 0.01 floor keeps the timer positive even on a zero-length frame, and a
                    // positive value is what switches on the timer block above.
                    _timeToEnd += Math.Max(fElapsed, 0.01f);
                }
            }
        }

        protected override System.Type GetResultType()
        {
            return typeof(TaskResult);
        }

        /// <summary>
        /// The manifest URL is rootURL with the name appended directly, so rootURL must end with
        /// its own separator.
        /// </summary>
        private IEnumerator DownloadManifest(string rootURL, string manifest)
        {
            // Wait for the Caching system to be ready
            while (!Caching.ready)
                yield return null;

            string error = null;
            // Start a download of the given URL
            using (WWW www = new WWW(rootURL + manifest)) {
            
                // Wait for download to complete
                yield return www;

                if (!string.IsNullOrEmpty(www.error)) {
                    _errorBundles = www.error;
                    _downloadingManifest = false;
                    yield break;
                }
                // Load and retrieve the contents of the Manifest object from the bundle
                _manifest = (AssetBundleManifest)www.assetBundle.LoadAsset("AssetBundleManifest");

                yield return null;
                // Unloading with false frees the bundle but leaves the already loaded manifest
                // object usable.
                www.assetBundle.Unload(false);
                error = www.error;
            }
            // Get all the assetbundles contained in the Manifest object
            _bundles = _manifest.GetAllAssetBundles();
            _errorBundles = error;
            _downloadingManifest = false;
        }
    }

}
