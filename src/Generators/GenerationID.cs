/*
 * Wraps an int identifier as a value type that compares equal to another GenerationID or to a
 * plain int holding the same number, and uses that int for its hash and its text form.
 */
using System;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    public readonly struct GenerationID : IEquatable<GenerationID>, IEquatable<int>
    {
        public readonly int ID;

        public GenerationID(int id)
        {
            ID = id;
        }

        public bool Equals(GenerationID other)
        {
            return ID == other.ID;
        }

        /// <summary>
        /// This lets an ID be compared directly with a raw int of the same value.
        /// </summary>
        public bool Equals(int other)
        {
            return ID == other;
        }

        public override bool Equals(object obj)
        {
            // Only a boxed GenerationID matches here; a boxed int passed as object is not equal,
            // even though Equals(int) would return true.
            return obj is GenerationID other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Using the ID itself as the hash keeps the hash consistent with equality.
            return ID;
        }

        public override string ToString()
        {
            return ID.ToString();
        }
    }
}
