/*
 * Copies public property values from one object to another by matching property names. The
 * reflected property lists of both types are read once in the constructor, so each copy only does
 * dictionary lookups and reflective get and set calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TaskManager.Infrastructure
{
    public class PropertiesCloneService : ICloneProperties
    {
        private readonly PropertyInfo[] _viewProperties;
        private readonly Dictionary<string, PropertyInfo> _snapshotProperties;

        public PropertiesCloneService(Type viewType, Type targetType)
        {
            _viewProperties = viewType.GetProperties();
            // ToDictionary throws ArgumentException if the target type exposes two properties with
            // one name, such as overloaded indexers.
            _snapshotProperties = targetType.GetProperties().ToDictionary(x => x.Name, x => x);

        }
        public void CloneProperties(object source, object target)
        {
            foreach (var viewProperty in _viewProperties)
            {
                // Source properties with no same-named target property are skipped. Names match
                // case-sensitively and types are not compared, so a type mismatch makes SetValue
                // throw.
                if (_snapshotProperties.TryGetValue(viewProperty.Name, out var snapProp))
                {
                    var srcVValue = viewProperty.GetValue(source);
                    snapProp.SetValue(target, srcVValue);
                }
            }
        }
    }
}
