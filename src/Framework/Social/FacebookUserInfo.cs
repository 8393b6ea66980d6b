/*
 * Holds a Facebook user's id and name as given to the internal constructor; both properties return
 * an empty string in place of null, so callers never get null.
 */
namespace Framework.Social
{
	public class FacebookUserInfo
	{
		#region Variables.
		private string	_id;
		private string	_name;
		#endregion // Variables.

		#region Properties.
		public string			Id				{ get { return string.IsNullOrEmpty (_id)		? string.Empty : _id; }}
		public string			Name			{ get { return string.IsNullOrEmpty (_name)		? string.Empty : _name; }}
		#endregion // Properties.
		
		internal 		FacebookUserInfo(string id, string name)
		{
			_id = id;
			_name = name;
		}
	} // class FacebookUserInfo
} // namespace Framework.Social
