/*
 * Harmony hooks that tie the mod to the game loop: on StartOfRound Awake they graft the registry
 * and reset dizziness, each LateUpdate ticks the test keys before dizziness, and a prefix lets
 * EarFx rewrite requested mixer snapshots.
 */
using HarmonyLib;

namespace LethalPoppers;

[HarmonyPatch(typeof(StartOfRound), "Awake")]
internal static class StartOfRoundAwakePatch
{
    private static void Postfix(StartOfRound __instance)
    {
        PoppersRegistry.Graft(__instance);
        Dizziness.Reset();
    }
}

[HarmonyPatch(typeof(StartOfRound), "LateUpdate")]
internal static class StartOfRoundLateUpdatePatch
{
    private static void Postfix()
    {
        TestKeys.Tick();
        Dizziness.Tick();
    }
}

[HarmonyPatch(typeof(SoundManager), nameof(SoundManager.SetDiageticMixerSnapshot))]
internal static class SetDiageticMixerSnapshotPatch
{
    private static void Prefix(ref int snapshotID)
    {
        EarFx.RedirectSnapshot(ref snapshotID);
    }
}
