// Stand-in for the Prime31 Facebook plugin: FacebookMeResult and FacebookFriendsResult, the
// results that src/Framework/Social/FacebookProxy.cs reads from getMe and getFriends. The
// stand-in's requests always fail, so none is ever made; the fields are the ones the proxy reads.
using System.Collections.Generic;

namespace Prime31
{
	public class FacebookMeResult
	{
		public string id { get; set; }
		public string name { get; set; }
	}

	public class FacebookFriendsResult
	{
		public class Friend
		{
			public string id { get; set; }
			public string name { get; set; }
		}

		public class Paging
		{
			public string previous { get; set; }
			public string next { get; set; }
		}

		public List<Friend> data { get; set; }
		public Paging paging { get; set; }
	}
}
