// Stand-in for the Prime31 Facebook plugin: Facebook.instance and the Graph requests that
// src/Framework/Social/FacebookFriendData.cs and FacebookProxy.cs make (getMe, getFriends,
// graphRequest). No session is open on this device, so each request calls its completion
// handler at once with an error message and a null result.
using System;

namespace Prime31
{
	public class Facebook
	{
		private const string NoSession = "no Facebook session: " + FacebookCombo.NotSignedIn;

		private static readonly Facebook _instance = new Facebook();

		private Facebook()
		{
		}

		public static Facebook instance
		{
			get { return _instance; }
		}

		public void getMe(Action<string, FacebookMeResult> completionHandler)
		{
			if (completionHandler != null)
				completionHandler(NoSession, null);
		}

		public void getFriends(Action<string, FacebookFriendsResult> completionHandler)
		{
			if (completionHandler != null)
				completionHandler(NoSession, null);
		}

		public void graphRequest(string graphPath, Action<string, object> completionHandler)
		{
			if (completionHandler != null)
				completionHandler(NoSession + " (" + graphPath + ")", null);
		}
	}
}
