/*
 * Static logging methods with empty bodies, so every call does nothing.
 */
using UnityEngine;


public class Debug2 : MonoBehaviour
{
	public static void Log(string msg) {}
	public static void LogWarning(string msg) {}
	public static void LogError(string msg) {}
}
