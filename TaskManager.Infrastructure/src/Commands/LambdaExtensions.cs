/*
 * Assigns a value through reflection to the property picked by a lambda such as x => x.Name.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace TaskManager.Infrastructure.Commands
{
    internal static class LambdaExtensions
    {
        public static void SetPropertyValue<T, TValue>(
            this T target,
            Expression<Func<T, TValue>> memberLamda,
            TValue value)
        {
            // Nothing happens, and no error is raised, when the body is not a direct member access
            // or the member is a field. A boxed selector like x => (object)x.Id has a conversion
            // as its body, so it is ignored too.
            if (memberLamda.Body is MemberExpression memberSelectorExpression)
            {
                if (memberSelectorExpression.Member is PropertyInfo property)
                {
                    property.SetValue(target, value, null);
                }
            }
        }
    }
}
