using UnityEngine;

namespace MapOperator.Runtime.Geography.Erros
{
    /// <summary>
    /// Logs problems met while placing things on the map (positions outside the grid, missing
    /// elevation), tagged so they can be told apart from other engine messages. Files import it
    /// under the alias Logger so that the name does not bind to UnityEngine.Logger.
    /// </summary>
    public static class Logger
    {
        private const string Tag = "[Geography] ";

        public static void Log(string message)
        {
            Debug.Log(Tag + message);
        }

        public static void LogWarning(string message)
        {
            Debug.LogWarning(Tag + message);
        }

        public static void LogError(string message)
        {
            Debug.LogError(Tag + message);
        }
    }
}
