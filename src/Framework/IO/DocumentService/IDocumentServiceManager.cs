namespace Framework.IO.DocumentService
{
	public delegate void OnLoadedDelegate(object obj);
	public delegate void OnStoredDelegate(object obj);
	public delegate void OnLoadedDocumentDelegate(DocumentData document);
	public delegate void OnStoredDocumentDelegate(DocumentData document);

	/// <summary>
	/// Loads and stores one document somewhere, reporting each through its event.
	/// </summary>
	public interface IDocumentServiceManager
	{
		event OnLoadedDelegate OnLoaded;
		event OnStoredDelegate OnStored;

		void Load();
		void Store<T>(T doc) where T : Document;
	}
}
