// Stand-in for the Prime31 Facebook plugin: the FacebookManager events that
// src/Framework/Social/FacebookProxy.cs registers in Awake. FacebookCombo raises loginFailedEvent
// and shareDialogFailedEvent; the other events are declared so the proxy can subscribe, and
// never fire (no session opens on this device).
using System;
using System.Collections.Generic;

namespace Prime31
{
	// Events never raised here stay declared so that src/ can subscribe to them.
#pragma warning disable CS0067
	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<object> graphRequestCompletedEvent;
		public static event Action<P31Error> graphRequestFailedEvent;
		public static event Action<bool> facebookComposerCompletedEvent;
		public static event Action<string> shareDialogSucceededEvent;
		public static event Action<P31Error> shareDialogFailedEvent;
		public static event Action<Dictionary<string, object>> gameDialogSucceededEvent;
		public static event Action<P31Error> gameDialogFailedEvent;

		internal static void RaiseLoginFailed(P31Error error)
		{
			Action<P31Error> handler = loginFailedEvent;
			if (handler != null)
				handler(error);
		}

		internal static void RaiseShareDialogFailed(P31Error error)
		{
			Action<P31Error> handler = shareDialogFailedEvent;
			if (handler != null)
				handler(error);
		}
	}
#pragma warning restore CS0067
}
