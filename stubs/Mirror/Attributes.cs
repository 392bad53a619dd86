// Stand-in for Mirror's attributes (Mirror's weaver, which turns them into network calls, is not
// here): [Command], [ClientRpc] and [TargetRpc] methods are plain methods, so a call made on the
// host runs the body, as Mirror does for a host. A [SyncVar] field with a hook has the hook called
// with (old, new) once a frame when its value changed (SyncVarHooks.cs).
using System;

namespace Mirror
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute
	{
		// The name of a method (old, new) of the same behaviour.
		public string hook;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute
	{
		public bool ignoreAuthority;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute
	{
		public bool excludeOwner;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class TargetRpcAttribute : Attribute { }

	public enum SceneOperation : byte { Normal, LoadAdditive, UnloadAdditive }
}
