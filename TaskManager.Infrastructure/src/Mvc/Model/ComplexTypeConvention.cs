/*
 * MVC action convention applied to each action's parameters. A parameter with no binding info is
 * bound from the request body unless its type is primitive, string, DateTime, decimal, Guid,
 * DateTimeOffset, TimeSpan or a nullable of one of these. Every Id<> parameter is then given
 * IdModelBinder as its binder.
 */
using System;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Mvc.Model
{
    public class ComplexTypeConvention : IActionModelConvention
    {
        public void Apply(ActionModel action)
        {
            foreach (var parameter in action.Parameters)
            {
                //
                // All complex model with no specific binding infos will be sent in the request body
                //
                var type = parameter.ParameterInfo.ParameterType;
                // For example, an OrderDto parameter with no attribute gets a Body source, while
                // int? page keeps MVC's default binding.
                if (parameter.BindingInfo == null && !IsSimpleType(type) && !IsSimpleUnderlyingType(type))
                    parameter.BindingInfo = new BindingInfo { BindingSource = BindingSource.Body };

                if (parameter.ParameterType.IsGenericType && parameter.ParameterType.GetGenericTypeDefinition() == typeof(Id<>))
                {
                    if (parameter.BindingInfo == null)
                        parameter.BindingInfo = new BindingInfo { BindingSource = BindingSource.Path };

                    // The binder is set whatever the binding source, so IdModelBinder always
                    // builds Id<> values.
                    parameter.BindingInfo.BinderType = typeof(IdModelBinder);
                }
            }
        }

        /// <summary>
        /// IsPrimitive covers int, bool, double, char and similar types, but not string, decimal or
        /// the date and time types, hence the explicit list.
        /// </summary>
        private static bool IsSimpleType(Type type) =>
            type.IsPrimitive ||
            type.Equals(typeof(string)) ||
            type.Equals(typeof(DateTime)) ||
            type.Equals(typeof(decimal)) ||
            type.Equals(typeof(Guid)) ||
            type.Equals(typeof(DateTimeOffset)) ||
            type.Equals(typeof(TimeSpan));

        private static bool IsSimpleUnderlyingType(Type type)
        {
            // Nullable<T> is unwrapped so that int? counts as simple; IsSimpleType alone returns
            // false for it.
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                type = underlying;

            return IsSimpleType(type);
        }
    }
}
