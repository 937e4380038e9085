/*
 * Immutable pair of unsigned costs, one forward and one reverse, fixed at construction.
 */
namespace MapOperator.Runtime.Navigation
{
    public readonly struct RoadEntranceCost
    {
        public readonly uint Forward;
        public readonly uint Reverse;

        public RoadEntranceCost(uint forward, uint reverse)
        {
            Forward = forward;
            Reverse = reverse;
        }
    }
}
