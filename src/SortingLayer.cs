	/// <summary>
	/// Contains strongly typed values for all the build settings under SortingLayers.
	/// </summary>
	public static class SortingLayer
	{
		/// <summary>
		/// The value must match the sorting layer order in the project settings.
		/// </summary>
		public const int Default = 0;
		
	}
	
	/// <summary>
	/// Contains strongly typed name strings for all the build settings under SortingLayers.
	/// </summary>
	public enum SortingLayerName
	{
		Default = SortingLayer.Default,
		
	}
