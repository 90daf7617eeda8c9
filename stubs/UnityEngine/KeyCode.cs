// Stand-in for UnityEngine.KeyCode (Unity cannot run here): the keys the game reads, with Unity's values.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, Q = 113, KeypadEnter = 271, LeftShift = 304, Mouse0 = 323,
    }
}
