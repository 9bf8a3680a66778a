/*
 * Interleaves two sequences into one new list holding every item of both. Mix keeps source order
 * and inserts one mix item after each run of source items. MixSpecial makes the longer input the
 * base and starts each run with an item of the shorter one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ExtensionMethods
{
    public static IEnumerable<T> Mix<T>(this IEnumerable<T> source, IEnumerable<T> mix)
    {
        T[] sourceItems = source.ToArray();
        T[] mixItems = mix.ToArray();
        int totalCount = sourceItems.Count() + mixItems.Count();
        // The interval is the run length plus one. For example, 6 source and 2 mix items give
        // interval 4, so positions 4 and 8 take mix items: s s s m s s s m. Max keeps an empty mix
        // from dividing by zero.
        int interval = sourceItems.Count() / Mathf.Max(mixItems.Count(), 1) + 1;
        int sourceIndex = 0;
        int mixIndex = 0;
        List<T> result = new List<T>();

        for (int i = 0; i < totalCount; i++)
        {
            int position = i + 1;
            // && binds before ||, so a mix item is taken at each multiple of interval while any
            // remain, and also whenever the source is used up.
            if (position % interval == 0 && mixIndex < mixItems.Length || sourceIndex == sourceItems.Length)
            {
                result.Add(mixItems[mixIndex]);
                mixIndex++;
            }
            else
            {
                result.Add(sourceItems[sourceIndex]);
                sourceIndex++;
            }
        }

        return result;
    }

    public static IEnumerable<T> MixSpecial<T>(this IEnumerable<T> first, IEnumerable<T> second)
    {
        int firstCount = first.Count();
        int secondCount = second.Count();

        if (firstCount < secondCount)
        {
            IEnumerable<T> temp = first;
            first = second;
            second = temp;
            firstCount = first.Count();
            secondCount = second.Count();
        }

        // Equal counts give interval 2, so the two inputs alternate.
        float interval = Mathf.Floor((float)firstCount / (float)secondCount) + 1f;
        int totalCount = firstCount + secondCount;
        List<T> result = new List<T>(totalCount);
        int firstIndex = 0;
        int secondIndex = 0;

        for (int i = 0; i < totalCount; i++)
        {
            // Because i counts from 0, the shorter input leads: 6 and 2 items give interval 4 and
            // b a a a b a a a. ElementAt and Count re-enumerate the inputs.
            if (i % interval == 0f && secondIndex < secondCount)
            {
                result.Add(second.ElementAt(secondIndex++));
            }
            else
            {
                result.Add(first.ElementAt(firstIndex++));
            }
        }

        return result;
    }
}
