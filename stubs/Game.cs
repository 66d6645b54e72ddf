// Stand-in for the game's own classes (global namespace and GameNetcodeStuff): the fields and calls that the
// plug-in uses, with the game's use path for held items. StandInGame is the stand-in's own: it builds, in one
// place, the game content that the plug-in looks for, and plays the host's part for the example and the tests.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;

namespace GameNetcodeStuff
{
    /// <summary>
    /// Imitates the game classes that the plug-in touches, mostly as plain fields, with Instance
    /// singletons set in Awake and a use path for held items that a cooldown blocks while Update
    /// counts it down. StandInGame builds inactive prefabs, a moon with the DressGirl enemy, the
    /// managers and the local player. It then wakes StartOfRound with those items and moons, spawns
    /// scrap with a random value into the player's hand, and moves the item back into the hand
    /// through Grab.
    /// </summary>
    public class PlayerControllerB : NetworkBehaviour
    {
        public bool isPlayerDead;
        public bool activatingItem;
        public Animator playerBodyAnimator;
    }
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    public AllItemsList allItemsList;
    public SelectableLevel[] levels;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        Instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
    }
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

public class SelectableLevel : ScriptableObject
{
    public List<SpawnableEnemyWithRarity> Enemies = new List<SpawnableEnemyWithRarity>();
    public List<SpawnableEnemyWithRarity> OutsideEnemies = new List<SpawnableEnemyWithRarity>();
    public List<SpawnableEnemyWithRarity> DaytimeEnemies = new List<SpawnableEnemyWithRarity>();
}

public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
}

public class EnemyType : ScriptableObject
{
    public GameObject enemyPrefab;
}

public class DressGirlAI : NetworkBehaviour
{
    public AudioSource heartbeatMusic;
}

public class SoundManager : NetworkBehaviour
{
    public static SoundManager Instance;
    public int currentMixerSnapshotID;
    public float earsRingingTimer;
    public AudioSource ringingEarsAudio;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetDiageticMixerSnapshot(int snapshotID = 0, float transitionTime = 1f)
    {
        // Only the ID is stored and transitionTime is ignored here; the game fades its diagetic
        // mixer into the snapshot over that time.
        currentMixerSnapshotID = snapshotID;
    }
}

public enum ScreenShakeType
{
    Small,
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance;

    // Stand-in only: every camera shake asked for, in order.
    public readonly List<ScreenShakeType> shakes = new List<ScreenShakeType>();

    private void Awake() => Instance = this;

    public void ShakeCamera(ScreenShakeType shakeType) => shakes.Add(shakeType);
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;
}

public class Item : ScriptableObject
{
    public string itemName;
    public bool isScrap;
    public int minValue;
    public int maxValue;
    public float weight = 1f;
    public bool twoHanded;
    public bool twoHandedAnimation;
    public bool requiresBattery;
    public bool automaticallySetUsingPower;
    public bool holdButtonUse;
    public bool syncUseFunction;
    public bool canBeGrabbedBeforeGameStart;
    public bool isConductiveMetal;
    public string[] toolTips;
    public Vector3 restingRotation;
    public Vector3 rotationOffset;
    public Vector3 positionOffset;
    public float verticalOffset;
    public int floorYOffset;
    public string grabAnim;
    public float grabAnimationTime;
    public Mesh[] meshVariants;
    public Material[] materialVariants;
    public AudioClip[] clinkAudios;
    public GameObject spawnPrefab;
    public Sprite itemIcon;
    public AudioClip grabSFX;
    public AudioClip dropSFX;
    public AudioClip pocketSFX;
    public AudioClip throwSFX;
    public List<ItemGroup> spawnPositionTypes = new List<ItemGroup>();
}

public class ItemGroup : ScriptableObject
{
}

public class Battery
{
    public bool empty;
    public float charge;

