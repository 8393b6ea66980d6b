/*
 * Holds the text and links for one Facebook share and turns them into a string-keyed dictionary of
 * post properties; the values are set once through the four-argument constructor and are read only
 * by ToDictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Framework.Social
{
	public class FacebookShareParameters
	{
		#region Variables.
		private string _title;
		private string _description;
		private string _contentUrl;
		private string _imageUrl;
		#endregion // Variables.
		#region Functions.
		#region Constructors.
		private FacebookShareParameters () {}

		public FacebookShareParameters(string title, string description, string contentUrl, string imageUrl)
		{
			_title		= title;
			_description		= description;
			_contentUrl	= contentUrl;
			_imageUrl	= imageUrl;
		}
		#endregion // Constructors.
		#region Public methods.
		internal	Dictionary<string, object>	ToDictionary()
		{
			Dictionary<string, object> postProperties = new Dictionary<string, object>();

			postProperties.Add("title", _title);
			postProperties.Add("description", _description);

			// Title and description are always added, even when null, but each URL is added only
			// when non-empty, so a share without an image yields three keys instead of four.
			if (!string.IsNullOrEmpty(_imageUrl))
				postProperties.Add("imageURL", _imageUrl);
			
			if (!string.IsNullOrEmpty(_contentUrl))
				postProperties.Add("contentURL", _contentUrl);

			return postProperties;
		}
		#endregion // Public methods.
		#endregion // Functions.
	} // class FacebookShareParameters
} // namespace Framework.Social
