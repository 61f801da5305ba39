/*
 * Random reordering and picking through UnityEngine.Random, and setters that change one coordinate
 * of a transform and keep the other two.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Extensions
{
    /// <summary>A copy of the array in random order.</summary>
    public static T[] Shuffle<T>(this T[] array)
    {
        var list = array.ToArray();
        // Fisher–Yates on the copy; Range excludes its upper bound, so i + 1 lets j equal i.
        for (int i = list.Length - 1; i > 0; i--)
        {
            var j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
        return list;
    }

    public static T RandomAt<T>(this IEnumerable<T> source)
    {
        var list = source.ToArray();
        // An empty source throws, since index 0 of an empty array is out of range.
        return list[Random.Range(0, list.Length)];
    }

    public static void SetPositionY(this Transform transform, float y)
    {
        transform.position = new Vector3(transform.position.x, y, transform.position.z);
    }

    public static void SetLocalPositionY(this Transform transform, float y)
    {
        transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
    }

    public static void AddLocalEulerAnglesY(this Transform transform, float y)
    {
        transform.localEulerAngles += new Vector3(0, y, 0);
    }
}
