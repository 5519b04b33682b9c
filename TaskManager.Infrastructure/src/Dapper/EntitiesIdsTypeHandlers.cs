/*
 * Registers Dapper type handlers for every Id<T> whose T is a type in the given assembly
 * assignable to IEntity, plus one handler for IIdentityEntity.
 */
using System;
using System.Linq;
using System.Reflection;
using Dapper;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Dapper
{
    internal static class EntitiesIdsTypeHandlers
    {
        public static void RegisterTypeHandlerForEntitiesFrom(
            Assembly assembly)
        {
            var entitiesTypes = assembly.GetTypes()
                .Where(type => typeof (IEntity).IsAssignableFrom(type)).ToList();
            var idType = typeof (Id<>);
            var typeHandlerType = typeof (IdTypeHandler<>);

            foreach (var entityType in entitiesTypes)
            {
                // Builds Id<Entity> and the matching IdTypeHandler<Entity> by reflection, creating
                // the handler through its parameterless constructor.
                var identifierType = idType.MakeGenericType(entityType);
                var idTypeHandler = (SqlMapper.ITypeHandler)
                    typeHandlerType.MakeGenericType(entityType)
                        .GetConstructor(Type.EmptyTypes).Invoke(new object[0]);
                // Dapper keeps handlers in a global registry, so this must run before queries that
                // use these id types.
                SqlMapper.AddTypeHandler(identifierType, idTypeHandler);
            }

            SqlMapper
                .AddTypeHandler(typeof (IIdentityEntity),
                    new IdentityEntityHandler());
        }
    }
}
