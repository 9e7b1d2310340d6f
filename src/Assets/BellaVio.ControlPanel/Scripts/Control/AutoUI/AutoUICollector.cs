/*
 * Scans every MonoBehaviour in a scene for instance fields tagged with AutoUIAttribute and turns
 * each one into a MemberBindingInfo. CollectAutoUI merges the results from all objects into one
 * list. mf_FindAttributeFromFields reads the attribute's flag to decide whether the binding is
 * serializable, and reads any Unity RangeAttribute on the same field to set its range.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using BellaVio.Extension;

namespace BellaVio.ControlPanel
{
    public class AutoUICollector
    {
        public static MemberBindingInfoList CollectAutoUI(Scene scene)
        {
            var info_list = new MemberBindingInfoList();
            info_list.List = new();
            var objs = scene.GetAllMonoBehaviour();
            foreach (var obj in objs)
            {
                // Private fields count as well as public ones, but static fields are excluded.
                // Private fields declared in base classes are not returned by GetFields on the
                // derived type.
                BindingFlags bindingFlag = BindingFlags.Public
                                    | BindingFlags.NonPublic
                                    | BindingFlags.Instance;

                var tmpInfoList = mf_FindAttributeFromFields(bindingFlag, obj);
                info_list.List.AddRange(tmpInfoList);
            }
            return info_list;
        }

        static List<MemberBindingInfo> mf_FindAttributeFromFields(BindingFlags bindingFlag,
                                                                  object obj)
        {
            return
                obj
                    .GetType()
                    .GetFields(bindingFlag)
                    .Select(f => new
                    {
                        memberName = f.Name,
                        attrAutoUI = f.GetAttribute<AutoUIAttribute>(),
                        attrRange = f.GetAttribute<RangeAttribute>()
                    })
                    .Where(T => T.attrAutoUI != null)
                    .Select(T =>
                    {
                        // Only the NonSerialized flag turns serialization off; Normal maps to
                        // true.
                        var serializable = T.attrAutoUI.flag == AutoUIAttribute.BindingFlag.NonSerialized ? false : true;
                        // Vector2.zero stands for "no range". For example, [Range(0, 5)] gives (0,
                        // 5), with x as the minimum and y as the maximum.
                        var range = T.attrRange == null ? Vector2.zero : new Vector2(T.attrRange.min, T.attrRange.max);

                        return new MemberBindingInfo
                        {
                            serializable = serializable,
                            range = range,
                            instance = (Component)obj,
                            type = "",
                            member = T.memberName,
                            displayPath = T.memberName,
                        };
                    })
                    .Where(info => info != null)
                    .ToList();
        }
    }
}
