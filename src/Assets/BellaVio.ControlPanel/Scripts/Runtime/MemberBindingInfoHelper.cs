/*
 * Builds, through reflection when the class is first used, catalogues of members that a control
 * panel can bind to. It also turns a stored binding back into its member and value type.
 * objectItems holds instance members of Component, ScriptableObject and GameObject types.
 * globalItems holds static members declared on public, non-generic types that come from project
 * assemblies outside editor paths, plus UnityEngine types, and keeps only types that have at least
 * one such member. Both catalogues go through GetVariables, which merges fields, properties and
 * argument-less or one-argument public methods whose types pass Supported. Static initializers run
 * in textual order, so assemblies must stay declared above the two catalogues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BellaVio.Extension;
using UnityEngine;

namespace BellaVio.ControlPanel
{
    public static class MemberBindingInfoHelper
    {
        /// <summary>
        /// The array is captured once, when the class is first used, so assemblies loaded later are
        /// not seen. The Where runs again on each enumeration. Dynamic assemblies are skipped
        /// because reading their Location in GetGlobalTypes would throw NotSupportedException.
        /// </summary>
        public static readonly IEnumerable<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => ! a.IsDynamic);

        /// <summary>
        /// Maps each matching type to its instance members, inherited public ones included. A type
        /// with no members still gets an empty entry.
        /// </summary>
        public static readonly Dictionary<Type, Dictionary<string, DisplayInfo>> objectItems =
            assemblies
            .SelectMany(_v => _v.GetTypes())
            .Where(_v => typeof(Component).IsAssignableFrom(_v) || typeof(ScriptableObject).IsAssignableFrom(_v) || typeof(GameObject).IsAssignableFrom(_v))
            .ToDictionary(_v => _v, _v => GetVariables(_v, BindingFlags.Instance));

        /// <summary>
        /// Member maps are keyed by reference first, so every type gets its own entry. The pipeline
        /// then drops types with no static members, sorts by full name and swaps key and value so
        /// the result is indexed by type.
        /// </summary>
        public static readonly Dictionary<Type, Dictionary<string, DisplayInfo>> globalItems =
            GetGlobalTypes()
            .ToDictionary(_v => GetVariables(_v, BindingFlags.Static | BindingFlags.DeclaredOnly))
            .Where(_v => _v.Key.Any())
            .OrderBy(_v => _v.Value.FullName)
            .ToDictionary(_v => _v.Value, _v => _v.Key);

        private static IEnumerable<Type> GetGlobalTypes()
        {
            var currentDir = Directory.GetCurrentDirectory();
            // Matches "editor" between non-word characters, such as a /Editor/ folder. The match
            // starts after currentDir, so the project path itself is never tested.
            var regex = new Regex("\\Weditor\\W", RegexOptions.IgnoreCase);
            var localTypes =
                assemblies
                .Where(_v => _v.Location.StartsWith(currentDir) && ! regex.IsMatch(_v.Location, currentDir.Length))
                .SelectMany(_v => _v.GetTypes());
            // UnityEngine types are added by namespace prefix, wherever their assembly lives.
            // Union then removes any type that was found both ways.
            var unityTypes =
                assemblies
                .SelectMany(_v => _v.GetTypes())
                .Where(_v => _v.FullName.StartsWith("UnityEngine."));
            return
                localTypes
                .Union(unityTypes)
                .Where(_v => _v.IsPublic || _v.IsNestedPublic)
                .Where(_v => ! _v.IsInterface && ! _v.IsEnum && ! _v.IsArray && ! _v.IsGenericType);
        }

        /// <summary>
        /// With an AutoUI attribute whose path is Player/Speed, a member named speed becomes "speed
        /// (AutoUI: Player/Speed)". Without the attribute, the plain name is returned.
        /// </summary>
        private static string GetDisplayName<T>(T _v) where T : MemberInfo
        {
            var name = _v.Name;
            var list = new List<object>();
            list.AddRange(_v.GetCustomAttributes());
            if (list.Find(a => a is AutoUIAttribute) is AutoUIAttribute attribute)
            {
                name = _v.Name + " (AutoUI: " + attribute.DisplayPath.Path + ")";
            }
            return name;
        }

        /// <summary>
        /// Merges fields, properties and accessor-like methods into one map keyed by name. Fields
        /// and properties use ToDictionary, which throws ArgumentException on a repeated name.
        /// Methods are added one at a time, so a clash is only logged and the first entry kept. For
        /// example, with SetLevel(int) and SetLevel(float), whichever GetMethods returned first is
        /// kept. Readable methods go in before writable ones, so a name used by both keeps the read
        /// entry.
        /// </summary>
        private static Dictionary<string, DisplayInfo> GetVariables(Type type, BindingFlags flags)
        {
            var properties = GetProperties(type, flags)
                .ToDictionary(_v => _v.Name, _v =>
                {
                    var info = new DisplayInfo(GetDisplayName(_v), _v.PropertyType.GetPrettyName());
                    info.canRead = _v.CanRead;
                    info.canWrite = _v.CanWrite;
                    if (! info.canRead && ! info.canWrite)
                    {
                        Debug.Log("");
                    }
                    return info;
                });

            var fields = GetFields(type, flags)
                .ToDictionary(_v => _v.Name, _v =>
                {
                    var info = new DisplayInfo(GetDisplayName(_v), _v.FieldType.GetPrettyName());
                    // Fields are marked both readable and writable because GetFields has already
                    // dropped readonly and const fields.
                    info.canRead = true;
                    info.canWrite = true;
                    return info;
                });

            var readMethods = GetReadableMethods(type, flags).ToList();
            var methods = new Dictionary<string, DisplayInfo>();
            foreach (var method in readMethods)
            {
                var name = method.Name ?? "";
                var info = new DisplayInfo(GetDisplayName(method), method.ReturnType.GetPrettyName());
                info.canRead = true;
                info.canWrite = false;
                if (methods.ContainsKey(name))
                {
                    Debug.Log($"can read: \"{name}\" already exists.");
                }
                else methods.Add(name, info);
            }
            var writeMethods = GetWritableMethods(type, flags).ToList();
            foreach (var method in writeMethods)
            {
                var name = method.Name ?? "";
                // GetWritableMethods guarantees exactly one parameter here, and its type stands
                // for the value that is written.
                var info = new DisplayInfo(GetDisplayName(method), method.GetParameters()[0].ParameterType.GetPrettyName());
                info.canRead = false;
                info.canWrite = true;
                if (methods.ContainsKey(name))
                {
                    Debug.Log($"can write: \"{name}\" already exists.");
                }
                else methods.Add(name, info);
            }

            // Union compares whole key/value pairs, so a name repeated across the three maps is
            // not merged, and the final ToDictionary then throws. Sorting uses the default
            // comparer of DisplayInfo.
            var union =
                fields
                .Union(properties)
                .Union(methods)
                .OrderBy(_v => _v.Value)
                .ToDictionary(_v => _v.Key, _v => _v.Value);
            return union;
        }

        public static Type GetType(MemberBindingInfo bindingInfo)
        {
            var memberInfo = GetMemberInfo(bindingInfo);
            return GetType(memberInfo);
        }

        /// <summary>
        /// Returns the value type a binding reads or writes: the return type of a getter-like
        /// method, the parameter type of a setter-like method, or the field or property type.
        /// Methods with two or more parameters, other member kinds and a null input all give null.
        /// </summary>
        public static Type GetType(MemberInfo info)
        {
            if (info is MethodInfo method)
            {
                var parameters = method.GetParameters();
                if (parameters.Length == 0)
                {
                    return method.ReturnType;
                }
                if (parameters.Length == 1)
                {
                    return parameters[0].ParameterType;
                }
                return null;
            }
            Type type = null;
            if (info is FieldInfo field)
            {
                type = field.FieldType;
            }
            type = type ?? (info as PropertyInfo)?.PropertyType;
            return type;
        }

        /// <summary>
        /// An empty type string means an instance binding on the runtime type of the bound object;
        /// otherwise the binding is a static member on the type that the string names. A missing
        /// instance, type or member name logs a warning and returns null, but a name that matches
        /// no member throws ArgumentException.
        /// </summary>
        public static MemberInfo GetMemberInfo(MemberBindingInfo bindingInfo)
        {
            var instance = bindingInfo.instance;
            var member = bindingInfo.member;

            Type type = null;
            var flags = BindingFlags.Public | BindingFlags.NonPublic;
            if (string.IsNullOrEmpty(bindingInfo.type))
            {
                if (null == instance)
                {
                    Debug.LogWarning("There is no binded instance in " + bindingInfo.displayPath);
                    return null;
                }
                flags |= BindingFlags.Instance;
                type = instance.GetType();
            }
            else
            {
                // Type.GetType needs an assembly-qualified name for types outside the calling
                // assembly and mscorlib. Without one it returns null, and the warning below is
                // logged.
                type = Type.GetType(bindingInfo.type);
                if (null == type)
                {
                    Debug.LogWarning("There is no type in " + bindingInfo.type);
                    return null;
                }
                flags |= BindingFlags.Static;
            }
            // Trimming lets a stored name with surrounding spaces still match.
            if (member != null) member = member.Trim();
            if (string.IsNullOrEmpty(member))
            {
                Debug.LogWarning("There is no binded member in " + (instance?.name ?? bindingInfo.type));
                return null;
            }
            var memberInfo = GetMemberInfo(member, type, flags);
            if (memberInfo == null)
            {
                string message = string.Format("{0} has no instance field or property named {1}.", type, member);
                throw new ArgumentException(message, "member");
            }
            return memberInfo;
        }

        /// <summary>
        /// The lookup tries a field first, then a property, then a supported getter or setter
        /// method, then any method with that name. The final GetMethod throws
        /// AmbiguousMatchException when more than one overload carries the name.
        /// </summary>
        public static MemberInfo GetMemberInfo(string member, Type type, BindingFlags bindingFlags)
        {
            MemberInfo info
                = type.GetField(member, bindingFlags) ??
                (MemberInfo)type.GetProperty(member, bindingFlags) ??
                GetReadableMethods(type, bindingFlags).Concat(GetWritableMethods(type, bindingFlags)).FirstOrDefault(_m => _m.Name == member) ??
                type.GetMethod(member, bindingFlags);
            return info;
        }

        private static IEnumerable<MethodInfo> GetReadableMethods(Type type, BindingFlags flags)
        {
            // Public is always added to the flags. IsPublic then drops the non-public methods that
            // the NonPublic flag from GetMemberInfo lets through, and IsSpecialName removes
            // property accessors and operators.
            return type.GetMethods(flags | BindingFlags.Public)
                .Where(_m => _m.GetParameters().Length == 0)                // Only parameterless method
                .Where(_m => Supported(_m.ReturnType))                      // Only supported return types
                .Where(_m => _m.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length == 0)
                .Where(_m => _m.IsPublic && ! _m.IsSpecialName && ! _m.IsGenericMethod);
        }

        private static IEnumerable<MethodInfo> GetWritableMethods(Type type, BindingFlags flags)
        {
            // Applies the same filters as GetReadableMethods, but requires exactly one parameter
            // whose type passes Supported.
            return type.GetMethods(flags | BindingFlags.Public)
                .Where(_m => _m.GetParameters().Length == 1)                // Only methods with a single parameter
                .Where(_m => Supported(_m.GetParameters()[0].ParameterType))        // Only supported parameter types
                .Where(_m => _m.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length == 0)
                .Where(_m => _m.IsPublic && ! _m.IsSpecialName && ! _m.IsGenericMethod);
        }

        private static IEnumerable<PropertyInfo> GetProperties(Type type, BindingFlags flags)
        {
            // IsPublic is false for nested types, so a property whose type is nested inside
            // another type is left out. Indexers are skipped too.
            return type.GetProperties(flags | BindingFlags.Public)
                .Where(_v => ! _v.GetIndexParameters().Any())
                .Where(_v => Supported(_v.PropertyType))
                .Where(_v => _v.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length == 0)
                .Where(_v => _v.PropertyType.IsPublic && _v.PropertyType.IsCreatable());
        }

        private static IEnumerable<FieldInfo> GetFields(Type type, BindingFlags flags)
        {
            var publicFields = new List<FieldInfo>();
            publicFields.AddRange(type.GetFields(flags | BindingFlags.Public));
            var nonPublicFields = type.GetFields(flags | BindingFlags.NonPublic);
            // A non-public field counts only when it has SerializeField, matching what Unity
            // serializes. Protected internal fields are then dropped below, as are readonly and
            // const fields.
            foreach (var field in nonPublicFields)
                if (field.GetCustomAttribute<SerializeField>() != null)
                    publicFields.Add(field);
            return publicFields
                .Where(_v => ! _v.IsFamilyOrAssembly && ! _v.IsInitOnly && ! _v.IsLiteral)
                .Where(_v => Supported(_v.FieldType))
                .Where(_v => _v.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length == 0)
                .Where(_v => _v.FieldType.IsCreatable());
        }

        public static bool CanHaveRange(Type type)
        {
            // Range limits apply only to int and float; every other type, double included, returns
            // false.
            return type == typeof(int) || type == typeof(float);
        }

        /// <summary>
        /// Filled on the first call to Supported and reused by every later call.
        /// </summary>
        private static List<Type> types = null;         // cache

        public static bool Supported(Type type)
        {
            if (types == null)
            {
                types = new List<Type>();
                types.AddRange(RuntimeParameter.simpleTypes);
                types.AddRange(RuntimeParameter.jsonTypes);
                types.AddRange(RuntimeParameter.dropDownTypes);
            }
            // Matches the exact type or its direct base type only. With B in the list, a class
            // deriving from B matches, but a class deriving from that class does not.
            return types.Any(t => t == type || t == type.BaseType);
        }
    }
}
