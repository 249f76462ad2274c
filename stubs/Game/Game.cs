// Stand-in for R.E.P.O.'s game classes that the plug-in reads, as a publicized game assembly shows them.
using System;
using UnityEngine;

public static class SemiFunc
{
    // The stand-in's own: what the host's part sets.
    public static bool level = true, halloween, multiplayer, masterClient = true;
    public static InputKey? keyDown;

    public static bool RunIsLevel() => level;
    public static bool RunIsShop() => !level;
    public static bool GameEventIsHalloween() => halloween;
    /// <summary>
    /// The key is whatever keyDown holds, set by the caller, rather than read from player input as
    /// in the game.
    /// </summary>
    public static bool InputDown(InputKey key) => keyDown == key;
    public static bool IsMultiplayer() => multiplayer;
    public static bool IsMasterClientOrSingleplayer() => !multiplayer || masterClient;
}

public enum InputKey { Jump, Grab }

public class Aim : MonoBehaviour
{
    public enum State { Default, Hand }
    public static Aim instance;
    public State state;
    public void SetState(State newState) => state = newState;
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public float InputDisableTimer;
    public PlayerAvatar playerAvatarScript;
    private void Awake() => instance = this;
}

public class PlayerAvatar : MonoBehaviour
{
    public bool deadSet, isDisabled;
    public PlayerLocalCamera localCamera;
}

public class PlayerLocalCamera : MonoBehaviour
{
    public Transform GetOverrideTransform() => transform;
}

public class PhysGrabObject : MonoBehaviour { }

public class PhysGrabObjectCollider : MonoBehaviour { }

public class HalloweenTower : MonoBehaviour
{
    public bool waiting;
    public bool ExtractionWait() => waiting;
}

[Serializable]
public class Sound
{
    public string name;
    public int plays; // the stand-in's own

    /// <summary>
    /// This stub plays no audio: it counts the call in plays and prints the position, and ignores
    /// volume, pitch, falloff and spatial.
    /// </summary>
    public void Play(Vector3 position, float volume, float pitch, float falloff, float spatial)
    {
        plays++;
        Console.WriteLine($"Sound: {name} played at {position}.");
    }
}
