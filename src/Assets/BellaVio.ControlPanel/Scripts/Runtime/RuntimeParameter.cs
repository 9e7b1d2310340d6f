/*
 * Wraps a field, property or method, either on an instance or static, as a pair of get/set
 * delegates that the control panel can read, write and serialize. Create resolves a
 * MemberBindingInfo, picks a range and chooses ParameterSimple, ParameterEnum or ParameterDropDown
 * by the member's type. Their constructors call Setup, which builds UniquePath, binds _get and
 * _set through SetupField, SetupProperty or SetupMethod, and checks the instance. It can also
 * narrow the value to one list element. Subclasses override only the Value setter, converting
 * incoming values before they are written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;
using UnityEngine.Serialization;

using BellaVio.Extension;


namespace BellaVio.ControlPanel
{
    public partial class RuntimeParameter : IParameterizable
    {
        public string Name { get { return member.Name; } }

        public string UniquePath { get; protected set; }

        /// <summary>
        /// Types with plain string conversion; jsonTypes go through JsonUtility, and dropDownTypes
        /// are matched in Create against Enum as a base type or against DropDownList itself.
        /// </summary>
        internal static HashSet<Type> simpleTypes = new HashSet<Type>() { typeof(float), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(string), typeof(bool), };
        internal static HashSet<Type> jsonTypes = new HashSet<Type>() { typeof(Vector2), typeof(Vector3), typeof(Vector4), typeof(Color), };
        internal static HashSet<Type> dropDownTypes = new HashSet<Type>() { typeof(Enum), typeof(DropDownList) };
        protected Func<object> _get;
        protected Action<object> _set;
        /// <summary>
        /// Holds the last argument passed to a one-parameter void method, since such a method has
        /// no getter to read back from.
        /// </summary>
        protected virtual object methodCachedValue { get; set; } = null;

        public virtual object Value { get { return _get.Invoke(); } set { _set.Invoke(value); } }
        /// <summary>
        /// JSON types serialize through JsonUtility as an object of their components; all other
        /// values use ToString.
        /// </summary>
        public virtual string SerializedValue { get { if (isJsonSupported) return JsonUtility.ToJson(Value); else return Value.ToString(); } }
        protected bool isJsonSupported = false;
        public Type ValueType { get; protected set; }
        public bool IsSerialized { get; protected set; }
        /// <summary>
        /// A range of exactly (0,0) counts as no range.
        /// </summary>
        public bool HasRange { get { return Range != Vector2.zero; } }
        public Vector2 Range { get; protected set; }
        public DisplayPath DisplayPath { get; protected set; }

        public MemberInfo member { get; protected set; }
        public object instance { get; protected set; }


        protected void SetupField()
        {
            FieldInfo _f = member as FieldInfo;
            ValueType = _f.FieldType;
            isStatic = _f.IsStatic;
            // instance is read when the delegate runs; for a static field it is null, which
            // reflection ignores.
            _get = () => { return (_f.GetValue(instance)); };
            _set = (v) => { _f.SetValue(instance, v); };
        }

        protected void SetupMethod()
        {
            MethodInfo _m = member as MethodInfo;
            ParameterInfo[] p = _m.GetParameters();

            isStatic = _m.IsStatic;

            ValueType = _m.ReturnType;
            // A parameterless method is invoked on every read, so its value is recomputed each
            // time; a method with parameters reads back only the cached argument.
            _get = p.Length == 0 ? () => _m.Invoke(instance, null) : () => methodCachedValue;
            // Only a void method with exactly one parameter becomes writable. ValueType switches
            // to the parameter type, and the method is invoked once right away with an empty
            // string or a new instance of that type, so methodCachedValue starts non-null.
            if ((_m.ReturnType == typeof(void)) && (p.Length == 1))
            {
                _set = (v) => { methodCachedValue = v; _m.Invoke(instance, new object[] { methodCachedValue }); };
                ValueType = p[0].ParameterType;
                _set(ValueType == typeof(string) ? string.Empty : Activator.CreateInstance(ValueType));
            }
        }

        protected void SetupProperty()
        {
            PropertyInfo _p = member as PropertyInfo;
            ValueType = _p.PropertyType;
            // A property may have only a setter, so the static flag comes from whichever accessor
            // exists, non-public ones included.
            isStatic = (_p.GetGetMethod(true) ?? _p.GetSetMethod(true)).IsStatic;

            // A read-only or write-only property leaves the other delegate null, which canRead and
            // canWrite report.
            if (_p.CanRead) { _get = () => _p.GetValue(instance, null); }
            if (_p.CanWrite) { _set = (v) => _p.SetValue(instance, v, null); }
        }


        /// <summary>
        /// Binds a static member of type by name, searching public and non-public static members
        /// only; surrounding whitespace is trimmed and an empty name is rejected.
        /// </summary>
        private RuntimeParameter(string member, Type type, int index = -1)
        {
            if (type == null) { throw (new ArgumentNullException("type")); }

            if (member != null) { member = member.Trim(); }
            if (string.IsNullOrEmpty(member)) { throw (new ArgumentNullException("member")); }

            BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
            MemberInfo info = MemberBindingInfoHelper.GetMemberInfo(member, type, bindingFlags);

            if (info == null)
            {
                string message = string.Format("{0} has no static field or property named {1}.", type, member);
                throw (new ArgumentException(message, "member"));
            }

            Setup(info, null, index);
        }

        /// <summary>
        /// Accepts only fields, properties and methods; instance may be null only for static
        /// members, which Setup checks after binding.
        /// </summary>
        protected RuntimeParameter(MemberInfo member, object instance, int index = -1)
        {
            if (member == null) { throw (new ArgumentNullException("member")); }

            if (!(member is FieldInfo) && !(member is PropertyInfo) && !(member is MethodInfo))
            {
                string message = string.Format("The member {0} isn't a field, a property nor a method.", member);
                throw (new ArgumentException(message, "member"));
            }

            Setup(member, instance, index);
        }

        /// <summary>
        /// Returns null with a logged warning when the member or its type cannot be resolved, when
        /// the type matches none of the three sets, or when a subclass constructor throws. A
        /// non-empty info.type binds the member statically and discards info.instance. An explicit
        /// non-zero info.range wins; otherwise a RangeAttribute supplies it, e.g. [Range(0, 10)]
        /// with info.range (0,0) gives (0,10).
        /// </summary>
        public static RuntimeParameter Create(MemberBindingInfo info)
        {
            MemberInfo memberInfo = MemberBindingInfoHelper.GetMemberInfo(info);
            if (memberInfo == null)
            {
                Debug.LogWarning("memberInfo == null");
                return null;
            }

            object instance = info.instance;
            if (!string.IsNullOrEmpty(info.type)) instance = null;

            Type obj_type = MemberBindingInfoHelper.GetType(memberInfo);
            if (obj_type == null)
            {
                Debug.LogWarning("obj_type == null");
                return null;
            }

            bool isSave = true;
            Vector2 range = info.range;
            RangeAttribute valueRange = memberInfo.GetAttribute<RangeAttribute>();
            if (valueRange != null && info.range == Vector2.zero)
                range = new Vector2(valueRange.min, valueRange.max);
            try
            {
                // Simple and JSON types are tested first; an enum type has BaseType Enum and
                // reaches ParameterEnum, while DropDownList is matched by its own type.
                if (simpleTypes.Contains(obj_type) ||
                    jsonTypes.Contains(obj_type))
                {
                    // The object initializer runs after the constructor, so info.displayPath
                    // replaces the DisplayPath that Setup built from the member name.
                    return new ParameterSimple(memberInfo, instance, isSave, range)
                    {
                        DisplayPath = new DisplayPath(info.displayPath)
                    };
                }

                if (dropDownTypes.Contains(obj_type.BaseType))
                {
                    return new ParameterEnum(memberInfo, instance, isSave, range)
                    {
                        DisplayPath = new DisplayPath(info.displayPath)
                    };
                }

                if (dropDownTypes.Contains(obj_type))
                {
                    return new ParameterDropDown(memberInfo, instance, isSave, range)
                    {
                        DisplayPath = new DisplayPath(info.displayPath)
                    };
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.Message + "\n" + e.StackTrace);
            }
            return null;
        }

        #region SimpleReflection

        public int index { get; private set; }
        public bool isStatic { get; private set; }

        /// <summary>
        /// A static member or a bound instance is valid; an element parameter also needs its list
        /// to be non-null and longer than index, e.g. index 2 needs a Count of at least 3.
        /// </summary>
        public bool isValid
        {
            get
            {
                if (!isStatic && instance == null) { return false; }
                else if (0 > index) { return true; }
                else
                {
                    IList list = _getArray();
                    return (list != null && list.Count > index);
                }
            }
        }

        public bool canRead { get { return (_get != null); } }

        public bool canWrite { get { return (_set != null); } }
        #endregion

        #region Simple Reflection
        private void Setup(MemberInfo member, object instance, int index)
        {
            this.instance = instance;
            this.member = member;

            // Any negative index becomes -1, meaning the whole member rather than one element.
            this.index = 0 <= index ? index : -1;

            // Static bindings use the declaring type's full name plus the member name; Components
            // and GameObjects use GetUniquePath; ScriptableObjects use their object name; any
            // other instance type leaves UniquePath null.
            if (instance == null)
            {
                UniquePath = $"{member.DeclaringType}.{Name}";
            }
            else if (instance is Component)
            {
                UniquePath = (instance as Component).GetUniquePath(Name);
            }
            else if (instance is GameObject)
            {
                UniquePath = (instance as GameObject).GetUniquePath(Name);
            }
            else if (instance is ScriptableObject)
            {
                ScriptableObject scriptable = (instance as ScriptableObject);
                UniquePath = scriptable.name + "." + Name;
            }
            Debug.Log("UniquePath = " + UniquePath);

            if (member is FieldInfo)
            {
                SetupField();
            }
            else if (member is PropertyInfo)
            {
                SetupProperty();
            }
            else if (member is MethodInfo)
            {
                SetupMethod();
            }
            else
            {
                throw (new Exception("ParameterInfo() failed: The info_type = " + member.ToString() + ", is not support."));
            }

            // These checks follow the delegate setup because isStatic is known only once the
            // member kind is bound; a null or wrong-type instance for a non-static member throws,
            // which Create logs and turns into null.
            if (!isStatic && instance == null)
            {
                throw (new ArgumentNullException("instance"));
            }

            if (!isStatic && !member.DeclaringType.IsInstanceOfType(instance))
            {
                string message = string.Format("Instance of {0} doesn't have {1}.", instance.GetType(), member);
                throw (new ArgumentException(message, "member"));
            }

            if (!(0 > index))
            {
                SetupElement();
            }
            // The default display path is the member name; Create replaces it.
            this.DisplayPath = new DisplayPath(this.Name);
        }

        private void SetupElement()
        {
            if (typeof(IList).IsAssignableFrom(ValueType) == false)
            {
                string message = string.Format("Element index is set with non-array {0}.", member);
                throw (new ArgumentException(message, "index"));
            }

            if (_get == null)
            {
                string message = string.Format("Cannot access element of write-only array {0}.", member);
                throw (new ArgumentException(message, "member"));
            }

            // ValueType becomes the list's item type; the original getter is copied into _g before
            // _get is replaced, otherwise the new _get would call itself.
            ValueType = ValueType.GetItemType();
            Func<object> _g = _get;
            _getArray = () => (_g() as IList);
            // Each read and write fetches the list again, so a replaced list is followed; index
            // stays the one fixed in Setup.
            _get = () => { return (_getArray()[index]); };
            _set = (v) => { _getArray()[index] = v; };
        }

        private Func<IList> _getArray;

        /// <summary>
        /// Throws instead of returning false, on the same conditions as isValid: missing instance,
        /// null list, or an index not below Count.
        /// </summary>
        private void CheckValid()
        {
            string suffix = ", please check isValid before accessing value in need.";

            if (!isStatic && instance == null) { throw (new TargetException("Instance is missing" + suffix)); }

            if (!(0 > index))
            {
                IList list = _getArray();

                if (list == null) { throw (new TargetException("Target array is null" + suffix)); }

                if (list.Count <= index) { throw (new IndexOutOfRangeException("Index is out of range" + suffix)); }
            }
        }

        #endregion
    }
}
