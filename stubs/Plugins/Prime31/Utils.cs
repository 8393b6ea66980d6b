// Stand-in for the Prime31 plugins' Utils class: logObject(object), which
// src/Framework/Social/GooglePlayProxy.cs calls to log what its callbacks receive. It writes the
// object as JSON to System.Diagnostics.Trace (silent unless a trace listener is attached).
using System;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj)
		{
			string text;
			try
			{
				text = JsonConvert.SerializeObject(obj);
			}
			catch (Exception)
			{
				text = obj == null ? "null" : obj.ToString();
			}
			Trace.WriteLine(text);
		}
	}
}
