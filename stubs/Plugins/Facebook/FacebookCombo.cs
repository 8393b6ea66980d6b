// Stand-in for the Prime31 Facebook plugin: the FacebookCombo calls that
// src/Framework/Social/FacebookProxy.cs makes. There is no Facebook account on this device,
// so no session ever opens: isSessionValid() is false and a login raises
// FacebookManager.loginFailedEvent with a P31Error; a share dialog raises shareDialogFailedEvent.
// Events are raised synchronously, on the caller's (Unity's main) thread.
using System.Collections.Generic;

namespace Prime31
{
	public static class FacebookCombo
	{
		internal const string NotSignedIn = "not signed in: no Facebook account on this device";

		public static void init()
		{
		}

		public static bool isSessionValid()
		{
			return false;
		}

		public static void loginWithReadPermissions(string[] permissions)
		{
			FacebookManager.RaiseLoginFailed(new P31Error(NotSignedIn));
		}

		// No session is open, so there is nothing to close and no event fires.
		public static void logout()
		{
		}

		public static void showFacebookShareDialog(Dictionary<string, object> parameters)
		{
			FacebookManager.RaiseShareDialogFailed(new P31Error(NotSignedIn));
		}

		// Nothing in src/ waits on an answer to the invite dialog: nothing is shown and nothing fires.
		public static void showAppInviteDialog(string appLinkUrl, string previewImageUrl)
		{
		}
	}
}
