// Stands in for InputSimulator's InputSimulator and keyboard simulator (WindowsInput). Sending keys
// to PowerPoint is a device's job; the stand-in takes the calls and sends nothing.
using WindowsInput.Native;

namespace WindowsInput
{
    public class InputSimulator
    {
        public InputSimulator()
        {
            Keyboard = new KeyboardSimulator();
        }

        public KeyboardSimulator Keyboard { get; }
    }

    public class KeyboardSimulator
    {
        public KeyboardSimulator KeyPress(params VirtualKeyCode[] keyCodes)
        {
            return this;
        }

        public KeyboardSimulator ModifiedKeyStroke(VirtualKeyCode modifierKeyCode, VirtualKeyCode keyCode)
        {
            return this;
        }
    }
}
