using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Unity.Netcode;
using UnityEngine.Rendering;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LethalPoppers.Tests;

/// <summary>
/// Loads the plug-in once per run, as the example does, over a config file that holds a saved value, a
/// value out of range, min and max the wrong way round and a list of moons.
/// </summary>
internal static class Host
{
    internal static readonly string ConfigFile;
    internal static readonly string LoadLog;
    private static PoppersItem? bottle;

    static Host()
    {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "LethalPoppersTests-" + Guid.NewGuid());
        Directory.CreateDirectory(Paths.ConfigPath);
        ConfigFile = Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg");
        File.WriteAllText(ConfigFile, "[Item]\nMinValue = 300\nMaxValue = 100\nWeightPounds = 80\nSpawnRarity = 77\n"
            + "Moons = ExperimentationLevel, RendLevel\n");
        LoadLog = Capture(() => Chainloader.Load(typeof(Plugin)));
        StandInGame.Build(true);
    }

    /// <summary>
    /// Starts a round as the game does after a fresh start: the bottle is finished again and the effect
    /// reset. A new bottle is put in the living host's hand.
    /// </summary>
    internal static PoppersItem NewRound()
    {
        if (bottle != null)
        {
            UnityEngine.Object.Destroy(bottle.gameObject);
        }
        ForgetGraft();
        StandInGame.Player.isPlayerDead = false;
        NetworkManager.Singleton.IsHost = true;
        SoundManager.Instance.earsRingingTimer = 0f;
        StandInGame.WakeRound();
        SoundManager.Instance.currentMixerSnapshotID = 0;
        HUDManager.Instance.shakes.Clear();
        bottle = (PoppersItem)StandInGame.SpawnInHand(PoppersRegistry.Item);
        return bottle;
    }

    /// <summary>
    /// The registry grafts once per process; this lets the next StartOfRound graft again.
    /// </summary>
    internal static void ForgetGraft()
    {
        typeof(PoppersRegistry).GetField("grafted", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
    }

    internal static string Capture(Action action)
    {
        var writer = new StringWriter();
        var console = Console.Out;
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return writer.ToString();
    }

    internal static T Stack<T>() where T : VolumeComponent => VolumeManager.instance.stack.GetComponent<T>();
}
