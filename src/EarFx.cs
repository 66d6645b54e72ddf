/*
 * Plays a looping ringing sound and muffles world audio while the player is dizzy. Apply creates a
 * host object under SoundManager the first time it is needed, with two looping 2D sources. It then
 * eases their volumes by strength and the chosen mode, and switches the diagetic mixer to the
 * ghost-girl snapshot once strength passes a threshold. While muffled, RedirectSnapshot, called
 * from the Harmony prefix, turns the game's requests for snapshot 0 into requests for the
 * ghost-girl snapshot. Teardown releases the snapshot and stops both sources but keeps them for
 * reuse.
 */
using UnityEngine;

namespace LethalPoppers;

internal static class EarFx
{
    private const int GhostGirlSnapshot = 1;
    /// <summary>
    /// Hysteresis: the muffle turns on above 0.15 and stays on until level drops to 0.05, so a
    /// level hovering near one threshold does not toggle it.
    /// </summary>
    private const float MuffleOn = 0.15f;
    private const float MuffleOff = 0.05f;

    private static bool muffled;
    private static GameObject? host;
    private static AudioSource? ghostLoop;
    private static AudioSource? earsRinging;
    private static AudioClip? fallbackTone;

    internal static void Apply(float level, float dt)
    {
        var sound = SoundManager.Instance;
        if (sound == null)
        {
            return;
        }

        // Unity's null check is also true once the host has been destroyed along with its parent,
        // so the sources are then rebuilt.
        if (host == null)
        {
            CreateSources(sound);
        }

        // Example: volume 0.8 × level 0.5 = 0.4. GhostGirl feeds only ghostLoop, EarsRinging feeds
        // only earsRinging, and Both feeds both.
        var volume = Plugin.RingingVolume.Value * level;
        var mode = Plugin.RingingSound.Value;
        Drive(ghostLoop, mode != RingingSoundMode.EarsRinging ? volume : 0f, dt);
        Drive(earsRinging, mode != RingingSoundMode.GhostGirl ? volume : 0f, dt);
        UpdateMuffle(sound, level);
    }

    internal static void Teardown()
    {
        Release(SoundManager.Instance);
        Silence(ghostLoop);
        Silence(earsRinging);
    }

    // Called from SoundManager.SetDiageticMixerSnapshot's prefix: while muffled, a request to go
    // back to the normal snapshot is turned into the ghost girl's one so the muffle stays on.
    internal static void RedirectSnapshot(ref int snapshotID)
    {
        if (!muffled || snapshotID != 0)
        {
            return;
        }

        var player = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        if (player == null || player.isPlayerDead)
        {
            return;
        }

        snapshotID = GhostGirlSnapshot;
    }

    private static void UpdateMuffle(SoundManager sound, float level)
    {
        var want = Plugin.MuffleWorldAudio.Value && level > (muffled ? MuffleOff : MuffleOn);
        if (want == muffled)
        {
            return;
        }

        if (!want)
        {
            Release(sound);
            return;
        }

        // Leave the snapshot alone while the game's own ear ringing is running.
        if (sound.earsRingingTimer > 0f)
        {
            return;
        }

        muffled = true;
        // muffled is set even if another snapshot is active. The redirect then stops later
        // requests for snapshot 0 from clearing it.
        if (sound.currentMixerSnapshotID == 0)
        {
            sound.SetDiageticMixerSnapshot(GhostGirlSnapshot, 0.5f);
        }
    }

    private static void Release(SoundManager? sound)
    {
        if (!muffled)
        {
            return;
        }

        muffled = false;
        // The snapshot is reverted only if it is still the ghost one, so a snapshot set by the
        // game since then is kept.
        if (sound != null && sound.currentMixerSnapshotID == GhostGirlSnapshot)
        {
            sound.SetDiageticMixerSnapshot(0, 2f);
        }
    }

    private static void Drive(AudioSource? source, float target, float dt)
    {
        if (source == null || source.clip == null)
        {
            return;
        }

        // Each frame moves the volume about 3·dt of the way; at 60 fps that is 5%. The source is
        // stopped only below 0.01, so the fade-out can be heard.
        source.volume = Mathf.Lerp(source.volume, target, 3f * dt);
        if (target > 0f && !source.isPlaying)
        {
            source.Play();
        }
        else if (target <= 0f && source.isPlaying && source.volume < 0.01f)
        {
            source.Stop();
        }
    }

    private static void Silence(AudioSource? source)
    {
        if (source == null)
        {
            return;
        }

        source.Stop();
        source.volume = 0f;
    }

