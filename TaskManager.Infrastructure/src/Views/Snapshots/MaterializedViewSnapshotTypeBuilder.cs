/*
 * Emits, at runtime, a snapshot class for a view type and caches it per view type for the life of
 * the process. The class is named after the view plus "Snapshot" and implements IViewSnapshot. It
 * has a public parameterless constructor and a private-field-backed get/set property for each
 * IViewSnapshot property and for each view property that has a setter. Changelog types are first
 * mapped to their view type, so all changelog types of one view share a snapshot class. Each
 * emitted class lives in its own run-only dynamic assembly.
 */
using System.Collections.Concurrent;
using System.Reflection.Emit;
using System.Reflection;
using TaskManager.Extensions;
using TaskManager.Infrastructure.Commands.ViewsChangelog;

namespace TaskManager.Infrastructure.Views.Snapshots
{
    public class MaterializedViewSnapshotTypeBuilder : IBuildMaterializedViewSnapshotType
    {
        /// <summary>
        /// Static cache keyed by view type. Any instance of this builder returns the same emitted
        /// Type for a given view.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Type> SnapshotsTypes = new();
        private readonly IMaterializedViewChangelogTypesRepository _materializedViewChangelogTypes;



        public MaterializedViewSnapshotTypeBuilder(IMaterializedViewChangelogTypesRepository materializedViewChangelogTypes)
        {
            _materializedViewChangelogTypes = materializedViewChangelogTypes;
        }


        public Type BuildForChangelogType(Type changelogType)
        {
            // Maps the changelog type to its view first, so the repository lookup and snapshot
            // creation both end up with the cached type for that view.
            var viewType = _materializedViewChangelogTypes.GetViewTypeByChangelogType(changelogType);

            return Build(viewType);
        }

        public Type Build(Type viewType)
        {
            // Two racing callers can each emit a type; both return the one cached first.
            if (SnapshotsTypes.TryGetValue(viewType, out var snapshotType))
                return snapshotType;

            var typeBuilder = TypeBuilderFactory.CreateChangelogTypeBuilder(viewType);

            // The IViewSnapshot properties are emitted below as virtual overrides. Without them,
            // CreateTypeInfo would fail because the interface members would be left unimplemented.
            typeBuilder.AddInterfaceImplementation(typeof(IViewSnapshot));

            // A public parameterless constructor lets callers create instances with
            // Activator.CreateInstance.
            typeBuilder.DefineDefaultConstructor(
                MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName);

            var viewSnapshotProperties = typeof(IViewSnapshot).GetProperties();
            foreach (var property in viewSnapshotProperties)
                CreateProperty(typeBuilder, property.Name, property.PropertyType, overrideProperty: property);

            var viewProperties = viewType.GetProperties();
            foreach (var property in viewProperties)
                if (property.SetMethod != null)
                    CreateProperty(typeBuilder, property.Name, property.PropertyType, overrideProperty: null);

            // CreateTypeInfo finishes the type. No further members can be added to this builder
            // after this point.
            snapshotType = typeBuilder.CreateTypeInfo().AsType();

            return SnapshotsTypes.GetOrAdd(viewType, snapshotType);
        }

        /// <summary>
        /// For a property "Title" of type string, this emits a private field "_Title", a get_Title
        /// that returns it and a set_Title that stores into it. It then binds both accessors to the
        /// property.
        /// </summary>
        private static void CreateProperty(TypeBuilder tb, string propertyName, Type propertyType, PropertyInfo? overrideProperty)
        {
            FieldBuilder fieldBuilder = tb.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);

            PropertyBuilder propertyBuilder = tb.DefineProperty(propertyName, PropertyAttributes.HasDefault, propertyType, null);

            MethodAttributes propertyAccessors = MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName;
            if (overrideProperty != null)
                propertyAccessors |= MethodAttributes.Virtual;

            // Define the "get" accessor method.
            MethodBuilder currGetPropMthdBldr =
                tb.DefineMethod("get_" + propertyName, propertyAccessors, propertyType, Type.EmptyTypes);

            ILGenerator currGetIL = currGetPropMthdBldr.GetILGenerator();

            // The getter loads this (arg 0), reads the backing field and returns it.
            currGetIL.Emit(OpCodes.Ldarg_0);
            currGetIL.Emit(OpCodes.Ldfld, fieldBuilder);
            currGetIL.Emit(OpCodes.Ret);

            // Define the "set" accessor method.
            MethodBuilder currSetPropMthdBldr =
                tb.DefineMethod("set_" + propertyName, propertyAccessors, null, new[] { propertyType });

            ILGenerator currSetIL = currSetPropMthdBldr.GetILGenerator();
            Label modifyProperty = currSetIL.DefineLabel();
            Label exitSet = currSetIL.DefineLabel();

            currSetIL.MarkLabel(modifyProperty);
            // The setter loads this (arg 0) and the new value (arg 1), then stores the value into
            // the backing field.
            currSetIL.Emit(OpCodes.Ldarg_0);
            currSetIL.Emit(OpCodes.Ldarg_1);
            currSetIL.Emit(OpCodes.Stfld, fieldBuilder);

            currSetIL.Emit(OpCodes.Nop);
            currSetIL.MarkLabel(exitSet);
            currSetIL.Emit(OpCodes.Ret);

            // Last, we must map the two methods created above to our PropertyBuilder to
            // their corresponding behaviors, "get" and "set" respectively.
            if (overrideProperty != null)
            {
                // When the interface property has no setter, only the getter is bound as an
                // override. The emitted setter stays a plain public method.
                var getMethod = overrideProperty.GetGetMethod();
                var setMethod = overrideProperty.GetSetMethod();

                if (getMethod != null)
                    tb.DefineMethodOverride(currGetPropMthdBldr, getMethod);

                if (setMethod != null)
                    tb.DefineMethodOverride(currSetPropMthdBldr, setMethod);
            }

            propertyBuilder.SetGetMethod(currGetPropMthdBldr);
            propertyBuilder.SetSetMethod(currSetPropMthdBldr);
        }


        private class TypeBuilderFactory
        {
            /// <summary>
            /// Each call defines a fresh dynamic assembly with a random GUID name. Assembly and
            /// type names therefore never clash, even when two racing calls emit a type for the
            /// same view.
            /// </summary>
            public static TypeBuilder CreateChangelogTypeBuilder(Type viewType)
            {
                var name = viewType.Name + "Snapshot";

                return AssemblyBuilder
                    .DefineDynamicAssembly(new AssemblyName(Guid.NewGuid().ToString()), AssemblyBuilderAccess.Run)
                    .DefineDynamicModule("MainModule")
                    .DefineType(name,
                        TypeAttributes.Public |
                        TypeAttributes.Class |
                        TypeAttributes.AutoClass |
                        TypeAttributes.BeforeFieldInit);

            }
        }
    }
}
