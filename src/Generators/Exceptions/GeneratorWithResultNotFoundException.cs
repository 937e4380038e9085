/*
 * Exception whose message reports that the map generator holds no generator with a result of type
 * TResult.
 */
using System;

namespace MapOperator.Runtime.Generators.Exceptions
{
    public class GeneratorWithResultNotFoundException<TResult> : Exception
    {
        public GeneratorWithResultNotFoundException() : base($"Map generator don't contain generator with result of type {typeof(TResult)}")
        {

        }
    }
}
