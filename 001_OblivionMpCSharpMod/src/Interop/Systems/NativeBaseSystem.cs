/*
 * Lets native code run as a Friflo ECS group system: each group update calls the bound cdecl
 * function pointer with its opaque Target. BindNative must be called before the first update,
 * because OnUpdateGroup calls through the stored binding without a check.
 */
using System;
using Friflo.Engine.ECS.Systems;
using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod.Interop.Systems;

internal class NativeBaseSystem : BaseSystem, INativeBindable<NativeBaseSystem.NativeBinding> {
	[DeriveNativeBinding]
	public unsafe struct NativeBinding {
		public void* Target;

		public delegate* unmanaged[Cdecl]<void*, void> Callback;

		public bool IsValid => Target != null && Callback != null;

		public void EnsureValid() {
			EnsureValid(nameof(NativeBinding));
		}

		public void EnsureValid(string path) {
			if (Target == null) {
				throw new InvalidOperationException($"{path}.{nameof(Target)} is null");
			}

			if (Callback == null) {
				throw new InvalidOperationException($"{path}.{nameof(Callback)} is null");
			}
		}
	}

	private NativeBinding _binding;

	/// <summary>
	/// Validates first and throws InvalidOperationException naming the null field, so a half-set
	/// binding is never stored.
	/// </summary>
	public void BindNative(NativeBinding binding) {
		binding.EnsureValid();
		_binding = binding;
	}

	protected override void OnUpdateGroup() {
		unsafe {
			_binding.Callback(_binding.Target);
		}
	}
}
