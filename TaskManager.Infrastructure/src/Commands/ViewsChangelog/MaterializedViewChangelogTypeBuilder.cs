/*
 * Emits at runtime, for a view type, a class named after it with a "Changelog" suffix. The class
 * implements IViewChangelogEntry and has a plain field-backed property for each interface property
 * and for each view property that has a setter. Built types live in a static dictionary shared by
 * all instances. The same dictionary answers the repository queries for the types built so far and
 * for the view behind a changelog type. Each emitted type goes into its own run-only dynamic
 * assembly.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;

namespace TaskManager.Infrastructure.Commands.ViewsChangelog;

public class MaterializedViewChangelogTypeBuilder : IBuildMaterializedViewChangelogType,
    IMaterializedViewChangelogTypesRepository
{
    private static readonly ConcurrentDictionary<Type, Type> SnapshotsTypes = new();

    public Type Build(Type viewType)
    {
        // Two threads can both miss the cache and emit a type; both return the one cached first.
        if (SnapshotsTypes.TryGetValue(viewType, out var changelogType))
        {
            return changelogType;
        }

        var typeBuilder = TypeBuilderFactory.CreateChangelogTypeBuilder(viewType);

        typeBuilder.AddInterfaceImplementation(typeof(IViewChangelogEntry));
        typeBuilder.DefineDefaultConstructor(MethodAttributes.Public | MethodAttributes.SpecialName |
                                              MethodAttributes.RTSpecialName);

        foreach (var propertyInfo in typeof(IViewChangelogEntry).GetProperties())
        {
            CreateProperty(typeBuilder, propertyInfo.Name, propertyInfo.PropertyType, propertyInfo);
        }

        // GetProperties without flags returns only public properties, and SetMethod also returns a
        // non-public setter, so any public property with a setter of any visibility is copied.
        foreach (var propertyInfo in viewType.GetProperties())
        {
            if (propertyInfo.SetMethod != null)
            {
                CreateProperty(typeBuilder, propertyInfo.Name, propertyInfo.PropertyType, null);
            }
        }

        // CreateTypeInfo completes the builder; no members can be added to it afterwards.
        changelogType = typeBuilder.CreateTypeInfo().AsType();

        return SnapshotsTypes.GetOrAdd(viewType, changelogType);
    }

    /// <summary>
    /// Adds a private field named "_" plus the property name, and public get and set accessors that
    /// read and write it. When overrideProperty is given, the accessors are virtual and bound to
    /// the interface accessors with DefineMethodOverride, which the type needs in order to satisfy
    /// IViewChangelogEntry. View properties get non-virtual accessors.
    /// </summary>
    private static void CreateProperty(
        TypeBuilder tb,
        string propertyName,
        Type propertyType,
        PropertyInfo overrideProperty)
    {
        var fieldBuilder = tb.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);

        var propertyBuilder =
            tb.DefineProperty(propertyName, PropertyAttributes.HasDefault, propertyType, null);
        var methodAttributes = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;

        if (overrideProperty != null)
        {
            methodAttributes |= MethodAttributes.Virtual;
        }

        var getMethodBuilder = tb.DefineMethod("get_" + propertyName, methodAttributes, propertyType, Type.EmptyTypes);
        var getIl = getMethodBuilder.GetILGenerator();

        getIl.Emit(OpCodes.Ldarg_0);
        getIl.Emit(OpCodes.Ldfld, fieldBuilder);
        getIl.Emit(OpCodes.Ret);

        var setMethodBuilder = tb.DefineMethod("set_" + propertyName, methodAttributes, null,
            new Type[] { propertyType });
        var setIl = setMethodBuilder.GetILGenerator();
        var modifyProperty = setIl.DefineLabel();
        var exitSet = setIl.DefineLabel();

        setIl.MarkLabel(modifyProperty);
        // Loads the instance and the argument and stores the argument in the backing field, with
        // no checks or notifications.
        setIl.Emit(OpCodes.Ldarg_0);
        setIl.Emit(OpCodes.Ldarg_1);
        setIl.Emit(OpCodes.Stfld, fieldBuilder);
        setIl.Emit(OpCodes.Nop);

        setIl.MarkLabel(exitSet);
        setIl.Emit(OpCodes.Ret);

        if (overrideProperty != null)
        {
            var getMethod = overrideProperty.GetGetMethod();
            var setMethod = overrideProperty.GetSetMethod();

            if (getMethod != null)
            {
                tb.DefineMethodOverride(getMethodBuilder, getMethod);
            }

            if (setMethod != null)
            {
                tb.DefineMethodOverride(setMethodBuilder, setMethod);
            }
        }

        propertyBuilder.SetGetMethod(getMethodBuilder);
        propertyBuilder.SetSetMethod(setMethodBuilder);
    }

    public IEnumerable<Type> GetChangelogEntryTypes()
    {
        return SnapshotsTypes.Values;
    }

    /// <summary>
    /// Searches the cache linearly and returns null for a type this builder never produced.
    /// </summary>
    public Type GetViewTypeByChangelogType(Type changelogType)
    {
        return SnapshotsTypes
            .Where(x => x.Value == changelogType)
            .Select(x => x.Key)
            .FirstOrDefault();
    }

    /// <summary>
    /// A fresh GUID-named assembly for each view keeps views with the same short name from
    /// clashing. A null parent makes the type derive from Object.
    /// </summary>
    private class TypeBuilderFactory
    {
        public static TypeBuilder CreateChangelogTypeBuilder(Type viewType)
        {
            var change = $"{viewType.Name}Changelog";
            var assemblyName = new AssemblyName(Guid.NewGuid().ToString());
            var assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            var moduleBuilder = assemblyBuilder.DefineDynamicModule("MainModule");
            var typeBuilder =
                moduleBuilder.DefineType(change,
                    TypeAttributes.Public |
                    TypeAttributes.AutoClass |
                    TypeAttributes.BeforeFieldInit, null);

            return typeBuilder;
        }
    }
}
