/*
 * Reads the screen DPI as scale factors relative to 96 DPI and deep-copies object graphs by
 * reflection. Each object is first shallow-cloned with MemberwiseClone. Then every reference-typed
 * field, including inherited private ones, and every element of a non-primitive array is replaced
 * by a copy of its own. A dictionary keyed by reference identity maps each source object already
 * visited to its copy. Because of it, two fields that point to one object still point to one copy,
 * and cycles end instead of recursing forever. Types that IsShared accepts are returned as they
 * are and not copied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SELLEZO.Forms
{
    /// <summary>
    /// Screen scale factors and the deep copy shared by both libraries.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// X軸方向のDPI倍率（96 DPI で 1.0）
        /// </summary>
        public static float DpiScaleX
        {
            get
            {
                // A Graphics for the null window handle measures the screen, so at 144 DPI this
                // gives 1.5. A new Graphics is created and disposed on every read.
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return g.DpiX / 96F;
                }
            }
        }

        /// <summary>
        /// Y軸方向のDPI倍率（96 DPI で 1.0）
        /// </summary>
        public static float DpiScaleY
        {
            get
            {
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return g.DpiY / 96F;
                }
            }
        }

        /// <summary>
        /// MemberwiseClone is protected on object, so it can only be reached by reflection. It
        /// makes a shallow copy of any object, arrays included, without running a constructor.
        /// </summary>
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// ディープコピー
        /// Every field is copied down to its leaves, so the copy holds no data of the source.
        /// Resources that cannot be duplicated (ports, workers and other components), delegates
        /// and reflection objects stay shared with the source.
        /// </summary>
        /// <param name="source">コピー元</param>
        /// <returns>コピーしたオブジェクト</returns>
        public static object DeepCopy(object source)
        {
            // The map starts empty on each call, so two separate DeepCopy calls never share
            // copies.
            return Copy(source, new Dictionary<object, object>(ReferenceComparer.Instance));
        }

        private static object Copy(object source, Dictionary<object, object> copied)
        {
            if (source == null || IsShared(source.GetType()))
            {
                return source;
            }
            object copy;
            // Sources are registered before their fields are filled. For a cycle A→B→A, the second
            // visit to A gets back A's copy while it is still being built.
            if (copied.TryGetValue(source, out copy))
            {
                return copy;
            }
            var array = source as Array;
            // An array of primitives holds no references, so its shallow Clone is already a full
            // copy. Arrays of enums or strings do not count as primitive here and take the element
            // loop below.
            if (array != null && array.GetType().GetElementType().IsPrimitive)
            {
                copy = array.Clone();
                copied.Add(source, copy);
                return copy;
            }
            copy = memberwiseClone.Invoke(source, null);
            copied.Add(source, copy);
            if (array != null)
            {
                var items = (Array)copy;
                for (int i = 0; i < array.Length; i++)
                {
                    // Each element is copied through Copy, so strings and shared types stay as
                    // they are, and objects seen before reuse their existing copy.
                    items.SetValue(Copy(array.GetValue(i), copied), i);
                }
                return copy;
            }
            // With DeclaredOnly, GetFields returns only the fields declared by that one type.
            // Walking BaseType up to object therefore also reaches private fields of base classes.
            for (var type = source.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Primitive, enum and pointer fields already hold their values after the
                    // memberwise clone. A struct field is boxed by GetValue, copied as a box with
                    // its own fields copied, and written back.
                    if (!field.FieldType.IsPrimitive && !field.FieldType.IsEnum && !field.FieldType.IsPointer)
                    {
                        field.SetValue(copy, Copy(field.GetValue(source), copied));
                    }
                }
            }
            return copy;
        }

        /// <summary>
        /// Values of these types are handed back by reference rather than copied, including every
        /// subclass of the listed base types.
        /// </summary>
        private static bool IsShared(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string)
                || typeof(MarshalByRefObject).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type)
                || typeof(MemberInfo).IsAssignableFrom(type) || typeof(MemberDescriptor).IsAssignableFrom(type);
        }

        /// <summary>
        /// Entries are matched by object identity alone. Objects that override Equals or
        /// GetHashCode stay separate entries, and RuntimeHelpers.GetHashCode gives the identity
        /// hash whatever the type overrides.
        /// </summary>
        private class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
