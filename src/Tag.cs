	/// <summary>
	/// Contains strongly typed values for all the build settings under Tags.
	/// </summary>
	public static class Tag
	{
		/// <summary>
		/// Strings must match the project's tags exactly or tag comparisons fail.
		/// </summary>
		public const string Untagged = "Untagged";
		public const string Respawn = "Respawn";
		public const string Finish = "Finish";
		public const string EditorOnly = "EditorOnly";
		public const string MainCamera = "MainCamera";
		public const string Player = "Player";
		public const string GameController = "GameController";
		public const string Bullet = "Bullet";
		
	}
