/*
 * Contract for a named, uniquely pathed value that the control panel edits, serializes and
 * optionally clamps to a range.
 */
using System;
using UnityEngine;

namespace BellaVio
{
    public interface IParameterizable
    {
        string Name { get; }
        string UniquePath { get; }
        object Value { get; set; }

        string SerializedValue { get; }

        Type ValueType { get; }
        bool IsSerialized { get; }
        bool HasRange { get; }
        /// <summary>
        /// Holds the minimum in x and the maximum in y, and becomes the slider bounds when HasRange
        /// is true.
        /// </summary>
        Vector2 Range { get; }
    }
}