    private static void CreateSources(SoundManager sound)
    {
        host = new GameObject("PoppersEarFx");
        host.transform.SetParent(sound.transform, false);

        var ghostSource = FindGhostGirlLoop();
        if (ghostSource == null)
        {
            Plugin.Log.LogWarning("Could not find the ghost girl's loop; using the ear-ringing sound instead.");
        }

        var earsSource = sound.ringingEarsAudio;
        // If the ghost loop is missing, the ear-ringing source is used, and the reverse. If both
        // are missing, CreateSource falls back to the generated tone.
        var ghostOriginal = ghostSource != null ? ghostSource : earsSource;
        var earsOriginal = earsSource != null && earsSource.clip != null ? earsSource : ghostSource;

        ghostLoop = CreateSource(ghostOriginal);
        earsRinging = CreateSource(earsOriginal);
        Plugin.Log.LogInfo($"Ringing sounds: ghost girl '{Describe(ghostLoop)}', ears ringing '{Describe(earsRinging)}'.");
    }

    private static AudioSource CreateSource(AudioSource? original)
    {
        // Only the clip and mixer group are copied from the game's source; playback runs on this
        // mod's own component.
        var source = host!.AddComponent<AudioSource>();
        source.clip = original != null && original.clip != null ? original.clip : FallbackTone();
        source.outputAudioMixerGroup = original != null ? original.outputAudioMixerGroup : null;
        source.loop = true;
        source.playOnAwake = false;
        source.spatialBlend = 0f;
        source.dopplerLevel = 0f;
        source.bypassReverbZones = true;
        source.volume = 0f;
        return source;
    }

    private static string Describe(AudioSource? source)
    {
        return source == null || source.clip == null
            ? "none"
            : $"{source.clip.name}' via '{(source.outputAudioMixerGroup != null ? source.outputAudioMixerGroup.name : "no mixer group")}";
    }

    private static AudioSource? FindGhostGirlLoop()
    {
        // Look through every moon's enemy lists first, then any loaded DressGirlAI at all.
        var start = StartOfRound.Instance;
        if (start != null && start.levels != null)
        {
            foreach (var level in start.levels)
            {
                if (level == null)
                {
                    continue;
                }

                var loop = Search(level.Enemies) ?? Search(level.OutsideEnemies) ?? Search(level.DaytimeEnemies);
                if (loop != null)
                {
                    return loop;
                }
            }
        }

        // FindObjectsOfTypeAll also returns inactive objects and loaded assets, not only objects
        // in the scene.
        var instances = Resources.FindObjectsOfTypeAll<DressGirlAI>();
        for (var i = 0; i < instances.Length; i++)
        {
            if (instances[i] != null && instances[i].heartbeatMusic != null && instances[i].heartbeatMusic.clip != null)
            {
                return instances[i].heartbeatMusic;
            }
        }

        return null;
    }

    private static AudioSource? Search(System.Collections.Generic.List<SpawnableEnemyWithRarity>? enemies)
    {
        if (enemies == null)
        {
            return null;
        }

        foreach (var entry in enemies)
        {
            if (entry == null || entry.enemyType == null || entry.enemyType.enemyPrefab == null)
            {
                continue;
            }

            // Passing true also searches inactive children of the prefab.
            var ai = entry.enemyType.enemyPrefab.GetComponentInChildren<DressGirlAI>(true);
            if (ai != null && ai.heartbeatMusic != null && ai.heartbeatMusic.clip != null)
            {
                return ai.heartbeatMusic;
            }
        }

        return null;
    }

    private static AudioClip FallbackTone()
    {
        if (fallbackTone != null)
        {
            return fallbackTone;
        }

        // The tone is 2 s mono, 88,200 samples. Two sines 50 Hz apart beat 50 times a second. The
        // swell is 0.75 at both t = 0 and t = 2, so the loop seam matches. The peak is 0.12 × 2 =
        // 0.24.
        const int SampleRate = 44100;
        var samples = new float[SampleRate * 2];
        for (var i = 0; i < samples.Length; i++)
        {
            var time = (float)i / SampleRate;
            var swell = 0.75f + 0.25f * Mathf.Sin(Mathf.PI * time);
            samples[i] = 0.12f * swell * (Mathf.Sin(2f * Mathf.PI * 5200f * time) + Mathf.Sin(2f * Mathf.PI * 5250f * time));
        }

        // The tone is built once and cached. The flag keeps it alive through unused-asset sweeps.
        fallbackTone = AudioClip.Create("PoppersRinging", samples.Length, 1, SampleRate, false);
        fallbackTone.SetData(samples, 0);
        fallbackTone.hideFlags |= HideFlags.DontUnloadUnusedAsset;
        return fallbackTone;
    }
}

internal enum RingingSoundMode
{
    GhostGirl,
    EarsRinging,
    Both,
}
