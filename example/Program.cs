// The host's part: loads the plug-in as BepInEx does, then plays the game around it from commands on
// standard input, one a line. Arguments: an optional config folder (default BepInEx/config) and --client.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using LethalPoppers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

// Loads the plug-in through Chainloader, builds StandInGame as host or client, wakes a round and
// puts the plug-in's scrap in the player's hand, then runs one command per input line until
// standard input ends. Commands act on the bottle and the player directly, and only wait moves
// time, through FrameRunner. Status reads back what the plug-in left behind: the blended volume
// stack, the passes RenderStep recorded in the last frame, the ear audio, the mixer snapshot and
// HUDManager's camera shakes.
var client = args.Contains("--client");
// The first argument other than --client is the config folder, so the flag may come before or
// after it; a relative folder is resolved against the working directory.
Paths.ConfigPath = Path.GetFullPath(args.FirstOrDefault(arg => arg != "--client") ?? Path.Combine("BepInEx", "config"));
Chainloader.Load(typeof(Plugin));

// Without --client the local player is the host.
StandInGame.Build(!client);
StandInGame.WakeRound();
// The newest scrap entry is taken as the poppers item; Last throws if none was registered.
var poppers = LethalLib.Modules.Items.scrapItems.Last().item;
var bottle = StandInGame.SpawnInHand(poppers);
var player = StandInGame.Player;
Console.WriteLine($"You hold a {poppers.itemName} bottle worth {bottle.scrapValue}, as the {(client ? "client" : "host")}. "
    + "Commands: use, wait SECONDS, status, pocket, drop, grab, die, key F9, key F10, round.");

string? line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (words.FirstOrDefault()?.ToLowerInvariant())
    {
        case null:
            break;
        // The bottle is used only while this player holds it and it is out of the pocket, and a
        // use during the cooldown does nothing.
        case "use" when bottle.playerHeldBy == player && !bottle.isPocketed:
            bottle.UseItemOnClient();
            Console.WriteLine($"You use the bottle (sniffing: {player.activatingItem}).");
            break;
        case "use":
            Console.WriteLine("Nothing in your hand to use.");
            break;
        // The invariant culture lets 0.5 parse in any locale; a missing or malformed number falls
        // through to Unknown command.
        case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
            FrameRunner.Run(seconds);
            Status();
            break;
        case "status":
            Status();
            break;
        case "pocket":
            bottle.PocketItem();
            Console.WriteLine("The bottle goes into your inventory.");
            break;
        case "drop":
            bottle.DiscardItem();
            Console.WriteLine("The bottle drops to the floor.");
            break;
        case "grab":
            StandInGame.Grab(bottle);
            Console.WriteLine("The bottle is in your hand.");
            break;
        case "die":
            // Nothing in this loop clears the flag again, not even round.
            player.isPlayerDead = true;
            Console.WriteLine("You die.");
            break;
        case "key" when words.Length == 2 && (words[1].ToUpperInvariant() == "F9" || words[1].ToUpperInvariant() == "F10"):
            (words[1].ToUpperInvariant() == "F9" ? Keyboard.current.f9Key : Keyboard.current.f10Key).Press();
            Console.WriteLine($"{words[1].ToUpperInvariant()} is pressed for the next frame.");
            break;
        case "round":
            // Only StartOfRound is replaced; the bottle and the player keep their state.
            StandInGame.WakeRound();
            Console.WriteLine("A new round starts.");
            break;
        default:
            Console.WriteLine($"Unknown command '{line}'.");
            break;
    }
}

void Status()
{
    var stack = VolumeManager.instance.stack;
    var animation = player.playerBodyAnimator.GetBool(Animator.StringToHash("useTZPItem"));
    // Death is checked first, and a bottle that nobody holds counts as being on the floor.
    var holds = player.isPlayerDead ? "nothing, you are dead"
        : bottle.playerHeldBy != player ? "nothing, the bottle is on the floor"
        : bottle.isPocketed ? "the bottle in your inventory" : "the bottle in your hand";
    Console.WriteLine($"[{Time.time:0.00} s] You hold {holds}; sniffing {player.activatingItem}, useTZPItem {animation}.");

    var dof = stack.GetComponent<DepthOfField>();
    var distance = dof.focusMode.value == DepthOfFieldMode.Manual ? $"{dof.farFocusStart.value:0.0}-{dof.farFocusEnd.value:0.0} m" : "off";
    Console.WriteLine($"  Screen: blur {stack.GetComponent<PoppersBlur>().Strength.value:0.00}, double image {stack.GetComponent<PoppersShake>().Strength.value:0.00}, "
        + $"sway {stack.GetComponent<PoppersHeadShake>().Strength.value:0.00}, vignette {stack.GetComponent<PoppersVignette>().Strength.value:0.00}; "
        + $"distance blur {distance}, fringing {stack.GetComponent<ChromaticAberration>().intensity.value:0.00}, lens {stack.GetComponent<LensDistortion>().intensity.value:0.00}.");

    // A draw without values was a plain copy; float values print with three decimals.
    var draws = RenderStep.lastFrame.draws.Select(draw => draw.Values == null ? $"{draw.Pass} (copy)"
        : $"{draw.Pass} ({string.Join(", ", draw.Values.Select(value => value.Value is float number ? $"{value.Key} {number:0.000}" : $"{value.Key} {value.Value}"))})");
    Console.WriteLine($"  Passes drawn: {(draws.Any() ? string.Join("; ", draws) : "none")}.");

    var ears = Resources.FindObjectsOfTypeAll<AudioSource>().Where(source => source.gameObject.name == "PoppersEarFx")
        .Select(source => $"{source.clip.name} {source.volume:0.00} {(source.isPlaying ? "playing" : "stopped")}");
    var shakes = HUDManager.Instance.shakes;
    Console.WriteLine($"  Ears: {(ears.Any() ? string.Join(", ", ears) : "quiet")}; mixer snapshot {SoundManager.Instance.currentMixerSnapshotID}; "
        + $"camera shakes {shakes.Count}{(shakes.Count > 0 ? $", last {shakes.Last()}" : "")}.");
}
