// A plain stand-in for Unity 6: the per-frame steps of physics, animation and input that the player
// loop in Engine.cs runs; each part implements its step in its own file.
namespace UnityEngine
{
    public static partial class Physics2D
    {
        static partial void Step(float deltaTime);

        internal static void RunStep(float deltaTime) => Step(deltaTime);
    }

    public partial class Animator
    {
        static partial void StepAll();

        internal static void RunStepAll() => StepAll();
    }
}

namespace UnityEngine.InputSystem
{
    public static partial class InputSystem
    {
        static partial void BeginFrame();

        internal static void RunBeginFrame() => BeginFrame();
    }
}
