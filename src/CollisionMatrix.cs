/*
 * Precomputed layer masks, one per named layer, each built from LayerMasks bits. Every mask starts
 * from all 32 bits and clears the layers it excludes, so layers with no LayerMasks entry stay set
 * in all of them.
 */
using UnityEngine;

public static class CollisionMatrix {
	/// <summary>
	/// ~0 sets every bit, covering layers 0 through 31.
	/// </summary>
	public static readonly LayerMask ALL_LAYERS = (LayerMask)(~0);///Dang, Unity, why is this not built into unity?!
	public static readonly LayerMask NO_LAYERS = (LayerMask)0;

	/// <summary>
	/// Clears bits 0, 1, 2, 4, 5 and 8 to 12; OtherPlayer's bit 13 stays set.
	/// </summary>
	public static readonly LayerMask DefaultCollisionMask = ALL_LAYERS & ~LayerMasks.Default & ~LayerMasks.TransparentFX & ~LayerMasks.IgnoreRaycast & ~LayerMasks.Water & ~LayerMasks.UI & ~LayerMasks.Player & ~LayerMasks.World & ~LayerMasks.PostProcessing & ~LayerMasks.BasePlates & ~LayerMasks.Prop;
	/// <summary>
	/// Same as the Default mask except that Player's bit 8 is left set.
	/// </summary>
	public static readonly LayerMask TransparentFXCollisionMask = ALL_LAYERS & ~LayerMasks.Default & ~LayerMasks.TransparentFX & ~LayerMasks.IgnoreRaycast & ~LayerMasks.Water & ~LayerMasks.UI & ~LayerMasks.World & ~LayerMasks.PostProcessing & ~LayerMasks.BasePlates & ~LayerMasks.Prop;
	public static readonly LayerMask IgnoreRaycastCollisionMask = ALL_LAYERS & ~LayerMasks.Default & ~LayerMasks.TransparentFX & ~LayerMasks.IgnoreRaycast & ~LayerMasks.Water & ~LayerMasks.UI & ~LayerMasks.Player & ~LayerMasks.World & ~LayerMasks.PostProcessing & ~LayerMasks.BasePlates & ~LayerMasks.Prop;
	/// <summary>
	/// The Water, World and PostProcessing masks exclude nothing.
	/// </summary>
	public static readonly LayerMask WaterCollisionMask = ALL_LAYERS;
	/// <summary>
	/// Like the Default mask but keeps PostProcessing.
	/// </summary>
	public static readonly LayerMask UICollisionMask = ALL_LAYERS & ~LayerMasks.Default & ~LayerMasks.TransparentFX & ~LayerMasks.IgnoreRaycast & ~LayerMasks.Water & ~LayerMasks.UI & ~LayerMasks.Player & ~LayerMasks.World & ~LayerMasks.BasePlates & ~LayerMasks.Prop;
	public static readonly LayerMask PlayerCollisionMask = ALL_LAYERS & ~LayerMasks.Default & ~LayerMasks.TransparentFX & ~LayerMasks.IgnoreRaycast & ~LayerMasks.Water & ~LayerMasks.UI & ~LayerMasks.Player & ~LayerMasks.World & ~LayerMasks.PostProcessing & ~LayerMasks.BasePlates & ~LayerMasks.Prop;
	public static readonly LayerMask WorldCollisionMask = ALL_LAYERS;
	public static readonly LayerMask PostProcessingCollisionMask = ALL_LAYERS;
	/// <summary>
	/// Among the named layers, keeps TransparentFX, World, BasePlates, Prop and OtherPlayer.
	/// </summary>
	public static readonly LayerMask BasePlatesCollisionMask = ALL_LAYERS & ~LayerMasks.Default & ~LayerMasks.IgnoreRaycast & ~LayerMasks.Water & ~LayerMasks.UI & ~LayerMasks.Player & ~LayerMasks.PostProcessing;
	/// <summary>
	/// Among the named layers, keeps Player, World, BasePlates, Prop and OtherPlayer.
	/// </summary>
	public static readonly LayerMask PropCollisionMask = ALL_LAYERS & ~LayerMasks.Default & ~LayerMasks.TransparentFX & ~LayerMasks.IgnoreRaycast & ~LayerMasks.Water & ~LayerMasks.UI & ~LayerMasks.PostProcessing;
	/// <summary>
	/// Unlike the Default mask, leaves Water's bit 4 set.
	/// </summary>
	public static readonly LayerMask OtherPlayerCollisionMask = ALL_LAYERS & ~LayerMasks.Default & ~LayerMasks.TransparentFX & ~LayerMasks.IgnoreRaycast & ~LayerMasks.UI & ~LayerMasks.Player & ~LayerMasks.World & ~LayerMasks.PostProcessing & ~LayerMasks.BasePlates & ~LayerMasks.Prop;
}
