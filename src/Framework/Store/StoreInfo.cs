/*
 * Holds one store resource, which can be parsed JSON, an asset bundle with its raw bytes, and/or a
 * texture, together with an id and a path relative to StoreManager.StorePath. An instance is built
 * from a finished download and written to disk by SaveInHDD. It can later be rebuilt from the
 * index, which stores only the id and path, and the Load methods then read the content back from
 * that path. Status records the outcome of the last construction or load.
 */
using UnityEngine;
using System;
using System.IO;

using Framework.Utils.Patterns;
using Framework.IO;

namespace Framework.Store
{
	public class StoreInfo : IJSONSerializer
	{
		public enum StorageStatus
		{
			Start,
			Fail,
			Success
		}

		private string _id = string.Empty;
		private AssetBundle _assetBundle;
		private byte[] _assetBundleBytes;
		private JSONClass _json;
		private Texture2D _texture2D;

		/// <summary>
		/// Starts as Fail, so an entry rebuilt from the index reports Fail until one of the Load
		/// methods succeeds.
		/// </summary>
		private StorageStatus _status = StorageStatus.Fail;

		private string _relativePath = string.Empty;

		public StoreInfo()
		{
		}

		/// <summary>
		/// Needs a non-null download whose WWW object exists, since its error is read first. The id
		/// and the path both come from the download's relative path. A body that does not parse to
		/// a JSON object leaves _json null. A texture is kept only when neither JSON nor an asset
		/// bundle was obtained. Status becomes Success whenever the request has no error, even if
		/// nothing was kept.
		/// </summary>
		public StoreInfo(DownloadObject downloadObject)
		{
			_id = downloadObject.RelativePathHDD;
			_relativePath = downloadObject.RelativePathHDD;

			if(string.IsNullOrEmpty(downloadObject.WWWObject.error))
			{
				if(downloadObject != null && downloadObject.WWWObject != null)
				{
					string text = downloadObject.WWWObject.text;
					if(!string.IsNullOrEmpty(text))
					{
						try
						{
							_json = JSONNode.Parse(text) as JSONClass;
						}
						catch(Exception)
						{
							_json = null;
						}
					}
					
					AssetBundle assetBundle = downloadObject.WWWObject.assetBundle;
					if(assetBundle != null)
					{
						_assetBundle = assetBundle;
						_assetBundleBytes = downloadObject.WWWObject.bytes;
					}
					
					Texture2D texture = downloadObject.WWWObject.texture;
					if(texture != null && _json == null && _assetBundle == null)
					{
						_texture2D = texture;
					}
					
					_status = StorageStatus.Success;
				}
			}
			else
			{
				_status = StorageStatus.Fail;
			}
		}

		/// <summary>
		/// All three writes target the same _relativePath, in the order JSON, asset bundle,
		/// texture. When both JSON and an asset bundle are set, the asset bundle bytes are what
		/// remain in the file. Returns true if any write succeeded.
		/// </summary>
		public bool SaveInHDD()
		{
			bool isSuccess = false;

			if(_json != null)
			{
				if(WriteJsonInHDD())
				{
					isSuccess = true;
				}
			}

			if(_assetBundle != null)
			{
				if(WriteAssetBundleInHDD())
				{
					isSuccess = true;
				}
			}

			if(_texture2D != null)
			{
				if(WriteTexture2DInHDD())
				{
					isSuccess = true;
				}
			}

			return isSuccess;
		}

		/// <summary>
		/// Takes effect only when from is a StoreManager; any other sender is ignored. The id is
		/// filled from the path only while it is still empty, so an existing id, which StoreManager
		/// uses as the lookup key, is never changed here.
		/// </summary>
		public void SetRelativePath(string relativePath, object from)
		{
			if(from as StoreManager)
			{
				_relativePath = relativePath;
				if(string.IsNullOrEmpty(_id))
				{
					_id = relativePath;
				}
			}
		}
		
		/// <summary>
		/// Copies everything except the id, which stays as the key this entry was found by.
		/// </summary>
		public void ReplaceStoreInfo(StoreInfo storeInfo)
		{
			_assetBundle = storeInfo.AssetBundle;
			_assetBundleBytes = storeInfo.AssetBundleBytes;
			_json = storeInfo.JSON;
			_texture2D = storeInfo.Texture2D;
			_relativePath = storeInfo.RelativePath;
			_status = storeInfo.Status;
			
		}

		/// <summary>
		/// JSON that is already parsed returns true without touching disk. Any read or parse
		/// exception sets Fail and returns false.
		/// </summary>
		public bool LoadJSON()
		{
			if(_json != null)
			{
				return true;
			}
			
			string finalPath = StoreManager.Instance.StorePath + _relativePath;
			
			try
			{
				StreamReader streamReader = new StreamReader(finalPath, System.Text.Encoding.UTF8);
				string text = streamReader.ReadToEnd();
				streamReader.Close();
				
				_json = JSONNode.Parse(text) as JSONClass;
				
				_status = StorageStatus.Success;
				return true;
			}
			catch(Exception)
			{
				_status = StorageStatus.Fail;
			}
			
			return false;
		}

