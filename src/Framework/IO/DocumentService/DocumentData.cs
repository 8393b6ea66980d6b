/*
 * Wraps one keyed document and its manager. Load subscribes to the manager's OnLoaded, asks it to
 * load, and caches whatever the callback passes, after which IsReady is true and GetDocument
 * returns it. StoreDocument hands a document to the manager and raises OnStoredDocument when the
 * manager reports back.
 */
using Framework.IO;

namespace Framework.IO.DocumentService
{
	public class DocumentData
	{
		private string _key;
		private IDocumentServiceManager _manager;

		private object _value;

		public DocumentData(string key, IDocumentServiceManager manager)
		{
			this._key = key;
			this._manager = manager;

		}

		public DocumentData(string key, IDocumentServiceManager manager, object value)
		{
			this._key = key;
			this._manager = manager;
			this._value = value;
		}

		public event OnLoadedDocumentDelegate OnLoadedDocument;
		public event OnStoredDocumentDelegate OnStoredDocument;

		public string Key
		{
			get
			{
				return _key;
			}
		}

		public IDocumentServiceManager Manager {
			get {
				return _manager;
			}
		}

		public void Load()
		{
			if (_manager != null)
			{
				// Removing before adding stops repeated Load calls from attaching the handler
				// twice, which would raise OnLoadedDocument once per attachment.
				_manager.OnLoaded -= OnDocumentLoaded;
				_manager.OnLoaded += OnDocumentLoaded;
				_manager.Load();
			}

		}

		public T GetDocument<T>() where T : Document
		{
			// Returns null until a load or the three-argument constructor sets the value.
			return (T)_value;
		}

		public T StoreDocument<T>(T doc) where T : Document
		{
			if (_manager != null)
			{
				_manager.OnStored -= OnDocumentStored;
				_manager.OnStored += OnDocumentStored;
				_manager.Store(doc);
			}
			return null;
		}

		public bool IsReady()
		{
			return _value != null ? true : false;
		}

		private void OnDocumentLoaded(object loadedObj)
		{
			_value = loadedObj;
			if (OnLoadedDocument != null)
			{
				OnLoadedDocument(this);
			}
		}

		private void OnDocumentStored(object loadedObj)
		{
			if (OnStoredDocument != null)
			{
				OnStoredDocument(this);
			}
		}
	}

}
