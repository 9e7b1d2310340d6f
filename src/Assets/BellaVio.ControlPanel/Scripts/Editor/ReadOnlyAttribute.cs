/*
 * Marker PropertyAttribute for fields; it carries no data and may be applied repeatedly.
 */
using System;
using UnityEngine;

namespace BellaVio.ControlPanel
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class ReadOnlyAttribute : PropertyAttribute { }
}
