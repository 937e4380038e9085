/*
 * Converts a length in feet to a Meter by dividing by feet per meter.
 */
namespace MapOperator.Runtime.Utils.Metrics.Converters
{
    public static class MetricsConverter
    {
        private const float FeetInMeters = 3.2808f;


        public static Meter FeetToMeters(float feet)
        {
            return new Meter(feet / FeetInMeters);
        }
    }
}
