/*
 * Serializable generic wrapper around List<T>, with a non-generic base shared by every
 * instantiation.
 */
using System;
using System.Collections.Generic;

namespace BellaVio.ControlPanel
{
    [Serializable]
    public class ReorderableListBase { }
    
    [Serializable]
    public class ReorderableList<T> : ReorderableListBase
    {
        public List<T> List;
    }
}
