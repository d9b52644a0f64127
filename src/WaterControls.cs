/*
 * While walk-on-water is enabled and a local player exists, Tick keeps an invisible, frictionless
 * box collider under the player. It creates the box when it is missing and moves it to just below
 * the water level on each call. Otherwise, and on Clear, the box and its physics material are
 * destroyed and both fields are reset.
 */
using UnityEngine;

namespace ValheimAdminMenu
{
    internal static class WaterControls
    {
        private static GameObject walkPlatform;
        private static PhysicsMaterial walkMaterial;

        internal static void Tick()
        {
            if (!Plugin.Instance || !Plugin.Instance.Settings.Data.walkOnWater || !Player.m_localPlayer)
            {
                DestroyWalkPlatform();
                return;
            }

            if (!walkPlatform)
            {
                walkPlatform = GameObject.CreatePrimitive(PrimitiveType.Cube);
                // Removing the renderer leaves the collider solid but invisible.
                Object.Destroy(walkPlatform.GetComponent<MeshRenderer>());
                walkPlatform.name = "VAM_WalkOnWaterPlatform";
                walkPlatform.layer = 0;
                walkPlatform.transform.localScale = new Vector3(5f, 0.5f, 5f);
                // Minimum combine with zero friction makes the contact friction zero, whatever
                // material the player's collider uses.
                walkMaterial = new PhysicsMaterial("VAM_WalkOnWaterMaterial")
                {
                    frictionCombine = PhysicsMaterialCombine.Minimum,
                    staticFriction = 0f,
                    dynamicFriction = 0f
                };
                walkPlatform.GetComponent<BoxCollider>().sharedMaterial = walkMaterial;
            }

            Vector3 position = Player.m_localPlayer.transform.position;
            // The cube is 0.5 tall, so a centre 0.25 below the water puts its top exactly at water
            // level. For example, a level of 30 gives a centre of 29.75 and a top of 30. The value
            // 30 is also the fallback when ZoneSystem is absent.
            position.y = (ZoneSystem.instance ? ZoneSystem.instance.m_waterLevel : 30f) - 0.25f;
            walkPlatform.transform.position = position;
        }

        private static void DestroyWalkPlatform()
        {
            if (walkPlatform)
            {
                Object.Destroy(walkPlatform);
            }

            // The material was created on its own, so destroying the platform does not free it.
            if (walkMaterial)
            {
                Object.Destroy(walkMaterial);
            }

            walkPlatform = null;
            walkMaterial = null;
        }

        internal static void Clear()
        {
            DestroyWalkPlatform();
        }
    }
}
