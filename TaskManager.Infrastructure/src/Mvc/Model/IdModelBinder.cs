/*
 * Model binder that builds Id<T> values from the request's raw text by calling Id<T>'s string
 * constructor. The constructor is found by reflection and cached per model type. For any other
 * model type, or an Id<T> without such a constructor, null is cached and binding fails.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Mvc.Model
{
    public class IdModelBinder : IModelBinder
    {
        /// <summary>
        /// Static and shared by all binder instances and threads. Null entries are cached too, so a
        /// type without a constructor is not reflected over again.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ConstructorInfo> ConstructorsCache = new ConcurrentDictionary<Type, ConstructorInfo>();
        private static readonly Type IdGenericType = typeof(Id<>);

        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var constructor = GetConstructor(bindingContext.ModelType);
            if (constructor == null)
            {
                bindingContext.Result = ModelBindingResult.Failed();
                return Task.CompletedTask;
            }

            var protocolId = bindingContext.ModelName;
            var inputValue = bindingContext.ValueProvider.GetValue(protocolId);
            // For example, route value "42" for an Id<User> parameter yields new Id<User>("42").
            // When no value was supplied, FirstValue is null and the constructor receives null.
            var instance = constructor.Invoke(new object[] { inputValue.FirstValue });
            bindingContext.Result = ModelBindingResult.Success(instance);

            return Task.CompletedTask;
        }

        private ConstructorInfo GetConstructor(Type modelType)
        {

            ConstructorInfo constructorInfo = null;

            if (!ConstructorsCache.TryGetValue(modelType, out constructorInfo))
            {
                if (modelType.IsGenericType && modelType.GetGenericTypeDefinition() == IdGenericType)
                {
                    var genericArguments = modelType.GetGenericArguments();
                    constructorInfo = IdGenericType.MakeGenericType(genericArguments).GetConstructor(new[] {typeof(string)});
                }

                // If two threads race, the second TryAdd just returns false; both computed the
                // same constructor.
                ConstructorsCache.TryAdd(modelType, constructorInfo); //concurrency doesn't matter, the mapping is always the same
            }

            return constructorInfo;
        }
    }
}
