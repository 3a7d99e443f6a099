/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Timers;

using Evrivik.RCTM.Engine;

public class SpawnerSettingsDebugUI : MonoBehaviour
{
}
