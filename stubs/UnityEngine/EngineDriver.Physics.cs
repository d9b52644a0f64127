// The stand-in's own driver hooks (not a Unity name) for the physics and effects stand-ins:
// Rigidbody motion after FixedUpdate, particle-system stop actions at the end of the frame, and
// putting their global settings (and the random seed and render settings) back on Reset.
namespace UnityEngine
{
    public static partial class EngineDriver
    {
        static partial void StepPhysics() => Physics.Step(Time.fixedDeltaTime);

        static partial void StepEffects() => ParticleSystem.StepAll();

        static partial void ResetPhysicsAndEffects()
        {
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Physics.queriesHitTriggers = true;
            Physics.queriesHitBackfaces = false;
            Random.InitState(Random.DefaultSeed);
            RenderSettings.Reset();
        }
    }
}
