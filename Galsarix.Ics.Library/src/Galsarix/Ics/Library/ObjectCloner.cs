using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// Copies object graphs field by field, so that a copy shares no changeable object (lists,
    /// dictionaries, nested objects) with its original. Strings, delegates and types are shared,
    /// as they cannot change; an object met twice in the graph is copied once.
    /// </summary>
    public static class ObjectCloner
    {
        private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A copy whose properties and collections can be changed without touching the original.
        /// </summary>
        public static T Clone<T>(T source) => DeepClone(source);

        public static T DeepClone<T>(T source) => (T)Copy(source, new Dictionary<object, object>(new ReferenceComparer()));

        private static object Copy(object source, Dictionary<object, object> copies)
        {
            if (source == null)
                return null;

            var type = source.GetType();
            if (IsShared(type))
                return source;

            if (!type.IsValueType && copies.TryGetValue(source, out var existing))
                return existing;

            if (type.IsArray)
            {
                var array = (Array)source;
                var arrayCopy = (Array)array.Clone();
                copies[source] = arrayCopy;
                if (!IsShared(type.GetElementType()))
                {
                    var indices = new int[array.Rank];
                    for (long i = 0; i < array.LongLength; i++)
                    {
                        var rest = i;
                        for (int d = array.Rank - 1; d >= 0; d--)
                        {
                            var length = array.GetLength(d);
                            indices[d] = (int)(rest % length) + array.GetLowerBound(d);
                            rest /= length;
                        }

                        arrayCopy.SetValue(Copy(array.GetValue(indices), copies), indices);
                    }
                }

                return arrayCopy;
            }

            var copy = MemberwiseCloneMethod.Invoke(source, null);
            if (!type.IsValueType)
                copies[source] = copy;

            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsShared(field.FieldType))
                        continue;

                    field.SetValue(copy, Copy(field.GetValue(source), copies));
                }
            }

            return copy;
        }

        private static bool IsShared(Type type)
            => type.IsPrimitive || type.IsEnum || type.IsPointer || type == typeof(string) || type == typeof(decimal)
               || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid)
               || typeof(Delegate).IsAssignableFrom(type) || typeof(MemberInfo).IsAssignableFrom(type);

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
