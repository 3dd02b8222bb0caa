using UnityEngine;

//Draws naming from the class' static properties
public static class LayerMasks
{
	/// <summary>
	/// Every bit set, so the mask matches all 32 layers; used as the base the collision masks clear
	/// bits from.
	/// </summary>
	public static readonly LayerMask ALL_LAYERS = (LayerMask)(~0);///Dang, Unity, why is this not built into unity?!
	public static readonly LayerMask NO_LAYERS = (LayerMask)0;

	//Content
	public static readonly LayerMask Default = (LayerMask)(1 << 0); //1
	public static readonly LayerMask TransparentFX = (LayerMask)(1 << 1); //2
	public static readonly LayerMask IgnoreRaycast = (LayerMask)(1 << 2); //4

	//Misc
	public static readonly LayerMask Water = (LayerMask)(1 << 4); //16
	public static readonly LayerMask UI = (LayerMask)(1 << 5); //32

	//Custom
	public static readonly LayerMask Player = (LayerMask)(1 << 8);
	public static readonly LayerMask World = (LayerMask)(1 << 9);
	public static readonly LayerMask PostProcessing = (LayerMask)(1 << 10);
	public static readonly LayerMask BasePlates = (LayerMask)(1 << 11);
	public static readonly LayerMask Prop = (LayerMask)(1 << 12);
	/// <summary>
	/// Layer 13, which Player.Start gives remote player models as Layer.OtherPlayer; the two must
	/// change together.
	/// </summary>
	public static readonly LayerMask OtherPlayer = (LayerMask)(1 << 13);

}
