using System;
using Framework.IO;

namespace Framework.IO.DocumentService
{
	[System.Serializable]
	public abstract class Document
	{
		protected Document()
		{

		}

		/// <summary>
		/// Gets the content the document.
		/// </summary>
		/// <returns>The elements.</returns>
		public virtual object[] GetElements()
		{
			// Returns null unless a subclass overrides it.
			return null;
		}
	}

}
