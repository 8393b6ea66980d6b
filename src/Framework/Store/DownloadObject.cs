/*
 * Pairs one Unity WWW request, which starts as soon as the object is constructed, with an id and
 * an optional relative disk path. StoreManager queues and polls these objects.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Framework.Store
{
	public class DownloadObject 
	{
		private string m_id;
		private WWW m_www;
		private string m_relativePathHDD;

		public DownloadObject(string downloadId, string url, string relativePathHDD)
		{
			m_id = downloadId;

			m_www = new WWW(url);

			m_relativePathHDD = relativePathHDD;
		}
		
		public DownloadObject(string downloadId, string url) 
		{
			m_id = downloadId;

			m_www = new WWW(url);

			m_relativePathHDD = string.Empty;
		}

		public DownloadObject(string downloadId, string url, byte[] postData, Dictionary<string, string> headers) 
		{
			m_id = downloadId;
			
			m_www = new WWW(url, postData, headers);

			m_relativePathHDD = string.Empty;
		}

		public bool FinishDownload()
		{
			if(m_www != null) 
			{
				return m_www.isDone;
			}
			return false;
		}

		public string ID
		{
			get { return m_id; }
		}

		public WWW WWWObject
		{
			get { return m_www; }
		}

		public string RelativePathHDD
		{
			get { return m_relativePathHDD; }
		}
	}
}
