/*
 * Declares an empty network connector class with no members or behavior.
 */
using UnityEngine;

namespace Framework.Network {
	public class NetworkConnector  {
	}
}
