/*
 * Exception whose message reports that the map generator holds no generator with a quad tree of
 * type T.
 */
using System;

namespace MapOperator.Runtime.Generators.Exceptions
{
    public class QuadTreeOfTypeNotFound<T> : Exception
    {
        public QuadTreeOfTypeNotFound() : base($"Map generator don't contain generator with quadTree of type {typeof(T)}")
        {

        }
    }
}
