/*
 * Holds the version string "2.1.0" as a shared read-only value.
 */
using UnityEngine;

public static class CurrentVersion 
{
	public static readonly string  version = "2.1.0";
}
