/*
 * Each Tick keeps a directional light attached to the game camera while the fullbright setting is
 * on. The light is created on first need, and its intensity is copied from settings on every call.
 * When the setting turns off, or Clear is called, the light's GameObject is destroyed and the
 * field is reset.
 */
using UnityEngine;

namespace ValheimAdminMenu
{
    internal static class ViewControls
    {
        private static Light fullbrightLight;

        internal static void Tick()
        {
            if (!Plugin.Instance)
            {
                return;
            }

            if (!Plugin.Instance.Settings.Data.fullbright)
            {
                if (fullbrightLight)
                {
                    Object.Destroy(fullbrightLight.gameObject);
                }

                fullbrightLight = null;
                return;
            }

            if (!GameCamera.instance)
            {
                return;
            }

            if (!fullbrightLight)
            {
                GameObject lightObject = new GameObject("VAM_Fullbright");
                // Passing false keeps the new object at the camera's local origin and rotation, so
                // the light turns with the view.
                lightObject.transform.SetParent(GameCamera.instance.transform, false);
                fullbrightLight = lightObject.AddComponent<Light>();
                fullbrightLight.type = LightType.Directional;
                fullbrightLight.shadows = LightShadows.None;
                // ~0 sets every bit, so the light affects all layers.
                fullbrightLight.cullingMask = ~0;
            }

            fullbrightLight.intensity = Plugin.Instance.Settings.Data.fullbrightIntensity;
        }

        internal static void Clear()
        {
            if (fullbrightLight)
            {
                Object.Destroy(fullbrightLight.gameObject);
            }

            fullbrightLight = null;
        }
    }
}
