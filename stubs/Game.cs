// Stand-in for Unity Netcode and the game's classes: only the fields the plug-in sets and reads.
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// IsOwner is settable in this stub; in Unity Netcode it is read-only and follows which client
    /// owns the network object.
    /// </summary>
    public class NetworkBehaviour : MonoBehaviour
    {
        // Set by the host part.
        public bool IsOwner { get; set; }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public bool DontDestroyWithOwner { get; set; }
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : Unity.Netcode.NetworkBehaviour
    {
        public Camera gameplayCamera;
        public AudioSource itemAudio;
    }
}

public class Item : ScriptableObject
{
    public string itemName;
    public Sprite itemIcon;
    public AudioClip dropSFX;
    public bool isScrap, requiresBattery, automaticallySetUsingPower, syncUseFunction, canBeGrabbedBeforeGameStart, itemSpawnsOnGround;
    public int minValue, maxValue;
    public float weight;
    public Vector3 restingRotation;
    public List<ItemGroup> spawnPositionTypes;
    public GameObject spawnPrefab;
}

public class ItemGroup : ScriptableObject { }

public class GrabbableObject : Unity.Netcode.NetworkBehaviour
{
    public Item itemProperties;
    public bool grabbable, grabbableToEnemies, isInFactory, isHeld, isPocketed, hasHitGround;
    public float fallTime;
    public Transform parentObject;
    public PlayerControllerB playerHeldBy;

    public virtual void EquipItem() { }
    public virtual void DiscardItem() { }
    public virtual void ItemActivate(bool used, bool buttonDown = true) { }
}

public class PhysicsProp : GrabbableObject { }

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText, subText;
    public int nodeType, creatureScanID, minRange, maxRange;
    public bool requiresLineOfSight;
}
