using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace LethalPoppers
{
    /// <summary>
    /// The GUID is the plugin's identity to BepInEx and also names its config file, so changing it
    /// starts from a fresh config.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("evaisa.lethallib", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "ObbeRex.LethalPoppers";
        public const string PluginName = "Lethal Poppers";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// All of these static members stay null until Awake has run, so any code reading them must
        /// run after this plugin has loaded.
        /// </summary>
        public static Plugin Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }

        public static ConfigEntry<int> MinValue { get; private set; }
        public static ConfigEntry<int> MaxValue { get; private set; }
        public static ConfigEntry<string> Moons { get; private set; }
        public static ConfigEntry<int> SpawnRarity { get; private set; }
        public static ConfigEntry<float> WeightPounds { get; private set; }
        public static ConfigEntry<float> ModelScale { get; private set; }
        public static ConfigEntry<bool> FlipModel { get; private set; }

        public static ConfigEntry<bool> RequireInHand { get; private set; }
        public static ConfigEntry<float> BuildupTime { get; private set; }
        public static ConfigEntry<float> FullBuzzTime { get; private set; }
        public static ConfigEntry<float> RecoveryTime { get; private set; }
        public static ConfigEntry<float> StaminaDrain { get; private set; }
        public static ConfigEntry<float> BlurStrength { get; private set; }
        public static ConfigEntry<float> ShakeStrength { get; private set; }
        public static ConfigEntry<float> VignetteStrength { get; private set; }
        public static ConfigEntry<float> HeadShakeStrength { get; private set; }
        public static ConfigEntry<bool> UninvitedExtraShake { get; private set; }
        public static ConfigEntry<float> AftershockBlur { get; private set; }
        public static ConfigEntry<float> AftershockShake { get; private set; }
        public static ConfigEntry<float> AftershockHeadShake { get; private set; }
        public static ConfigEntry<float> AftershockStamina { get; private set; }
        public static ConfigEntry<bool> EnableTestHotkey { get; private set; }

        /// <summary>
        /// Config.Bind writes the default only when the entry is absent and otherwise keeps the
        /// saved value. The section and key pair identifies an entry, so renaming either leaves the
        /// old saved value behind.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            Log = base.Logger;

            // The registry orders MinValue and MaxValue with Mathf.Min and Mathf.Max, so values
            // given the wrong way round still make a valid range.
            MinValue = Config.Bind("Scrap spawning", "MinValue", 50,
                "Minimum scrap value for the bottle (before the game's multiplier).");
            MaxValue = Config.Bind("Scrap spawning", "MaxValue", 70,
                "Maximum scrap value for the bottle (before the game's multiplier).");
            // Blank or "All" (any case) means all moons. Anything else goes through a
            // case-insensitive Enum.TryParse, which accepts comma-separated flag names. A value it
            // cannot read also falls back to all moons.
            Moons = Config.Bind("Scrap spawning", "Moons", "All",
                "Where the bottle may spawn: 'All', or level names from LethalLib's LevelTypes "
                + "(Vanilla, ExperimentationLevel, AssuranceLevel, VowLevel, MarchLevel, OffenseLevel), "
                + "combined with commas.");
            SpawnRarity = Config.Bind("Scrap spawning", "SpawnRarity", 18,
                "Spawn weight. The comparable vanilla item, the pill bottle, uses 30.");
            // The registry sets the item weight to 1 + WeightPounds / 105. With the default of 4
            // that gives about 1.038.
            WeightPounds = Config.Bind("Scrap spawning", "WeightPounds", 4f,
                "Weight added to the player while held, in pounds (75 of them make a unit of item weight).");
            // This scales only the model child. The grab collider, scan node and resting height
            // are then fitted to the scaled mesh bounds.
            ModelScale = Config.Bind("Appearance", "ModelScale", 1.7f,
                "Scale of the bottle model.");
            // This reverses the axis the model is aligned to, after the hold donor has chosen it.
            FlipModel = Config.Bind("Appearance", "FlipModel", false,
                "End over end instead of stood on its stopper.");

            RequireInHand = Config.Bind("Effects while sniffing", "RequireInHand", false,
                "Only count a sniff that was started while the bottle was in your hand. False lets the "
                + "use come from anywhere on the ship, for example via ShipInventoryHotkeys.");
            BuildupTime = Config.Bind("Effects while sniffing", "BuildupTime", 1.5f,
                "Seconds from the start of a sniff until the full buzz is reached.");
            FullBuzzTime = Config.Bind("Effects while sniffing", "FullBuzzTime", 9f,
                "Seconds at the full buzz, as if each sniff counted for a dose.");
            RecoveryTime = Config.Bind("Effects while sniffing", "RecoveryTime", 6f,
                "Seconds for the buzz to fade after sniffing stops early.");
            StaminaDrain = Config.Bind("Effects while sniffing", "StaminaDrain", 1.1f,
                "Stamina lost per second at the full buzz (a player's stamina is 10).");
            BlurStrength = Config.Bind("Effects while sniffing", "BlurStrength", 1f,
                "Weight of the heavy wobbling blur. The blur is the strongest of the four layers, so this "
                + "is what makes your vision swim.");
            ShakeStrength = Config.Bind("Effects while sniffing", "ShakeStrength", 1f,
                "Weight of the whole-screen zoom shake (vanilla stun scrambler style).");
            VignetteStrength = Config.Bind("Effects while sniffing", "VignetteStrength", 1f,
                "Weight of the very subtle edge darkening, so everything is not uniformly blurry.");
            HeadShakeStrength = Config.Bind("Effects while sniffing", "HeadShakeStrength", 1f,
                "Weight of the camera shake (the shake stungrenade gives you).");
            UninvitedExtraShake = Config.Bind("Effects while sniffing", "UninvitedExtraShake", true,
                "Layer extra violent shake on top when you did not choose this item: dropped or handed "
                + "to autonauseous. Only the red bars give that away.");
            AftershockBlur = Config.Bind("Aftershock", "AftershockBlur", 0.55f,
                "Multiplier on BlurStrength during the crash.");
            AftershockShake = Config.Bind("Aftershock", "AftershockShake", 0.85f,
                "Multiplier on ShakeStrength during the crash.");
            AftershockHeadShake = Config.Bind("Aftershock", "AftershockHeadShake", 0.6f,
                "Multiplier on HeadShakeStrength during the crash.");
            AftershockStamina = Config.Bind("Aftershock", "AftershockStamina", 1.8f,
                "Multiplier on StaminaDrain during the crash: the come-down is when you slow down.");
            // This also makes every bottle log its position when it spawns.
            EnableTestHotkey = Config.Bind("Debug", "EnableTestHotkey", false,
                "Enables shift+F8, which starts a dose without a bottle in hand. For installation checks.");
        }
    }

    /// <summary>
    /// Runs before each StartOfRound.Awake. Graft returns at once after one success, and a failed
    /// attempt is tried again on the next StartOfRound.
    /// </summary>
    [HarmonyPatch(typeof(StartOfRound), "Awake")]
    internal static class StartOfRoundPatches
    {
        private static void Prefix(StartOfRound __instance)
        {
            PoppersRegistry.Graft(__instance);
        }
    }
}
