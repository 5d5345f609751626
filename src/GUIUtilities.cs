/*
 * Static IMGUI helpers, each drawing one horizontal row of labels sized as fractions of the screen
 * width; like any GUILayout call, they must run inside OnGUI.
 */
using UnityEngine;
public static class GUIUtilities{
	public static void AddTopLine( string s1, string s2){
		GUILayout.BeginHorizontal();
		GUILayout.Label(s1, GUILayout.Width(Screen.width * 0.2f));
		GUILayout.Label(string.Empty, GUILayout.Width(Screen.width * 0.2f));
		GUILayout.Label(s2, GUILayout.Width(Screen.width * 0.2f));
		GUILayout.EndHorizontal();
	}
	
	public static void AddSubLine( string s1, string s2){
		GUILayout.BeginHorizontal();
		// The empty first column shifts s1 one 20% column right of where AddTopLine puts its first
		// label.
		GUILayout.Label(string.Empty, GUILayout.Width(Screen.width * 0.2f));
		GUILayout.Label(s1, GUILayout.Width(Screen.width * 0.2f));
		GUILayout.Label(s2, GUILayout.Width(Screen.width * 0.2f));
		GUILayout.EndHorizontal();
	}
	
	public static void AddLine( string s1, string s2){
		GUILayout.BeginHorizontal();
		GUILayout.Label(s1, GUILayout.Width(Screen.width * 0.3f));
		GUILayout.Label(s2, GUILayout.Width(Screen.width * 0.3f));
		GUILayout.EndHorizontal();
	}
}
