using UnityEngine;

namespace LethalPoppers;

internal static class SniffSound
{
    internal static AudioClip? Clip { get; private set; }

    internal static void Build()
    {
        if (Clip != null)
        {
            return;
        }

        // The sniff is 0.45 s of noise, smoothed so that it sounds breathy rather than hissing. The
        // envelope rises sharply, holds and tails off, so the sound is over well before the dose lands
        // at 0.7 s.
        const int SampleRate = 44100;
        const float Length = 0.45f;
        var samples = new float[(int)(SampleRate * Length)];
        var random = new System.Random(1);
        var smoothed = 0f;
        for (var i = 0; i < samples.Length; i++)
        {
            var time = (float)i / SampleRate;
            var envelope = Mathf.Min(1f, time / 0.04f) * Mathf.Min(1f, (Length - time) / 0.2f);
            smoothed += 0.3f * ((float)random.NextDouble() * 2f - 1f - smoothed);
            samples[i] = 0.6f * envelope * smoothed;
        }

        Clip = AudioClip.Create("PoppersSniff", samples.Length, 1, SampleRate, false);
        Clip.SetData(samples, 0);
        Clip.hideFlags |= HideFlags.DontUnloadUnusedAsset;
    }
}