    public Battery(bool isEmpty, float newCharge)
    {
        empty = isEmpty;
        charge = newCharge;
    }
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
    public string subText;
    public int scrapValue;
    public int nodeType;
    public int creatureScanID;
    public int minRange;
    public int maxRange;
    public bool requiresLineOfSight;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public bool grabbable;
    public bool grabbableToEnemies;
    public bool isPocketed;
    public float useCooldown;
    public float currentUseCooldown;
    public Battery insertedBattery;
    public MeshRenderer mainObjectRenderer;
    public PlayerControllerB playerHeldBy;
    public int scrapValue;

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
        currentUseCooldown = Mathf.Max(0f, currentUseCooldown - Time.deltaTime);
    }

    // The game's use path: a use while the cooldown runs is ignored.
    public void UseItemOnClient(bool buttonDown = true)
    {
        if (currentUseCooldown > 0f)
        {
            return;
        }
        currentUseCooldown = useCooldown;
        ItemActivate(true, buttonDown);
    }

    public virtual void ItemActivate(bool used, bool buttonDown = true)
    {
    }

    public virtual void DiscardItem()
    {
        playerHeldBy = null;
        isPocketed = false;
    }

    public virtual void PocketItem()
    {
        isPocketed = true;
    }

    public void SetScrapValue(int setValueTo)
    {
        scrapValue = setValueTo;
        ScanNodeProperties node = GetComponentInChildren<ScanNodeProperties>(true);
        if (node != null)
        {
            node.scrapValue = setValueTo;
            node.subText = $"Value: ${setValueTo}";
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}

public class WalkieTalkie : GrabbableObject
{
    // Stand-in only: the last clip sent to the walkie-talkies.
    public static AudioClip lastTransmitted;

    public static void TransmitOneShotAudio(AudioSource audioSource, AudioClip clip, float vol = 1f) => lastTransmitted = clip;
}

// Stand-in only: the game content that the plug-in looks for, and the host's part around it.
public static class StandInGame
{
    private static GameObject prefabs;
    private static SelectableLevel[] levels;

    public static AllItemsList Items { get; private set; }
    public static PlayerControllerB Player { get; private set; }
    public static Camera Camera { get; private set; }

    // Builds the game's content and managers, with the local player as the host or as a client.
    public static void Build(bool isHost)
    {
        new Shader("HDRP/Lit", "_SurfaceType", "_BaseColor", "_BaseColorMap", "_NormalMap", "_MaskMap", "_DetailMap",
            "_EmissiveColorMap", "_EmissiveColor", "_Smoothness", "_SmoothnessRemapMin", "_SmoothnessRemapMax",
            "_Metallic", "_MetallicRemapMin", "_MetallicRemapMax");
        // The plug-in's compiled post-process shaders are art that the source does not hold: blank
        // placeholders stand in for them.
        new Shader("Hidden/LethalPoppers/Shake");
        new Shader("Hidden/LethalPoppers/HeadShake");
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var mixer = new AudioMixerGroup { name = "Diagetic" };

        GameObject tzp = Prefab("TZPChemical", 0.1f, 0.3f, 0.1f, new[] { "_MASKMAP" });
        AudioSource tzpAudio = tzp.AddComponent<AudioSource>();
        tzpAudio.outputAudioMixerGroup = mixer;
        tzpAudio.spatialBlend = 1f;
        tzpAudio.rolloffMode = AudioRolloffMode.Custom;
        tzpAudio.maxDistance = 30f;
        tzpAudio.SetCustomCurve(AudioSourceCurveType.CustomRolloff, new AnimationCurve());
        var inhalant = ScriptableObject.CreateInstance<Item>();
        inhalant.itemName = "TZP-Inhalant";
        inhalant.spawnPrefab = tzp;
        inhalant.restingRotation = new Vector3(0f, 0f, 90f);
        inhalant.rotationOffset = new Vector3(-90f, 0f, 0f);
        inhalant.positionOffset = new Vector3(0f, 0.05f, -0.02f);
        inhalant.grabAnim = "HoldTZP";
        inhalant.grabAnimationTime = 0.4f;

        GameObject pills = Prefab("PillBottle", 0.08f, 0.12f, 0.08f, new string[0]);
        var scanNode = new GameObject("ScanNode") { layer = LayerMask.NameToLayer("ScanNode") };
        scanNode.transform.SetParent(pills.transform, false);
        scanNode.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        scanNode.AddComponent<BoxCollider>();
        ScanNodeProperties node = scanNode.AddComponent<ScanNodeProperties>();
        node.headerText = "Pill bottle";
        node.minRange = 1;
        node.maxRange = 13;
        var bottle = ScriptableObject.CreateInstance<Item>();
        bottle.itemName = "Pill bottle";
        bottle.spawnPrefab = pills;
        bottle.itemIcon = new Sprite { name = "PillBottleIcon" };
        bottle.grabSFX = Clip("PillGrab");
        bottle.dropSFX = Clip("PillDrop");
        bottle.pocketSFX = Clip("PillPocket");
        bottle.throwSFX = Clip("PillThrow");
        bottle.spawnPositionTypes.Add(ScriptableObject.CreateInstance<ItemGroup>());
        bottle.spawnPositionTypes.Add(ScriptableObject.CreateInstance<ItemGroup>());
        Items = ScriptableObject.CreateInstance<AllItemsList>();
        Items.itemsList.AddRange(new[] { inhalant, bottle });

        var girl = new GameObject("DressGirl");
        girl.transform.SetParent(prefabs.transform, false);
        DressGirlAI ai = girl.AddComponent<DressGirlAI>();
        ai.heartbeatMusic = girl.AddComponent<AudioSource>();
        ai.heartbeatMusic.clip = Clip("GhostGirlLoop");
        ai.heartbeatMusic.outputAudioMixerGroup = mixer;
        var moon = ScriptableObject.CreateInstance<SelectableLevel>();
        moon.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = ScriptableObject.CreateInstance<EnemyType>() });
        moon.Enemies[0].enemyType.enemyPrefab = girl;
        levels = new[] { moon };

        var systems = new GameObject("Systems");
        SoundManager sound = systems.AddComponent<SoundManager>();
        sound.ringingEarsAudio = systems.AddComponent<AudioSource>();
        sound.ringingEarsAudio.clip = Clip("EarsRinging");
        systems.AddComponent<HUDManager>();
        systems.AddComponent<NetworkManager>().IsHost = isHost;
        var player = new GameObject("Player");
        Player = player.AddComponent<PlayerControllerB>();
        Player.playerBodyAnimator = player.AddComponent<Animator>();
        systems.AddComponent<GameNetworkManager>().localPlayerController = Player;
        Camera = new GameObject("MainCamera").AddComponent<Camera>();
    }

    // A new StartOfRound wakes with the game's items and moons, as a scene object's fields are set before
    // its Awake.
    public static StartOfRound WakeRound(AllItemsList items = null)
    {
        Object.Destroy(StartOfRound.Instance != null ? StartOfRound.Instance.gameObject : null);
        var scene = new GameObject("StartOfRound");
        scene.SetActive(false);
        StartOfRound round = scene.AddComponent<StartOfRound>();
        round.allItemsList = items ?? Items;
        round.levels = levels;
        scene.SetActive(true);
        return round;
    }

    // Spawns the registered scrap at the player's feet and puts it in the player's hand.
    public static GrabbableObject SpawnInHand(Item item)
    {
        GrabbableObject spawned = Object.Instantiate(item.spawnPrefab, Player.transform.position, Quaternion.identity).GetComponent<GrabbableObject>();
        spawned.SetScrapValue(Random.Range(item.minValue, item.maxValue + 1));
        Grab(spawned);
        return spawned;
    }

    public static void Grab(GrabbableObject item)
    {
        item.playerHeldBy = Player;
        item.isPocketed = false;
    }

    private static GameObject Prefab(string name, float width, float height, float depth, string[] keywords)
    {
        var prefab = new GameObject(name);
        prefab.transform.SetParent(prefabs.transform, false);
        var mesh = new Mesh { name = name };
        mesh.SetVertices(new List<Vector3> { new Vector3(-width / 2, -height / 2, -depth / 2), new Vector3(width / 2, height / 2, depth / 2) });
        mesh.RecalculateBounds();
        prefab.AddComponent<MeshFilter>().sharedMesh = mesh;
        var material = new Material(Shader.Find("HDRP/Lit")) { name = name + "Mat", shaderKeywords = keywords };
        material.SetFloat("_SurfaceType", 0f);
        prefab.AddComponent<MeshRenderer>().sharedMaterial = material;
        return prefab;
    }

    // A silent clip: the game's sounds are art that is not here.
    private static AudioClip Clip(string name) => AudioClip.Create(name, 4410, 1, 44100, false);
}
