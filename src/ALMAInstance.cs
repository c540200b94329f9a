/*
 * Holds a single process-wide ALMAManagerV2 that can only be stored while no instance is present.
 */
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using ALMACore.UiHelper;

public static class ALMAInstance
{
    static ALMAManagerV2 _experimentalInstance;
    private static bool _instanceSet = false;
    public static bool HasInstance => _instanceSet;

    public static ALMAManagerV2 GetInstance()
    {
        if (_experimentalInstance != null)
        {
            return _experimentalInstance;
        }
        return null;
    }

    /// <summary>
    /// Returns false and keeps the stored instance if one is already present; otherwise it stores
    /// newInstance and returns true.
    /// </summary>
    public static bool SetExperimentalInstance(ALMAManagerV2 newInstance)
    {
        if (_experimentalInstance != null) return false;
        _instanceSet = true;

        _experimentalInstance = newInstance;
        return true;
    }
}
