/*
 * Adds no members to Generator, so it differs from its base only by its type.
 */
namespace MapOperator.Runtime.Generators.Interfaces
{
    public abstract class LateGenerator : Generator
    {
    }
}