		public bool LoadAssetBundle()
		{
			if(_assetBundle == null)
			{
				// LoadFromFile returns null when it cannot load the file, and that sets Fail.
				_assetBundle = AssetBundle.LoadFromFile(StoreManager.Instance.StorePath + _relativePath);
				
				if(_assetBundle == null)
				{
					_status = StorageStatus.Fail;
					return false;
				}
				_status = StorageStatus.Success;
			}
			
			return true;
		}

		public bool LoadTexture2D()
		{
			if(_texture2D != null)
			{
				return true;
			}

		
			try
			{
				string finalPath = StoreManager.Instance.StorePath + _relativePath;
				byte[] bytes = File.ReadAllBytes(finalPath);

				// The 4x4 size is only a starting size, because LoadImage resizes the texture to
				// the image. On failure the texture is discarded.
				_texture2D = new Texture2D(4, 4);
				if(_texture2D.LoadImage(bytes))
				{
					_status = StorageStatus.Success;
					return true;
				}
				_texture2D = null;
				_status = StorageStatus.Fail;
			}
			catch(Exception)
			{
				_status = StorageStatus.Fail;
			}
			
			return false;
		}

		private bool WriteJsonInHDD()
		{
			if(!string.IsNullOrEmpty(_relativePath))
			{
				try
				{
					string completePath = StoreManager.Instance.StorePath + _relativePath;
					CheckDirectory(completePath);
					
					FileInfo fileInfo = new FileInfo(completePath);


					// An existing file is truncated so that shorter new JSON leaves no trailing
					// old bytes; otherwise the file is created.
					using (FileStream fileStream = new FileStream(completePath, fileInfo.Exists ? FileMode.Truncate : FileMode.OpenOrCreate))
					{
						byte[] bytes = System.Text.Encoding.UTF8.GetBytes(_json.ToString().ToCharArray());
						fileStream.Write(bytes, 0, bytes.Length);
						fileStream.Close();
						return true;
					}
				}
				catch(Exception)
				{}
			}
			
			// An empty relative path or any exception during the write results in false.
			return false;
		}

		private bool WriteAssetBundleInHDD()
		{
			try
			{
				string completePath = StoreManager.Instance.StorePath + _relativePath;
				CheckDirectory(completePath);

				File.WriteAllBytes(completePath, _assetBundleBytes);

				return true;
			}
			catch(Exception)
			{}
			
			return false;
		}

		private bool WriteTexture2DInHDD()
		{
			try
			{
				string completePath = StoreManager.Instance.StorePath + _relativePath;
				CheckDirectory(completePath);
			
				File.WriteAllBytes(completePath, _texture2D.EncodeToPNG());

				return true;
			}
			catch(Exception)
			{}
			
			return false;
		}

		private void CheckDirectory(string completPath)
		{
			string directoryName = Path.GetDirectoryName(completPath);
			// CreateDirectory creates every missing parent directory and does nothing when the
			// directory already exists.
			DirectoryInfo directory = Directory.CreateDirectory(directoryName);
		}

		#region IJSONSerializer implementation
		/// <summary>
		/// Writes only ID and RelativePath; the content lives in its own file. result is set to
		/// Success after the catch, so it reports Success even when adding fails. Status is reset
		/// to Start.
		/// </summary>
		public void OnJSONSerialize(JSONNode json, out JSONSerializerResult result)
		{
			result = JSONSerializerResult.Failed;
			
			try
			{
				json.Add("ID", new JSONData(_id));
				json.Add("RelativePath", new JSONData(_relativePath));
				
				_status = StorageStatus.Start;
			}
			catch(Exception)
			{}
			
			result = JSONSerializerResult.Success;
		}
		
		/// <summary>
		/// As with serialization, result ends as Success even if reading the keys throws.
		/// </summary>
		public void ONJSONDeserialize(JSONNode json, out JSONSerializerResult result)
		{
			result = JSONSerializerResult.Failed;
			
			try
			{
				_id = json["ID"];
				_relativePath = json["RelativePath"];
			}
			catch(Exception)
			{}
			
			result = JSONSerializerResult.Success;
		}
		#endregion

		public string ID
		{
			get { return _id; }
		}
		
		public AssetBundle AssetBundle
		{
			get { return _assetBundle; }
		}
		
		public byte[] AssetBundleBytes
		{
			get { return _assetBundleBytes; }
		}
		
		public JSONClass JSON
		{
			get { return _json; }
		}

		public Texture2D Texture2D
		{
			get { return _texture2D; }
		}

		public StorageStatus Status
		{
			get { return _status; }
		}

		public string RelativePath
		{
			get { return _relativePath; }
		}
	}
}
