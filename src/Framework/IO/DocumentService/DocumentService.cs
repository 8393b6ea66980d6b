/*
 * Singleton registry mapping string keys to DocumentData entries, each with its own manager.
 * Adding a key replaces any earlier entry and relays that entry's load callback as
 * OnDocumentLoaded with the key. The two-argument form also starts a load. IsReady is true only
 * when every entry holds a value, so it is also true with no entries. Stores go to the key's entry
 * and are relayed as OnDocumentStored.
 */
using System.Collections.Generic;
using Framework.IO;
using Framework.Utils.Patterns;

namespace Framework.IO.DocumentService
{
	public class DocumentService : Singleton<DocumentService>
	{
		public delegate void OnServiceDocumentLoadedDelegate(string key);

		public delegate void OnServiceDocumentStoredDelegate(string key);

		private Dictionary<string, DocumentData> _dataDictionary = new Dictionary<string, DocumentData>();

		public DocumentService() : base()
		{

		}

		public event OnServiceDocumentLoadedDelegate OnDocumentLoaded;
		public event OnServiceDocumentStoredDelegate OnDocumentStored;

		public override void Awake()
		{
			base.Awake();
		}

		public void AddDocument(string key, IDocumentServiceManager manager)
		{
			DocumentData d = new DocumentData(key, manager);
			DocumentData oldDData = null;

			// A replaced entry is not unsubscribed, so it still forwards to this service if its
			// manager fires later.
			_dataDictionary.TryGetValue(key, out oldDData);

			if (oldDData != null)
			{
				_dataDictionary[key] = d;
			}
			else
			{
				_dataDictionary.Add(key, d);
			}
			d.OnLoadedDocument += OnLoadedDocument;
			d.Load();
		}

		public void AddDocument(string key, IDocumentServiceManager manager, object value)
		{
			DocumentData d = new DocumentData(key, manager, value);
			DocumentData oldDData = null;

			_dataDictionary.TryGetValue(key, out oldDData);

			if (oldDData != null)
			{
				_dataDictionary[key] = d;
			}
			else
			{
				_dataDictionary.Add(key, d);
			}
			// No load starts here; a non-null value makes the entry ready at once.
			d.OnLoadedDocument += OnLoadedDocument;
		}

		public bool IsReady()
		{
			bool result = true;
			foreach (DocumentData d in _dataDictionary.Values)
			{
				if (!d.IsReady())
				{
					result = false;
				}
			}
			return result;
		}

		public T GetDocument<T>(string key) where T : Document
		{
			DocumentData d = null;
			// An unknown key returns null rather than throwing.
			if (_dataDictionary.TryGetValue(key, out d))
			{
				return d.GetDocument<T>();
			}
			return null;
		}

		public void StoreDocument<T>(string key, T docToStore) where T:Document
		{
			DocumentData d = null;
			if (_dataDictionary.TryGetValue(key, out d))
			{
				// Removing first means repeated stores on one key raise OnDocumentStored once
				// each.
				d.OnStoredDocument -= OnStoredDocument;
				d.OnStoredDocument += OnStoredDocument;
				d.StoreDocument(docToStore);
			}
		}

		private void OnLoadedDocument(DocumentData dData)
		{
			if (OnDocumentLoaded != null)
			{
				OnDocumentLoaded(dData.Key);
			}
		}

		private void OnStoredDocument(DocumentData dData)
		{

			if (OnDocumentStored != null)
			{
				OnDocumentStored(dData.Key);
			}
		}

	}

}
