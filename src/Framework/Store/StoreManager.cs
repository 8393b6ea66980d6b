/*
 * Runs a download queue that handles one download at a time from Update, and keeps an index of
 * saved store resources. DownloadFile enqueues a request. Each frame either promotes the head of
 * the pending list to the active slot or checks the active download; a finished download moves to
 * the downloaded list whether it failed or not. A successful download with a relative path becomes
 * a StoreInfo written under StorePath, each successful save rewrites the JSON index, and Awake
 * reads that index back.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

using Framework.Utils.Patterns;
using Framework.IO;

namespace Framework.Store
{
	public class StoreManager : Singleton<StoreManager>, IJSONSerializer
	{
		private const string STORE_PATH = "Store/";
		private const string STORE_INFO_PATH = STORE_PATH + "StoreInfo.Data";

		/// <summary>
		/// The active download is held only here and is in neither list below.
		/// </summary>
		private DownloadObject m_downloadingObject;
		private float _currentPercentDownload;

		private List<DownloadObject> m_downloadedObjects = new List<DownloadObject>();
		/// <summary>
		/// Works first-in first-out: UpdateDownloadManager always takes index 0.
		/// </summary>
		private List<DownloadObject> m_pendingsDownloads = new List<DownloadObject>();
		private List<StoreInfo> m_storesInfo = new List<StoreInfo>();


		public override void Awake()
		{
			base.Awake();

			LoadStoreInfo();
		}

		private void Update()
		{
			UpdateDownloadManager();
		}

		public StoreInfo GetStoreInfo(string id)
		{
			foreach (StoreInfo storeInfo in m_storesInfo)
			{
				if (string.Equals(storeInfo.ID, id)) 
				{
					return storeInfo;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Also returns finished downloads that failed; check WWWObject.error to tell them apart.
		/// </summary>
		public DownloadObject IsFileDownloaded(string downloadId)
		{
			foreach (DownloadObject downloadObject in m_downloadedObjects)
			{
				if (string.Equals(downloadObject.ID, downloadId) && downloadObject.WWWObject != null && downloadObject.WWWObject.isDone)
				{
				    return downloadObject;
				}
			}
	
			return null;
		}

		/// <summary>
		/// Searches the pending list first and then the finished list. It returns null for the
		/// active download, because that one is in neither list.
		/// </summary>
		public DownloadObject GetDownloadObject(string downloadId)
		{
			foreach (DownloadObject downloadObject in m_pendingsDownloads)
			{
				if (string.Equals(downloadObject.ID, downloadId))
				{
					return downloadObject;
				}
			}

			foreach (DownloadObject downloadObject in m_downloadedObjects)
			{
				if (string.Equals(downloadObject.ID, downloadId))
				{
				    return downloadObject;
				}
			}
			
			return null;
		}

		/// <summary>
		/// The counter is static, so ids stay unique for the whole process: the first call yields
		/// "Temp1" and the next "Temp2". The WWW request starts inside the DownloadObject
		/// constructor, so queued requests are already running; the queue only orders how their
		/// results are handled.
		/// </summary>
		private static int s_downloadCount = 0;
		public string DownloadFile(string url, string relativePathHDD)
		{
			s_downloadCount++;
			string downloadId = "Temp" + s_downloadCount.ToString();
			m_pendingsDownloads.Add(new DownloadObject(downloadId, url, relativePathHDD));

			return downloadId;
		}

		public void SaveStoreInfoInHDD(StoreInfo storeInfoToSave, string relativePath)
		{
			// Passing this as the sender is what makes SetRelativePath accept the path.
			storeInfoToSave.SetRelativePath(relativePath, this);
			SaveStoreInfoInDisk(storeInfoToSave);
		}

		private void SaveStoreInfo()
		{
			JSONSerializer.SaveJSONObjectToFile(STORE_PATH + "StoreInfo.Data", this);
		}

		private void LoadStoreInfo()
		{
			if(File.Exists(STORE_PATH + "StoreInfo.Data"))
			{
				JSONSerializer.LoadJSONObjectFromFile(STORE_PATH + "StoreInfo.Data", this);
			}
		}

		/// <summary>
		/// A newly queued item waits one frame to be promoted and is polled from the next frame on.
		/// The copied progress keeps its last value after the download ends.
		/// </summary>
		private void UpdateDownloadManager()
		{
			if (m_downloadingObject != null)
			{
				_currentPercentDownload = m_downloadingObject.WWWObject.progress;

				if (m_downloadingObject.FinishDownload())
				{
					if(string.IsNullOrEmpty(m_downloadingObject.WWWObject.error))
					{
						m_downloadedObjects.Add(m_downloadingObject);

						SaveDownloadObjectInDisk(m_downloadingObject);
					}
					else
					{
						m_downloadedObjects.Add(m_downloadingObject);
					}

					m_downloadingObject = null;
				}
			}

			else 
			{
				if (m_pendingsDownloads.Count > 0)
				{
					DownloadObject downloadObject = m_pendingsDownloads[0];
					m_downloadingObject = downloadObject;
					m_pendingsDownloads.Remove(downloadObject);
				}
			}
		}

		private void SaveDownloadObjectInDisk(DownloadObject downloadObject)
		{
			if(!string.IsNullOrEmpty(downloadObject.RelativePathHDD))
			{
				StoreInfo storeInfoToSave = new StoreInfo(downloadObject);
				SaveStoreInfoInDisk(storeInfoToSave);
			}
		}

		private void SaveStoreInfoInDisk(StoreInfo storeInfoToSave)
		{
			// The index changes only when at least one file write succeeded. An existing entry
			// with the same id is updated in place, so any references already held to it see the
			// new content. The whole index is then rewritten.
			if (storeInfoToSave.SaveInHDD())
			{
				StoreInfo storeInfo = GetStoreInfo(storeInfoToSave.ID);
				if (storeInfo == null) 
				{
					m_storesInfo.Add(storeInfoToSave);
				}
				else
				{
					storeInfo.ReplaceStoreInfo(storeInfoToSave);
				}
				
				SaveStoreInfo();
			}
		}

		public string StorePath
		{
			// Ends with a slash, so StoreInfo appends its relative path directly.
			get { return Application.persistentDataPath + "/" + STORE_PATH; }
		}

		public float CurrentPercentDownload
		{
			get { return _currentPercentDownload; }
		}

		#region IJSONSerializer implementation
		public void OnJSONSerialize(JSONNode json, out JSONSerializerResult result)
		{
			result = JSONSerializerResult.Failed;
			
			try
			{
				JSONArray storeInfoArray = new JSONArray();
					
				foreach(StoreInfo storeInfo in m_storesInfo)
				{
					JSONClass storeInfoJson = new JSONClass();
					// Each entry writes its id and path into its own object in the StoreInfo
					// array. result is overwritten per entry and then set to Success at the end
					// regardless.
					storeInfo.OnJSONSerialize(storeInfoJson, out result);
					storeInfoArray.Add(storeInfoJson);
				}
				
				json.Add("StoreInfo", storeInfoArray);
			}
			catch(Exception)
			{}
			
			result = JSONSerializerResult.Success;
		}
		
		public void ONJSONDeserialize(JSONNode json, out JSONSerializerResult result)
		{
			result = JSONSerializerResult.Failed;
			
			try
			{
				// The index is cleared first, so if parsing throws, only the entries read before
				// the failure remain. result always ends as Success.
				m_storesInfo.Clear();
				
				JSONArray storeInfoArray = json["StoreInfo"].AsArray;

				foreach(JSONClass storeInfoJSON in storeInfoArray)
				{
					StoreInfo storeInfo = new StoreInfo();
					storeInfo.ONJSONDeserialize(storeInfoJSON, out result);
						
					m_storesInfo.Add(storeInfo);
				}
			}
			catch(Exception)
			{}
			
			result = JSONSerializerResult.Success;
		}
		#endregion
	}
}
