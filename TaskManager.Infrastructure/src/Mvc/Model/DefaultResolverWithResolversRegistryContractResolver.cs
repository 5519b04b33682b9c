/*
 * Newtonsoft contract resolver that keeps the default property naming but lets an injected
 * registry pick a converter for each type. When no registry was given, or the registry returns
 * null for a type, the base resolver's choice is used, such as one from a [JsonConverter]
 * attribute.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Mvc.Model
{
    public class DefaultResolverWithResolversRegistryContractResolver : DefaultContractResolver
    {
        private readonly IJsonConvertersRegistry _jsonConvertersRegistry;

        public DefaultResolverWithResolversRegistryContractResolver(IJsonConvertersRegistry registry)
        {
            _jsonConvertersRegistry = registry;
        }

        /// <summary>
        /// The registry is asked first, and the base resolver is consulted only when it yields
        /// nothing.
        /// </summary>
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            JsonConverter resolvedConvertor = null;

            if (_jsonConvertersRegistry != null)
            {
                resolvedConvertor = _jsonConvertersRegistry.ResolveContractConverter(objectType);
            }

            if (resolvedConvertor == null)
            {
                resolvedConvertor = base.ResolveContractConverter(objectType);
            }

            return resolvedConvertor;
        }
    }
}
