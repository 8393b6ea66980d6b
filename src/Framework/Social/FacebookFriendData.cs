/*
 * Holds one page of Facebook friends and turns a Graph picture request result into a plain URL. It
 * also puts a user's profile picture onto a mesh, RawImage or Image. FacebookPictureComponent asks
 * FacebookProxy for the picture URL, which comes back through FacebookGetPictureUrlWrapper. The
 * component then loads the picture from the StoreManager cache, or starts a download that Update
 * polls until it is done. Start remembers the graphic shown before, so ResetToOriginalGraphic can
 * restore it when no URL is found.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Prime31;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Store;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using System.Timers;

namespace Framework.Social
{
    /// <summary>
    /// One page of friends keyed by id, plus the paging links to the neighbouring pages;
    /// FacebookProxy fills it.
    /// </summary>
    public class FacebookFriendData
    {
        private string _previousPaging;
        private string _nextPaging;

        Dictionary<string, FacebookUserInfo> _friendList = new Dictionary<string, FacebookUserInfo>();

        internal FacebookFriendData(string previousPaging, string nextPaging)
        {
            _previousPaging = previousPaging;
            _nextPaging = nextPaging;
        }

        /// <summary>
        /// Copies the values into a new list on each access, so every read allocates. The order
        /// follows the dictionary's enumeration.
        /// </summary>
        public List<FacebookUserInfo> Friends { get { return new List<FacebookUserInfo>(_friendList.Values); } }
        public string PreviousPaging { get { return _previousPaging; } }
        public string NextPaging { get { return _nextPaging; } }

        /// <summary>
        /// A repeated id is ignored, so the first name given for it is kept.
        /// </summary>
        internal void AddFriend(string id, string name)
        {
            if (!_friendList.ContainsKey(id))
            {
                _friendList.Add(id, new FacebookUserInfo(id, name));
            }
        }
    }

    /// <summary>
    /// Holds one picture request's id and callbacks, so each Graph request reports back to its own
    /// caller.
    /// </summary>
    internal class FacebookGetPictureUrlWrapper
    {
        private string _id;
        private Action<string> _onInvokedEvent;
        FacebookProxy.OnFacebookGetPictureUrlDelegate _onFacebookGetPictureUrlCallback;

        public FacebookGetPictureUrlWrapper(string id, FacebookProxy.OnFacebookGetPictureUrlDelegate onFacebookGetPictureUrlCallback, Action<string> onInvokedEvent)
        {
            _id = id;
            _onFacebookGetPictureUrlCallback = onFacebookGetPictureUrlCallback;
            _onInvokedEvent = onInvokedEvent;
        }

        /// <summary>
        /// Reads result as a JSON object, then its data object, then data's url. On an error
        /// string, a missing piece or any exception while decoding, the URL stays empty. The
        /// picture callback, if set, is called first with that URL, which may be empty. Then the
        /// invoked event, if set, is called with the id.
        /// </summary>
        public void OnGetPictureUrlCallback(string error, object result) //Type of result: JsonObject -> Dictionary of Dictionaries
        {
            string url = string.Empty;

            if (string.IsNullOrEmpty(error))
            {
                try
                {
                    Prime31.JsonObject jsonResponse = Prime31.Json.decodeObject<Prime31.JsonObject>(result);
                    if (jsonResponse != null)
                    {
                        Prime31.JsonObject data = Prime31.Json.decodeObject<Prime31.JsonObject>(jsonResponse["data"]);
                        if (data != null)
                        {
                            // The as cast gives null instead of throwing when url holds something
                            // other than a string.
                            url = data["url"] as string;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            if (_onFacebookGetPictureUrlCallback != null)
            {
                _onFacebookGetPictureUrlCallback(url);
            }
            if (_onInvokedEvent != null)
            {
                _onInvokedEvent(_id);
            }
        }
    }

    public class FacebookPictureComponent : MonoBehaviour
    {
        private StoreInfo _storeInfo;
        private MeshRenderer _meshRenderer;
        private RawImage _rawImage;
        private Image _image;
        private Texture _originalTexture;
        private Sprite _originalSprite;
        private string _downloadId = string.Empty;

        private string _facebookId;
        private PictureSize _size;

        public string FacebookId { get { return _facebookId; } }

#region Public static methods
        /// <summary>
        /// Each overload returns null and adds nothing when its target is null. Otherwise it gets
        /// the component through AddOrGetComponent, stores the target and size, and requests the
        /// picture URL at once.
        /// </summary>
        public static FacebookPictureComponent SetFacebookPicture(GameObject objectToAddComponent, string facebookId, PictureSize size, MeshRenderer meshRenderer)
        {
            if (meshRenderer == null)
            {
                return null;
            }

            FacebookPictureComponent newComponent = Framework.Utils.Scene.AddOrGetComponent<FacebookPictureComponent>(objectToAddComponent);
            newComponent._facebookId = facebookId;
            newComponent._meshRenderer = meshRenderer;
            newComponent._size = size;
            newComponent.GetPictureUrl(facebookId, size);

            return newComponent;
        }
        public static FacebookPictureComponent SetFacebookPicture(GameObject objectToAddComponent, string facebookId, PictureSize size, RawImage rawImage)
        {
            if (rawImage == null)
            {
                return null;
            }

            FacebookPictureComponent newComponent = Framework.Utils.Scene.AddOrGetComponent<FacebookPictureComponent>(objectToAddComponent);
            newComponent._facebookId = facebookId;
            newComponent._rawImage = rawImage;
            newComponent._size = size;
            newComponent.GetPictureUrl(facebookId, size);

            return newComponent;
        }
        public static FacebookPictureComponent SetFacebookPicture(GameObject objectToAddComponent, string facebookId, PictureSize size, Image image)
        {
            if (image == null)
            {
                return null;
            }

            FacebookPictureComponent newComponent = Framework.Utils.Scene.AddOrGetComponent<FacebookPictureComponent>(objectToAddComponent);
            newComponent._facebookId = facebookId;
            newComponent._image = image;
            newComponent._size = size;
            newComponent.GetPictureUrl(facebookId, size);

            return newComponent;
        }

        public static void ResetToOriginalGraphic(GameObject objectWithComponent)
        {
            FacebookPictureComponent component = objectWithComponent.GetComponent<FacebookPictureComponent>();
            if (component != null)
            {
                component.ResetToOriginalGraphic();
            }
        }

        /// <summary>
        /// Puts back the texture or sprite recorded in Start on every target that is set. This runs
        /// when no URL is available.
        /// </summary>
        public void ResetToOriginalGraphic()
        {
            if (_meshRenderer != null && _meshRenderer.material != null)
            {
                _meshRenderer.material.mainTexture = _originalTexture;
            }
            if (_rawImage != null)
            {
                _rawImage.texture = _originalTexture;
            }
            if (_image != null)
            {
                _image.sprite = _originalSprite;
            }
        }
#endregion
        #region Unity methods
        /// <summary>
        /// Records the graphics shown before any picture is applied. Start runs after the static
        /// setters have already requested the URL, so a picture applied before Start would be
        /// recorded as the original.
        /// </summary>
        void Start()
        {
            if (_meshRenderer != null && _meshRenderer.material != null)
            {
                _originalTexture = _meshRenderer.material.mainTexture;
            }
            if (_rawImage != null)
            {
                _originalTexture = _rawImage.mainTexture;
            }
            if (_image != null)
            {
                _originalSprite = _image.sprite;
            }
        }
        /// <summary>
        /// Polls StoreManager every frame while _storeInfo is null. Once the download is found, the
        /// picture is applied and saved through SaveStoreInfoInHDD, and the now non-null _storeInfo
        /// ends the polling.
        /// </summary>
        void Update()
        {
            if (StoreManager.Instance == null)
            {
                return;
            }

            //Check the status of the download
            if (_storeInfo == null)
            {
                DownloadObject downloadObject = Singleton<Framework.Store.StoreManager>.Instance.IsFileDownloaded(_downloadId);
                if (downloadObject != null)
                {
                    _storeInfo = new StoreInfo(downloadObject);
                    SetTexture(_storeInfo.Texture2D);
                    Singleton<Framework.Store.StoreManager>.Instance.SaveStoreInfoInHDD(_storeInfo, downloadObject.RelativePathHDD);
                }
            }
        }
#endregion
        #region Private methods
        private void GetPictureUrl(string facebookId, PictureSize size)
        {
            Singleton<FacebookProxy>.Instance.LaunchGetPictureUrlById(facebookId, size, SetFacebookPicture);
        }

        /// <summary>
        /// Receives the URL from the picture request. An empty URL or a missing StoreManager
        /// restores the original graphic. Otherwise the picture is taken from the cache under the
        /// name from GetFileName. A download, whose id Update then polls, starts only if that
        /// fails.
        /// </summary>
        private void SetFacebookPicture(string url)
        {
            if (string.IsNullOrEmpty(url) || Framework.Store.StoreManager.Instance == null)
            {
                ResetToOriginalGraphic();
                return;
            }

            bool bLoadedPicture = false;

            //Try with the picture stored in cache
            string fileName = GetFileName(url);
            _storeInfo = Framework.Store.StoreManager.Instance.GetStoreInfo(fileName);
            if (_storeInfo != null && _storeInfo.LoadTexture2D())
            {
                Texture2D picture = _storeInfo.Texture2D;

                if (picture != null)
                {
                    SetTexture(picture);
                    bLoadedPicture = true;
                }
            }

            if (!bLoadedPicture)
            {
                _downloadId = Singleton<Framework.Store.StoreManager>.Instance.DownloadFile(url, fileName);
            }
        }

        private void SetTexture(Texture2D texture2D)
        {
            if (texture2D == null)
            {
                return;
            }

            // Bilinear filtering is set on the texture itself, so it also applies wherever else
            // that texture is used.
            texture2D.filterMode = FilterMode.Bilinear;

            if (_meshRenderer != null && _meshRenderer.material != null)
            {
                _meshRenderer.material.mainTexture = texture2D;
            }

            if (_rawImage != null)
            {
                _rawImage.texture = texture2D;
            }

            if (_image != null)
            {
                // Makes a new sprite on every call, covering the whole texture, with its pivot at
                // the bottom-left corner.
                _image.sprite = Sprite.Create(texture2D, new Rect(0.0f, 0.0f, texture2D.width, texture2D.height), Vector2.zero);
            }
        }

        /// <summary>
        /// Splits the URL at every / and ? and takes the first piece containing .jpg, prefixed with
        /// the size name so each size is cached separately. Example: .../p/123_n.jpg?x=1 gives the
        /// pieces ..., p, 123_n.jpg, x=1, so the name is the size name followed by 123_n.jpg. With
        /// no .jpg piece the last piece is used, which for ...?x=1 is x=1.
        /// </summary>
        private string GetFileName(string url)
        {
            string[] splittedURL = url.Split(new string[] { "/", "?" }, StringSplitOptions.None);
            foreach (string str in splittedURL)
            {
                if (str.Contains(".jpg"))
                {
                    return _size.ToString() + str;
                }
            }

            return _size.ToString() + splittedURL[splittedURL.Length-1]; //Doesnt find any valid text (.jpg) so we set the last element of the array
        }
        #endregion
    }
}
