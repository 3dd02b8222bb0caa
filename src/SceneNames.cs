/// <summary>
/// Contains strongly typed names for all the available scenes.
/// </summary>
public static class SceneNames {
	/// <summary>
	/// Must match a scene name in the build settings.
	/// </summary>
	public const string SampleScene = "SampleScene";
	
}
