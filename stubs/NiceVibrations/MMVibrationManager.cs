// Stand-in for the Nice Vibrations haptics asset, written for this build: no device vibrates.
// Each call is recorded (Count, LastType) so a test can see whether a vibration was asked for;
// both are cleared on Host.Resetting.
using UnityEngine;

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes { Success, Warning, Failure, LightImpact, MediumImpact, HeavyImpact, RigidImpact, SoftImpact }

    public static class MMVibrationManager
    {
        /// <summary>Vibrations asked for since the last reset, of either kind.</summary>
        public static int Count;
        /// <summary>Type of the last Haptic call; null before any, or after a ContinuousHaptic.</summary>
        public static HapticTypes? LastType;

        static bool vibrationsActive = true;

        static MMVibrationManager()
        {
            Host.Resetting += () => { Count = 0; LastType = null; vibrationsActive = true; };
        }

        /// <summary>Turns every later vibration on or off, as the asset's switch does.</summary>
        public static void SetHapticsActive(bool status) => vibrationsActive = status;

        public static void Haptic(HapticTypes type, bool defaultToRegularVibrate = false, bool alsoRumble = false)
        {
            if (!vibrationsActive) return;
            Count++;
            LastType = type;
        }

        public static void ContinuousHaptic(float intensity, float sharpness, float duration)
        {
            if (!vibrationsActive) return;
            Count++;
            LastType = null;
        }
    }
}
