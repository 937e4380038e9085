using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    /// <summary>
    /// Settings of the bridge lines: the height of one road layer and the longest stretch between
    /// two control points, both in world units, and the ramp from one layer to the next (time and
    /// value 0..1).
    /// </summary>
    public class EasyRoadConfig : GeneratorConfig
    {
        [SerializeField] private float layerHeight = 6f;
        [SerializeField] private float controlPointsDistance = 10f;
        [SerializeField] private AnimationCurve rampCurver = new AnimationCurve(
            new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f));

        public float LayerHeight => layerHeight;

        public float ControlPointsDistance => controlPointsDistance;

        public AnimationCurve RampCurver => rampCurver;
    }
}
