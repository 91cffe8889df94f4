// Stand-in for the Unity engine, which can't be had here: only the members that the plugin, the
// start and the other stand-ins call. The host sets the keys held in each frame.
using System.Collections.Generic;

namespace UnityEngine;

public enum KeyCode { W, A, S, D, LeftShift, LeftControl, LeftAlt }

public static class Input {
    static HashSet<KeyCode> held = new HashSet<KeyCode>();
    static HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();

    // Starts the next frame with these keys held.
    public static void SetKeys(IEnumerable<KeyCode> keys) {
        heldBefore = held;
        held = new HashSet<KeyCode>(keys);
    }

    public static bool GetKey(KeyCode key) => held.Contains(key);

    public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldBefore.Contains(key);
}

public struct Vector3 {
    public float x, y, z;

    public Vector3(float x, float y, float z) {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public float sqrMagnitude => x * x + y * y + z * z;
}

public static class Time {
    public static float fixedDeltaTime = 0.02f;
}

public class Object {
    static int lastId;
    readonly int id = ++lastId;

    public int GetInstanceID() => id;
}

public class MonoBehaviour : Object {
}
