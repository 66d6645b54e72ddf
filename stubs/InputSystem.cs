// Stand-in for Unity's input system (UnityEngine.InputSystem): the keys that the plug-in reads, which the
// host presses for the next frame.
namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl f9Key { get; } = new KeyControl();
        public KeyControl f10Key { get; } = new KeyControl();
    }

    public class KeyControl
    {
        private int pressedFrame = -1;

        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;

        // Stand-in only: presses the key for the next frame.
        public void Press() => pressedFrame = Time.frameCount + 1;
    }
}
