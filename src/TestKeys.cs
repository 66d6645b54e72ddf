using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LethalPoppers;

/// <summary>
/// The debug keys behind EnableTestHotkey: F9 takes a sniff without a bottle, F10 (host only) drops a
/// bottle in front of the local player.
/// </summary>
internal static class TestKeys
{
    internal static void Tick()
    {
        var keyboard = Keyboard.current;
        if (!Plugin.EnableTestHotkey.Value || keyboard == null)
        {
            return;
        }

        if (keyboard.f9Key.wasPressedThisFrame)
        {
            Plugin.Log.LogInfo("Test sniff.");
            Dizziness.AddDose();
        }

        if (keyboard.f10Key.wasPressedThisFrame)
        {
            DropBottle();
        }
    }

    private static void DropBottle()
    {
        if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsHost)
        {
            Plugin.Log.LogInfo("F10 is host only.");
            return;
        }

        var player = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        if (player == null || PoppersRegistry.Prefab == null)
        {
            return;
        }

        // The bottle appears a metre ahead of the player at chest height.
        var place = player.transform.position + player.transform.forward + Vector3.up;
        var bottle = Object.Instantiate(PoppersRegistry.Prefab, place, Quaternion.identity);
        var item = bottle.GetComponent<PoppersItem>();
        item.SetScrapValue(Random.Range(PoppersRegistry.Item.minValue, PoppersRegistry.Item.maxValue + 1));
        bottle.GetComponent<NetworkObject>().Spawn();
        Plugin.Log.LogInfo($"Dropped a Poppers bottle worth {item.scrapValue}.");
    }
}
