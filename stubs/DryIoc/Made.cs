// Part of a stand-in for the DryIoc container, written from the project's callers
// (DryIocExtensions*.cs: Made.Of(() => ReturnThis(Arg.Of<TImpl>()))); not the real library.
using System.Linq.Expressions;
using System.Reflection;

namespace DryIoc;

/// <summary>Describes how to make a service from an expression instead of its constructor.</summary>
public abstract class Made
{
    private protected Made()
    {
    }

    /// <summary>
    /// Makes the service by evaluating <paramref name="factory"/>'s body: constructor calls
    /// (<c>new X(...)</c>) and method calls are performed, and every <c>Arg.Of&lt;T&gt;()</c>
    /// argument is resolved from the container.
    /// </summary>
    public static TypedMade<T> Of<T>(Expression<Func<T>> factory) => new(factory);

    /// <summary><see cref="Made"/> producing a <typeparamref name="T"/>.</summary>
    public sealed class TypedMade<T> : Made
    {
        private readonly Expression<Func<T>> _factory;

        internal TypedMade(Expression<Func<T>> factory) =>
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));

        internal object? Create(IResolverContext resolver) => MadeEvaluator.Evaluate(_factory.Body, resolver);

        public override string ToString() => _factory.Body.ToString();
    }
}

/// <summary>Marks an argument inside <see cref="Made.Of{T}"/> that the container resolves.</summary>
public static class Arg
{
    /// <summary>Placeholder only; meaningful inside a Made.Of expression, where it is resolved.</summary>
    public static T Of<T>() =>
        throw new InvalidOperationException(
            $"Arg.Of<{typeof(T).Name}>() was called directly. It only marks an argument inside Made.Of(...), and may " +
            "appear only as an argument of a constructor or method call there.");
}

/// <summary>Walks a Made.Of expression body, resolving Arg.Of markers and performing the calls.</summary>
internal static class MadeEvaluator
{
    private static readonly MethodInfo ArgOf = typeof(Arg).GetMethod(nameof(Arg.Of))!;

    public static object? Evaluate(Expression expression, IResolverContext resolver)
    {
        switch (expression)
        {
            case MethodCallExpression call when call.Method.IsGenericMethod
                                                && call.Method.GetGenericMethodDefinition() == ArgOf:
                return resolver.Resolve(call.Method.GetGenericArguments()[0]);

            case NewExpression construct:
                if (construct.Constructor is null)
                {
                    return Activator.CreateInstance(construct.Type);
                }
                var ctorArgs = EvaluateAll(construct.Arguments, resolver);
                return Invoke(() => construct.Constructor.Invoke(ctorArgs), construct.ToString());

            case MethodCallExpression call:
                var target = call.Object is null ? null : Evaluate(call.Object, resolver);
                var callArgs = EvaluateAll(call.Arguments, resolver);
                return Invoke(() => call.Method.Invoke(target, callArgs), call.ToString());

            case ConstantExpression constant:
                return constant.Value;

            case UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked or ExpressionType.TypeAs } unary:
                var operand = Evaluate(unary.Operand, resolver);
                if (operand is null || unary.Type.IsInstanceOfType(operand))
                {
                    return operand;
                }
                if (unary.NodeType == ExpressionType.TypeAs)
                {
                    return null;
                }
                // Numeric and user-defined conversions: let the expression compiler do them.
                var parameter = Expression.Parameter(unary.Operand.Type);
                var convert = Expression.Lambda(Expression.Convert(Expression.Convert(parameter, unary.Type, unary.Method), typeof(object)), parameter);
                return convert.Compile().DynamicInvoke(operand);

            default:
                // Anything else (captured variables, member reads, ...) holds no Arg.Of marker in the
                // shapes callers use, so it is simply compiled and evaluated. A marker hidden in
                // such a node reaches Arg.Of itself, which throws a message explaining why.
                var lambda = Expression.Lambda<Func<object?>>(Expression.Convert(expression, typeof(object)));
                return lambda.Compile()();
        }
    }

    private static object?[] EvaluateAll(IReadOnlyList<Expression> arguments, IResolverContext resolver)
    {
        var values = new object?[arguments.Count];
        for (var i = 0; i < values.Length; i++)
        {
            values[i] = Evaluate(arguments[i], resolver);
        }
        return values;
    }

    private static object? Invoke(Func<object?> call, string description)
    {
        try
        {
            return call();
        }
        catch (TargetInvocationException e) when (e.InnerException is not null)
        {
            throw new InvalidOperationException(
                $"Made.Of call '{description}' threw {e.InnerException.GetType().Name}: {e.InnerException.Message}",
                e.InnerException);
        }
    }
}
