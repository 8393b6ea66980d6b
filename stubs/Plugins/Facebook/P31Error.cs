// Stand-in for the Prime31 plugins' P31Error: the error that the FacebookManager failure events
// carry. src/Framework/Social/FacebookProxy.cs only calls ToString(), which gives the message.
namespace Prime31
{
	public class P31Error
	{
		private readonly string _message;

		internal P31Error(string message)
		{
			_message = message;
		}

		public override string ToString()
		{
			return _message;
		}
	}
}
