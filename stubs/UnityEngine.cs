// Stands in for the Unity engine: Debug.Log writes to standard output, and Input reports the keys
// that the host pressed in the current frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Input
    {
        // Set by the host each frame.
        public static HashSet<string> KeysDown = new HashSet<string>();

        public static bool GetKeyDown(string name)
        {
            return KeysDown.Contains(name);
        }
    }
}
