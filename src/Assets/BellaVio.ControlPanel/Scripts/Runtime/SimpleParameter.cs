/*
 * Holds a control panel parameter rebuilt only from serialized data, with no reflected member
 * behind it; the value lives inside the object. Create maps the stored type name onto one of the
 * supported types and returns ParameterSimple or ParameterEnum. Each of these keeps the value in a
 * local field bound in its constructor. Changes can be reported through the callback passed to
 * Create.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;


namespace BellaVio.ControlPanel
{
    public partial class SimpleParameter : IParameterizable
    {
        #region IParameter

        #region Fields

        public string Name { get; set; }
        public string UniquePath { get; protected set; }

        /// <summary>
        /// Narrower than RuntimeParameter's sets: only these four simple types and three vector
        /// types.
        /// </summary>
        internal static HashSet<Type> simpleTypes = new HashSet<Type>() { typeof(float), typeof(int), typeof(string), typeof(bool), };
        internal static HashSet<Type> jsonTypes = new HashSet<Type>() { typeof(Vector2), typeof(Vector3), typeof(Vector4), };
        internal static HashSet<Type> dropDownTypes = new HashSet<Type>() { typeof(Enum), };
        protected Func<object> _get;
        protected Action<object> _set;

        /// <summary>
        /// Supplied to Create; ParameterSimple invokes it when the serialized text of its value
        /// changes.
        /// </summary>
        protected Action onValueChanged;

        public virtual object Value { get { return _get(); } set { _set(value); } }
        public virtual string SerializedValue { get { if (isJsonSupported) return JsonUtility.ToJson(Value); else return Value.ToString(); } }
        protected bool isJsonSupported = false;

        public Type ValueType { get; protected set; }
        public bool IsSerialized { get; protected set; }
        public bool HasRange { get { return Range != Vector2.zero; } }
        public Vector2 Range { get; protected set; }

        protected SimpleParameter(ControlPanelSerializer.SerializedParameter info, Type obj_type, Action action)
        {
            Name = info.name;
            UniquePath = info.uniquePath;
            ValueType = obj_type;
            onValueChanged = action;

            Setup();
        }

        /// <summary>
        /// info.valueType is compared with each supported type's full name, e.g. "System.Single"
        /// for float. Then every assembly in MemberBindingInfoHelper.assemblies is searched for an
        /// enum of that name, with later matches replacing earlier ones. If nothing matches,
        /// obj_type stays string, so an unknown type name yields a string parameter holding the
        /// stored text.
        /// </summary>
        public static SimpleParameter Create(ControlPanelSerializer.SerializedParameter info, Action action)
        {
            Type obj_type = typeof(string);
            bool isSave = true;
            Vector2 range = info.range;

            foreach (var set in new HashSet<Type>[] { simpleTypes, jsonTypes, dropDownTypes })
                foreach (Type e in set)
                    if (info.valueType.Equals(e.ToString())) obj_type = e;
            foreach (var assembly in MemberBindingInfoHelper.assemblies)
                if (assembly.GetType(info.valueType) is Type t && t.IsEnum) obj_type = t;

            if (simpleTypes.Contains(obj_type) ||
                jsonTypes.Contains(obj_type) )
            {
                return new ParameterSimple(info, obj_type, isSave, range, action);
            }

            // Enum types have Enum as their base type and become ParameterEnum; null is returned
            // only when neither branch applies.
            if (dropDownTypes.Contains(obj_type.BaseType))
            {
                return new ParameterEnum(info, obj_type, isSave, range, action);
            }

            return null;
        }

        #endregion

        #region SimpleReflection

        public int index { get; private set; }

        #endregion

        #region Simple Reflection
        private void Setup()
        {
            // index has not been assigned before Setup runs, so it holds its default 0 here.
            index = 0 <= index ? index : -1;

            if (0 <= index)
            {
                SetupElement();
            }
        }

        private void SetupElement()
        {
        }

        private void CheckValid()
        {

        }

        #endregion

        #endregion IParameter
    }
}
