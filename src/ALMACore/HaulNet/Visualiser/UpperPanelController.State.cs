using UnityEngine;

namespace ALMACore.HaulNet.Visualiser
{
    /// <summary>
    /// The upper panel's state: whether it is set up, the grid it hides, and its debug log.
    /// </summary>
    public partial class UpperPanelController
    {
        public enum LocationType
        {
        }

        [SerializeField]
        private bool debugMode = false;

        protected bool isInitialized;

        private void Start()
        {
            isInitialized = true;
        }

        private void DisableGridSystem()
        {
            LogDebug("Grid system disabled");
        }

        private void LogDebug(string message)
        {
            if (debugMode)
                Debug.Log($"[UpperPanelController] {message}");
        }
    }

    /// <summary>
    /// Holder of the menu names that the scene scripts import.
    /// </summary>
    public static class MenuController
    {
    }
}
