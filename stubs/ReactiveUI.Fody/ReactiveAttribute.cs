// Stand-in for ReactiveUI.Fody (ReactiveUI.Fody.Helpers): the attributes the weaver looks for, and ToPropertyEx.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>The auto-property's setter is woven into <c>this.RaiseAndSetIfChanged(ref field, value)</c>.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }

    /// <summary>The auto-property's getter is woven to read the helper that <see cref="ObservableAsPropertyExtensions.ToPropertyEx"/> sets.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ObservableAsPropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// Unlike the library's ToPropertyEx, this one takes no initial value, deferral flag or
    /// scheduler.
    /// </summary>
    public static class ObservableAsPropertyExtensions
    {
        /// <summary>Makes <paramref name="item"/> the value of the [ObservableAsProperty] property named by <paramref name="property"/>.</summary>
        public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(this IObservable<TRet> item, TObj source, Expression<Func<TObj, TRet>> property)
            where TObj : ReactiveObject
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            var helper = item.ToProperty(source, name);
            for (var type = source.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField("$" + name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(source, helper);
                    return helper;
                }
            }

            throw new InvalidOperationException($"{source.GetType()}.{name} is not woven: its project must import ReactiveUI.Fody.props.");
        }
    }
}
