/*
 * When the upper panel is hidden, disables the grid system and logs a debug message; before the
 * controller has been initialised the call does nothing at all.
 */
using ALMACore.HaulNet.Optimiser;
using SelviNix.HaulNet.Manager;
using ALMACore.HaulNet.MineplanReader;
using UnityEngine;
using UnityEngine.UIElements;
using static ALMACore.HaulNet.Visualiser.UpperPanelController.LocationType;
using ALMACore.HaulNet.Management;
using static ALMACore.HaulNet.Visualiser.MenuController;
namespace ALMACore.HaulNet.Visualiser
{
    public partial class UpperPanelController : Singleton<UpperPanelController>
    {
        public void OnUpperPanelHidden()
        {
            if (!isInitialized)
                return;
            DisableGridSystem();
            LogDebug($"{nameof(UpperPanelController)}: Upper panel hidden");
        }
    }
}
