/*
 * Marks a member for automatic control-panel UI. It can carry a display-path string and a
 * BindingFlag; when the flag is NonSerialized, AutoUICollector marks the resulting binding as not
 * serializable.
 */
using System;

namespace BellaVio.ControlPanel
{
    [AttributeUsage(AttributeTargets.All)]
    public class AutoUIAttribute : Attribute
    {
        public DisplayPath DisplayPath { get; set; } = new();
        public enum BindingFlag
        {
            Normal,
            NonSerialized,
        }
        /// <summary>
        /// Defaults to Normal, so constructors that take no flag leave the binding serializable.
        /// </summary>
        public BindingFlag flag = BindingFlag.Normal;

        public AutoUIAttribute() { }

        public AutoUIAttribute(BindingFlag flag)
        {
            this.flag = flag;
        }

        public AutoUIAttribute(string displayPath)
        {
            DisplayPath = new(displayPath);
        }

        public AutoUIAttribute(BindingFlag flag, string displayPath)
        {
            DisplayPath = new(displayPath);
            this.flag = flag;
        }

    }
}
