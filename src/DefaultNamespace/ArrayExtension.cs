/*
 * Finds the best element of a non-empty list by evaluating each element once and asking a
 * caller-supplied predicate whether the current value beats the best so far. MostSuitable returns
 * the element at that index. A null list, evaluator or predicate, or an empty list, throws before
 * any evaluation.
 */
using System;
using System.Collections.Generic;

namespace DefaultNamespace
{
    public static class ArrayExtension
    {
        public delegate TResult GetEvaluatedValue<in TElement, out TResult>(TElement element);

        public delegate bool CheckIfBetter<T>(T best, T current);

        public static int IndexOfFirstMostSuitable<TElement, TEvaluated>(this IList<TElement> list,
            GetEvaluatedValue<TElement, TEvaluated> getEvaluatedValue,
            CheckIfBetter<TEvaluated> checkIfBetter)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            if (list.Count == 0)
            {
                throw new ArgumentException("Array must be not empty", "list");
            }
            if (getEvaluatedValue == null)
            {
                throw new ArgumentNullException("getEvaluatedValue");
            }
            if (checkIfBetter == null)
            {
                throw new ArgumentNullException("checkIfBetter");
            }

            var bestIndex = 0;
            var bestValue = getEvaluatedValue(list[0]);
            for (int i = 1; i < list.Count; i++)
            {
                var curEvaluatedValue = getEvaluatedValue(list[i]);
                // Only a true result replaces the best, so a strict comparison keeps the first of
                // equal values: for [3, 7, 7] with (best, cur) => cur > best the result is index
                // 1, while cur >= best gives 2.
                if (checkIfBetter(bestValue, curEvaluatedValue))
                {
                    bestIndex = i;
                    bestValue = curEvaluatedValue;
                }
            }
            return bestIndex;
        }
        
        public static TElement MostSuitable<TElement, TEvaluated>(this IList<TElement> list,
            GetEvaluatedValue<TElement, TEvaluated> getEvaluatedValue,
            CheckIfBetter<TEvaluated> checkIfBetter)
        {
            return list[list.IndexOfFirstMostSuitable(getEvaluatedValue, checkIfBetter)];
        }



    }
}
