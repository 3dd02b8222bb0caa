/*
 * Stores four user options in PlayerPrefs under fixed keys; each getter returns its default when
 * the key is missing, and InvertMouse is kept as 1 or 0.
 */
using UnityEngine;

public static class GameSettings
{
	public static bool InvertMouse
	{
		// Any stored value other than 1 reads as false.
		get => PlayerPrefs.GetInt("InvertMouse", 0) == 1;
		set => PlayerPrefs.SetInt("InvertMouse", value ? 1 : 0);
	}

	public static float MouseSensitivity
	{
		get => PlayerPrefs.GetFloat("MouseSensitivity", 0.33333f);
		set => PlayerPrefs.SetFloat("MouseSensitivity", value);
	}

	public static float MusicVolume
	{
		get => PlayerPrefs.GetFloat("MusicVolume", 1f);
		set => PlayerPrefs.SetFloat("MusicVolume", value);
	}

	public static float SFXVolume
	{
		get => PlayerPrefs.GetFloat("SFXVolume", 1f);
		set => PlayerPrefs.SetFloat("SFXVolume", value);
	}
}
