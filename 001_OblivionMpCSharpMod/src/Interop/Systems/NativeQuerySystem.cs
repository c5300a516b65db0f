/*
 * Forwards each entity matched by a Friflo query to a native cdecl callback, one call per entity
 * per update. The non-generic system passes only the raw entity. The one-, two- and
 * three-component versions also pass pointers to the entity's components, in type order, so native
 * code can read or write them in place. Each system holds one NativeBinding that BindNative
 * validates and stores. It has to be set before the first update, since OnUpdate calls the stored
 * pointers unchecked.
 */
using System.Runtime.CompilerServices;
using System;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod.Interop.Systems;

internal class NativeQuerySystem(ILogger logger) : QuerySystem, INativeBindable<NativeQuerySystem.NativeBinding> {
	[DeriveNativeBinding]
	public unsafe struct NativeBinding {
		public void* Target;

		public delegate* unmanaged[Cdecl]<void*, RawEntity, void> Callback;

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

	private readonly ILogger _logger = logger;
	private NativeBinding _binding;

	public void BindNative(NativeBinding binding) {
		binding.EnsureValid();
		_binding = binding;
	}

	/// <summary>
	/// Iterates Query.Entities, so an empty query makes no native calls.
	/// </summary>
	protected override void OnUpdate() {
		foreach (var entity in Query.Entities) {
			unsafe {
				_binding.Callback(_binding.Target, entity.RawEntity);
			}
		}
	}
}

internal class NativeQuerySystem<T>(ILogger logger) : QuerySystem<T>, INativeBindable<NativeQuerySystem<T>.NativeBinding>
	where T : unmanaged, IComponent {
	[DeriveNativeBinding]
	public unsafe struct NativeBinding {
		public void* Target;

		public delegate* unmanaged[Cdecl]<void*, T*, RawEntity, void> Callback;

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

	private readonly ILogger _logger = logger;
	private NativeBinding _binding;

	public void BindNative(NativeBinding binding) {
		binding.EnsureValid();
		_binding = binding;
	}

	/// <summary>
	/// ForEachEntity hands out refs into the query's component storage, so writes made through the
	/// pointer land in the ECS component itself rather than in a copy.
	/// </summary>
	protected override void OnUpdate() {
		Query.ForEachEntity((ref T c0, Entity entity) => {
			unsafe {
				// Unsafe.AsPointer does not pin the referenced storage, so the pointer is meant
				// only for the duration of this call and native code should not keep it.
				_binding.Callback(_binding.Target, (T*)Unsafe.AsPointer(ref c0), entity.RawEntity);
			}
		});
	}
}

internal class NativeQuerySystem<T0, T1>(ILogger logger) : QuerySystem<T0, T1>, INativeBindable<NativeQuerySystem<T0, T1>.NativeBinding>
	where T0 : unmanaged, IComponent where T1 : unmanaged, IComponent {
	[DeriveNativeBinding]
	public unsafe struct NativeBinding {
		public void* Target;

		public delegate* unmanaged[Cdecl]<void*, T0*, T1*, RawEntity, void> Callback;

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

	private readonly ILogger _logger = logger;
	private NativeBinding _binding;

	public void BindNative(NativeBinding binding) {
		binding.EnsureValid();
		_binding = binding;
	}

	protected override void OnUpdate() {
		Query.ForEachEntity((ref T0 c0, ref T1 c1, Entity entity) => {
			unsafe {
				// Component pointers follow the generic parameter order T0, T1, with the raw
				// entity last, matching the Callback signature.
				_binding.Callback(_binding.Target, (T0*)Unsafe.AsPointer(ref c0), (T1*)Unsafe.AsPointer(ref c1),
					entity.RawEntity);
			}
		});
	}
}

internal class NativeQuerySystem<T0, T1, T2>(ILogger logger) : QuerySystem<T0, T1, T2>,
	INativeBindable<NativeQuerySystem<T0, T1, T2>.NativeBinding>
	where T0 : unmanaged, IComponent where T1 : unmanaged, IComponent where T2 : unmanaged, IComponent {
	[DeriveNativeBinding]
	public unsafe struct NativeBinding {
		public void* Target;

		public delegate* unmanaged[Cdecl]<void*, T0*, T1*, T2*, RawEntity, void> Callback;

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

	private readonly ILogger _logger = logger;
	private NativeBinding _binding;

	public void BindNative(NativeBinding binding) {
		binding.EnsureValid();
		_binding = binding;
	}

	protected override void OnUpdate() {
		Query.ForEachEntity((ref T0 c0, ref T1 c1, ref T2 c2, Entity entity) => {
			unsafe {
				// Same argument order as the two-component form, with the T2 pointer added before
				// the raw entity.
				_binding.Callback(_binding.Target, (T0*)Unsafe.AsPointer(ref c0), (T1*)Unsafe.AsPointer(ref c1),
					(T2*)Unsafe.AsPointer(ref c2), entity.RawEntity);
			}
		});
	}
}
