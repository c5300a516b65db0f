// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS;

// Called once per matching entity; the components are passed by ref, so writes stay in the store.

public delegate void ForEachEntity<T1>(ref T1 c1, Entity entity);

public delegate void ForEachEntity<T1, T2>(ref T1 c1, ref T2 c2, Entity entity);

public delegate void ForEachEntity<T1, T2, T3>(ref T1 c1, ref T2 c2, ref T3 c3, Entity entity);

public delegate void ForEachEntity<T1, T2, T3, T4>(ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4, Entity entity);

public delegate void ForEachEntity<T1, T2, T3, T4, T5>(
    ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4, ref T5 c5, Entity entity);

public delegate void ForEachEntity<T1, T2, T3, T4, T5, T6>(
    ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4, ref T5 c5, ref T6 c6, Entity entity);
