/*
 * A serializable list of string options with a selected index, raising modifiedEvent after every
 * mutation so listeners can rebuild whatever displays the options.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BellaVio.ControlPanel
{
    [Serializable]
    public class DropDownList
    {
        [SerializeField] List<string> list = new List<string>();
        public UnityEvent modifiedEvent;

        public void Clear()
        {
            list.Clear();
            modifiedEvent.Invoke();
        }

        public void Add(string itemName)
        {
            list.Add(itemName);
            modifiedEvent.Invoke();
        }

        public void AddRange(IEnumerable<string> ienum)
        {
            list.AddRange(ienum);
            modifiedEvent.Invoke();
        }

        public bool Remove(string itemName)
        {
            // modifiedEvent fires even when the item was absent and the result is false.
            var r = list.Remove(itemName);
            modifiedEvent.Invoke();

            return r;
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
            modifiedEvent.Invoke();
        }

        public IEnumerable<string> GetEnumerable() { return list; }
        public int FindIndex(Predicate<string> match) { return list.FindIndex(match); }

        /// <summary>
        /// No mutation adjusts this; ToString returns list[index], so index must stay within
        /// 0..Count-1 for ToString to succeed.
        /// </summary>
        public int index = 0;
        public int Count { get { return list.Count; } }
        public override string ToString() { return list[index]; }
    }
}
