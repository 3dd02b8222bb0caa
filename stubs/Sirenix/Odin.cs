// Stand-in for Odin (Sirenix): the base class and attribute through which Odin serializes fields that
// Unity cannot. Here objects live in memory, so nothing is serialized.
using System;

namespace Sirenix.OdinInspector
{
	public class SerializedScriptableObject : UnityEngine.ScriptableObject { }
}

namespace Sirenix.Serialization
{
	[AttributeUsage(AttributeTargets.Field)]
	public class OdinSerializeAttribute : Attribute { }
}
