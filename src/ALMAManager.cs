/*
 * Declares ALMAManager as a Unity MonoBehaviour with no members of its own.
 */
using UnityEngine;
using static ALMAManager;
using ALMACore.UiHelper;
using Debug = UnityEngine.Debug;
using ALMACore.HaulNet.Optimiser;
using Vector2 = UnityEngine.Vector2;
using ALMACore.HaulNet;

public class ALMAManager : MonoBehaviour
{
}
