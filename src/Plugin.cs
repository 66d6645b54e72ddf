/*
 * BepInEx entry point. Awake stores the logger and plugin folder, binds every setting into static
 * fields that the rest of the mod reads, then builds the sniff sound, registers the item and
 * applies the Harmony patches. Configuration is bound before the try block, so the entries already
 * exist when the later steps run. If any step in the try block throws, the error is logged and the
 * steps after it never run.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace LethalPoppers;

[BepInPlugin(Guid, Name, Version)]
[BepInDependency(LethalLib.Plugin.ModGUID)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Also used as the Harmony instance id.
    /// </summary>
    public const string Guid = "welnolin.LethalPoppers";
    public const string Name = "LethalPoppers";
    public const string Version = "1.0.0";

    /// <summary>
    /// These are assigned in Awake and stay null until it runs.
    /// </summary>
    internal static ManualLogSource Log = null!;
    internal static string PluginDirectory = null!;

    internal static ConfigEntry<int> MinValue = null!;
    internal static ConfigEntry<int> MaxValue = null!;
    internal static ConfigEntry<float> WeightPounds = null!;
    internal static ConfigEntry<int> SpawnRarity = null!;
    internal static ConfigEntry<string> Moons = null!;
    internal static ConfigEntry<float> ModelScale = null!;
    internal static ConfigEntry<float> Duration = null!;
    internal static ConfigEntry<float> MaxDuration = null!;
    internal static ConfigEntry<float> DosePerSniff = null!;
    internal static ConfigEntry<float> RampUpSeconds = null!;
    internal static ConfigEntry<float> FadeOutSeconds = null!;
    internal static ConfigEntry<float> BlurStrength = null!;
    internal static ConfigEntry<float> DoubleVision = null!;
    internal static ConfigEntry<float> Sway = null!;
    internal static ConfigEntry<float> VignetteStrength = null!;
    internal static ConfigEntry<bool> PostProcessing = null!;
    internal static ConfigEntry<RingingSoundMode> RingingSound = null!;
    internal static ConfigEntry<float> RingingVolume = null!;
    internal static ConfigEntry<bool> MuffleWorldAudio = null!;
    internal static ConfigEntry<bool> EnableTestHotkey = null!;
    internal static ConfigEntry<bool> FlipModel = null!;

    private void Awake()
    {
        Log = Logger;
        // Falls back to an empty string when the assembly path has no directory part.
        PluginDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;

        BindConfig();

        try
        {
            SniffSound.Build();
            PoppersRegistry.RegisterShell();
            // Applies every [HarmonyPatch] class in this assembly.
            new Harmony(Guid).PatchAll(Assembly.GetExecutingAssembly());
            Log.LogInfo($"{Name} {Version} loaded. Sniff responsibly.");
        }
        catch (Exception ex)
        {
            Log.LogError($"{Name} failed to start and will stay dormant: {ex}");
        }
    }

    private void BindConfig()
    {
        // Bind returns the value already saved in the config file if there is one.
        // AcceptableValueRange keeps each value inside its bounds.
        MinValue = Config.Bind("Item", "MinValue", 50,
            new ConfigDescription("Lowest scrap value. This is before the game's scrap multiplier, " +
                "which is about 0.4 in vanilla, so 50 sells for roughly $20. Only the host's value matters.",
                new AcceptableValueRange<int>(1, 2000)));
        // No check here keeps MaxValue at or above MinValue.
        MaxValue = Config.Bind("Item", "MaxValue", 120,
            new ConfigDescription("Highest scrap value, on the same scale as MinValue. Only the host's " +
                "value matters.",
                new AcceptableValueRange<int>(1, 2000)));
        WeightPounds = Config.Bind("Item", "WeightPounds", 1f,
            new ConfigDescription("How heavy the bottle is, in pounds as shown in game. Each player's own " +
                "setting applies to what they carry.",
                new AcceptableValueRange<float>(0f, 50f)));
        // 0 is allowed by the range.
        SpawnRarity = Config.Bind("Item", "SpawnRarity", 50,
            new ConfigDescription("Spawn weight against the other scrap on a moon; higher is more common. " +
                "Vanilla scrap sits roughly between 1 and 100. Only the host's value matters.",
                new AcceptableValueRange<int>(0, 1000)));
        Moons = Config.Bind("Item", "Moons", "All",
            "Where it spawns: 'All', 'Vanilla', 'Modded', or a comma-separated list of LethalLib level " +
            "names such as 'ExperimentationLevel, RendLevel'.");
        ModelScale = Config.Bind("Item", "ModelScale", 1f,
            new ConfigDescription("Size of the bottle model.",
                new AcceptableValueRange<float>(0.25f, 4f)));

        Duration = Config.Bind("Effect", "Duration", 5f,
            new ConfigDescription("Seconds one sniff keeps you dizzy before it starts to wear off.",
                new AcceptableValueRange<float>(1f, 300f)));
        // Dizziness caps hold at the larger of this and Duration, so a value below Duration acts
        // as Duration.
        MaxDuration = Config.Bind("Effect", "MaxDuration", 15f,
            new ConfigDescription("Sniffing again adds Duration on top of what's left, up to this many " +
                "seconds.",
                new AcceptableValueRange<float>(1f, 600f)));
        DosePerSniff = Config.Bind("Effect", "DosePerSniff", 0.6f,
            new ConfigDescription("How much one sniff adds to the effect's strength. Strength is capped " +
                "at 1, so with the default the second sniff takes you all the way.",
                new AcceptableValueRange<float>(0.05f, 1f)));
        // Dizziness divides by RampUpSeconds and FadeOutSeconds, and their minimums of 0.05 and
        // 0.1 keep those divisors above zero.
        RampUpSeconds = Config.Bind("Effect", "RampUpSeconds", 1.5f,
            new ConfigDescription("How long the rush takes to hit after a sniff.",
                new AcceptableValueRange<float>(0.05f, 30f)));
        FadeOutSeconds = Config.Bind("Effect", "FadeOutSeconds", 8f,
            new ConfigDescription("How long a full-strength effect takes to wear off once Duration is up.",
                new AcceptableValueRange<float>(0.1f, 120f)));

        BlurStrength = Config.Bind("Effect", "BlurStrength", 1f,
            new ConfigDescription("How blurry your vision gets. 0 turns the blur off.",
                new AcceptableValueRange<float>(0f, 3f)));
        DoubleVision = Config.Bind("Effect", "DoubleVision", 1f,
            new ConfigDescription("Strength of the drifting second image. 0 turns it off.",
                new AcceptableValueRange<float>(0f, 3f)));
        Sway = Config.Bind("Effect", "Sway", 1f,
            new ConfigDescription("How much your view rolls and swims. 0 turns it off.",
                new AcceptableValueRange<float>(0f, 3f)));
        VignetteStrength = Config.Bind("Effect", "VignetteStrength", 1f,
            new ConfigDescription("Weight of the very subtle edge darkening, so everything is not uniformly blurry.",
                new AcceptableValueRange<float>(0f, 3f)));
        PostProcessing = Config.Bind("Effect", "PostProcessing", true,
            "Also blur the distance and add colour fringing and a lens wobble through the game's own " +
            "post-processing. Turn off if it misbehaves with a graphics mod.");

        // EarFx reads this on every Apply, so a change takes effect while the ringing plays.
        RingingSound = Config.Bind("Effect", "RingingSound", RingingSoundMode.GhostGirl,
            "What rings in your ears: GhostGirl (the loop that plays when she appears), EarsRinging " +
            "(stun grenade tinnitus) or Both.");
        RingingVolume = Config.Bind("Effect", "RingingVolume", 0.8f,
            new ConfigDescription("Volume of the ringing at full strength.",
                new AcceptableValueRange<float>(0f, 1f)));
        // Read on every Apply. Turning it off while muffled releases the snapshot on the next
        // frame.
        MuffleWorldAudio = Config.Bind("Effect", "MuffleWorldAudio", true,
            "Muffle everything around you the way the ghost girl does while you're dizzy.");

        EnableTestHotkey = Config.Bind("Debug", "EnableTestHotkey", false,
            "Test keys: F9 takes a sniff without a bottle, F10 (host only) drops a bottle in front of " +
            "you. Also logs where each bottle spawns.");
        FlipModel = Config.Bind("Debug", "FlipModel", false,
            "Turn the bottle the other way up, in case it is held upside down. Takes effect after a " +
            "restart.");
    }
}
