/*
 * Picks elements at random with probability proportional to Weight: a bias in [0, 1] is scaled by
 * the total weight, and a binary search over the running totals returns the first element whose
 * total exceeds it. Only the elements list is serialized.
 */
using System.Collections;
using System.Collections.Generic;
using MapOperator.Runtime.Utils.Extensions;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Utils.Collections
{
    /// <summary>
    /// _partialSums[i] is the running weight total of elements 0 to i. It is built by Add and, as it
    /// is not serialized (a restored set may not even have the list), rebuilt on a restored set's
    /// first pick.
    /// </summary>
    [System.Serializable]
    public class WeightedSet<T> : IEnumerable<T> where T : IHasWeight
    {
        [SerializeField] private List<T> elements = new();
        private List<float> _partialSums = new();

        public WeightedSet(IEnumerable<T> elements)
        {
            AddRange(elements);
        }

        public int Count => elements.Count;
        public List<T> Elements => elements;

        public void Add(T e)
        {
            _partialSums ??= new List<float>();
            elements.Add(e);
            if (_partialSums.Count == 0)
            {
                _partialSums.Add(e.Weight);
            }
            else
            {
                _partialSums.Add(_partialSums[^1] + e.Weight);
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public T GetRandomElement()
        {
            // Unity's float Random.Range can return 1, and a bias of 1 selects the last element.
            var randomValue = UnityEngine.Random.Range(0f, 1f);
            return GetRandomElementByBias(randomValue);
        }

        public T GetRandomElement(ref Random random)
        {
            // NextFloat gives a value in [0, 1) and advances the caller's generator through the
            // ref.
            var randomValue = random.NextFloat();
            return GetRandomElementByBias(randomValue, random);
        }

        public T GetRandomElementByBias(float bias, Random? random = null)
        {
            // The sums are not serialized, so a set restored by the engine rebuilds them here.
            _partialSums ??= new List<float>();
            // A count mismatch, as after deserialization or additions through Elements, triggers a
            // full rebuild; e.g. weights 2 and 5 give sums [2, 7].
            if (_partialSums.Count != elements.Count)
            {
                _partialSums.Clear();
                foreach (var e in elements) _partialSums.Add((_partialSums.Count == 0 ? 0f : _partialSums[^1]) + e.Weight);
            }

            var l = 0;
            var r = _partialSums.Count - 1;
            if (r < l)
            {
                // An empty set returns default, which is null for reference types.
                return default;
            }

            // E.g. weights 1, 3, 0, 2 give sums 1, 4, 4, 6; bias 0.5 makes v 3, and the search
            // narrows to index 1, the weight-3 element. As it finds the first sum greater than v,
            // a zero-weight element, whose sum equals the one before, is never chosen while the
            // total is positive.
            var v = bias * _partialSums[r];

            // All weights zero: fall back to a uniform pick through GetRandom, using the supplied
            // generator when one was given.
            if (_partialSums[r] == 0f)
            {
                if (!random.HasValue) return elements.GetRandom();
                var randomVal = random.Value;
                return elements.GetRandom(ref randomVal);
            }

            while (l != r)
            {
                var m = (l + r) / 2;
                if (v < _partialSums[m])
                {
                    r = m;
                }
                else
                {
                    l = m + 1;
                }
            }

            return elements[l];
        }

        public IEnumerator<T> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
