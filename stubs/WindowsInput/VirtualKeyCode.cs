// Stands in for InputSimulator's WindowsInput.Native.VirtualKeyCode (the keys the add-in sends);
// values are the Windows virtual-key codes.
namespace WindowsInput.Native
{
    public enum VirtualKeyCode
    {
        CONTROL = 0x11,
        ESCAPE = 0x1B,
        VK_G = 0x47,
        VK_I = 0x49
    }
}
