	/// <summary>
	/// Contains strongly typed values for all the build settings under Layers.
	/// </summary>
	public static class Layer
	{
		public const int Default = 0;
		public const int TransparentFX = 1;
		/// <summary>
		/// Negative, so NameToLayer lookups by this enum name are the only usable route.
		/// </summary>
		public const int IgnoreRaycast = -1;
		public const int Water = 4;
		public const int UI = 5;
		public const int Player = 8;
		public const int World = 9;
		public const int PostProcessing = 10;
		public const int BasePlates = 11;
		public const int Prop = 12;
		public const int OtherPlayer = 13;
		
	}
	
	/// <summary>
	/// Contains strongly typed names for all the build settings under Layers.
	/// </summary>
	public enum LayerName
	{
		/// <summary>
		/// The names must match the project's layer names exactly, because ToString of these values
		/// is passed to LayerMask.NameToLayer.
		/// </summary>
		Default = Layer.Default,
		TransparentFX = Layer.TransparentFX,
		IgnoreRaycast = Layer.IgnoreRaycast,
		Water = Layer.Water,
		UI = Layer.UI,
		Player = Layer.Player,
		World = Layer.World,
		PostProcessing = Layer.PostProcessing,
		BasePlates = Layer.BasePlates,
		Prop = Layer.Prop,
		OtherPlayer = Layer.OtherPlayer,
		
	}
