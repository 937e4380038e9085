using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    /// <summary>
    /// Base of every generator's settings asset; MapGeneratorConfigs holds them and the generator
    /// chains are matched to them by type.
    /// </summary>
    public abstract class GeneratorConfig : ScriptableObject
    {
    }
}
