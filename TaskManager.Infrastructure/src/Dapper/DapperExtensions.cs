/*
 * Registers Dapper type handlers for entity ids, device ids, user aliases and DateOnly values once
 * per process, using double-checked locking on a static flag.
 */
using System;
using System.Reflection;
using Dapper;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Dapper;

public static class DapperExtensions
{
    private static readonly object _syncRoot = new object();

    private static bool _entitiesIdsTypeHandlerRegistered = false;
    
    public static void RegisterKnownTypesHandlers(Assembly? assembly = null)
    {
        // The unlocked check skips the lock once registration is done; the second check inside the
        // lock stops a racing caller from registering again.
        if (!_entitiesIdsTypeHandlerRegistered)
        {
            lock (_syncRoot)
            {
                if (!_entitiesIdsTypeHandlerRegistered)
                {
                    // The assembly is only used on the first successful call. Later calls return
                    // early, so an assembly passed afterwards is ignored.
                    if (assembly != null)
                    {
                        EntitiesIdsTypeHandlers.RegisterTypeHandlerForEntitiesFrom(assembly);
                    }

                    SqlMapper.AddTypeHandler(typeof(DeviceId), new DeviceIdTypeHandler());
                    SqlMapper.AddTypeHandler(typeof(UserAlias), new UserAliasTypeHandler());
                    SqlMapper.AddTypeHandler(typeof(DateOnly), new DateOnlyHandler());
                    SqlMapper.AddTypeHandler(typeof(DateOnly?), new DateOnlyNullableHandler());
                    _entitiesIdsTypeHandlerRegistered = true;
                }
            }
        }
    }
}
