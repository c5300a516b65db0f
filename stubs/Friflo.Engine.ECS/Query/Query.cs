// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS.Query;

// The typed queries. ForEachEntity takes the matching entities when it starts and checks each one
// again just before its call, so an entity deleted or changed by an earlier call is skipped.

public abstract class Query<T1> : ArchetypeQuery
    where T1 : struct, IComponent
{
    private protected Query(EntityStore store, QueryFilter filter)
        : base(store, [ComponentType<T1>.Index], filter)
    {
    }

    public void ForEachEntity(ForEachEntity<T1> lambda)
    {
        var pool1 = Store.Pool<T1>();
        foreach (var id in CollectIds())
        {
            if (Matches(id))
                lambda(ref pool1.GetRef(id), new Entity(Store, id));
        }
    }
}

public abstract class Query<T1, T2> : ArchetypeQuery
    where T1 : struct, IComponent where T2 : struct, IComponent
{
    private protected Query(EntityStore store, QueryFilter filter)
        : base(store, [ComponentType<T1>.Index, ComponentType<T2>.Index], filter)
    {
    }

    public void ForEachEntity(ForEachEntity<T1, T2> lambda)
    {
        var pool1 = Store.Pool<T1>();
        var pool2 = Store.Pool<T2>();
        foreach (var id in CollectIds())
        {
            if (Matches(id))
                lambda(ref pool1.GetRef(id), ref pool2.GetRef(id), new Entity(Store, id));
        }
    }
}

public abstract class Query<T1, T2, T3> : ArchetypeQuery
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
{
    private protected Query(EntityStore store, QueryFilter filter)
        : base(store, [ComponentType<T1>.Index, ComponentType<T2>.Index, ComponentType<T3>.Index], filter)
    {
    }

    public void ForEachEntity(ForEachEntity<T1, T2, T3> lambda)
    {
        var pool1 = Store.Pool<T1>();
        var pool2 = Store.Pool<T2>();
        var pool3 = Store.Pool<T3>();
        foreach (var id in CollectIds())
        {
            if (Matches(id))
                lambda(ref pool1.GetRef(id), ref pool2.GetRef(id), ref pool3.GetRef(id), new Entity(Store, id));
        }
    }
}

public abstract class Query<T1, T2, T3, T4> : ArchetypeQuery
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
    where T4 : struct, IComponent
{
    private protected Query(EntityStore store, QueryFilter filter)
        : base(store, [
            ComponentType<T1>.Index, ComponentType<T2>.Index, ComponentType<T3>.Index,
            ComponentType<T4>.Index], filter)
    {
    }

    public void ForEachEntity(ForEachEntity<T1, T2, T3, T4> lambda)
    {
        var pool1 = Store.Pool<T1>();
        var pool2 = Store.Pool<T2>();
        var pool3 = Store.Pool<T3>();
        var pool4 = Store.Pool<T4>();
        foreach (var id in CollectIds())
        {
            if (Matches(id))
                lambda(ref pool1.GetRef(id), ref pool2.GetRef(id), ref pool3.GetRef(id), ref pool4.GetRef(id),
                    new Entity(Store, id));
        }
    }
}

public abstract class Query<T1, T2, T3, T4, T5> : ArchetypeQuery
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
    where T4 : struct, IComponent where T5 : struct, IComponent
{
    private protected Query(EntityStore store, QueryFilter filter)
        : base(store, [
            ComponentType<T1>.Index, ComponentType<T2>.Index, ComponentType<T3>.Index,
            ComponentType<T4>.Index, ComponentType<T5>.Index], filter)
    {
    }

    public void ForEachEntity(ForEachEntity<T1, T2, T3, T4, T5> lambda)
    {
        var pool1 = Store.Pool<T1>();
        var pool2 = Store.Pool<T2>();
        var pool3 = Store.Pool<T3>();
        var pool4 = Store.Pool<T4>();
        var pool5 = Store.Pool<T5>();
        foreach (var id in CollectIds())
        {
            if (Matches(id))
                lambda(ref pool1.GetRef(id), ref pool2.GetRef(id), ref pool3.GetRef(id), ref pool4.GetRef(id),
                    ref pool5.GetRef(id), new Entity(Store, id));
        }
    }
}

public abstract class Query<T1, T2, T3, T4, T5, T6> : ArchetypeQuery
    where T1 : struct, IComponent where T2 : struct, IComponent where T3 : struct, IComponent
    where T4 : struct, IComponent where T5 : struct, IComponent where T6 : struct, IComponent
{
    private protected Query(EntityStore store, QueryFilter filter)
        : base(store, [
            ComponentType<T1>.Index, ComponentType<T2>.Index, ComponentType<T3>.Index,
            ComponentType<T4>.Index, ComponentType<T5>.Index, ComponentType<T6>.Index], filter)
    {
    }

    public void ForEachEntity(ForEachEntity<T1, T2, T3, T4, T5, T6> lambda)
    {
        var pool1 = Store.Pool<T1>();
        var pool2 = Store.Pool<T2>();
        var pool3 = Store.Pool<T3>();
        var pool4 = Store.Pool<T4>();
        var pool5 = Store.Pool<T5>();
        var pool6 = Store.Pool<T6>();
        foreach (var id in CollectIds())
        {
            if (Matches(id))
                lambda(ref pool1.GetRef(id), ref pool2.GetRef(id), ref pool3.GetRef(id), ref pool4.GetRef(id),
                    ref pool5.GetRef(id), ref pool6.GetRef(id), new Entity(Store, id));
        }
    }
}
