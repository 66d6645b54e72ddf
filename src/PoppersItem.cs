/*
 * Runs a timed sniff on a held bottle item. A button press in ItemActivate starts or restarts the
 * sniff and plays its sound. For the local holder, it also sets the using flag and the body
 * animation. Update then advances a timer that applies one dose at 0.7 seconds and ends the sniff
 * at 1.1 seconds. Dropping, pocketing, destroying, a change of holder or the holder's death ends
 * it early through EndSniff, which undoes the local holder's flag and animation. A sniffTime of -1
 * means no sniff is running.
 */
using System;
using GameNetcodeStuff;
using UnityEngine;

namespace LethalPoppers
{
    public class PoppersItem : GrabbableObject
    {
        /// <summary>
        /// Hashed once, so SetBool does not hash the string each time a sniff starts or ends.
        /// </summary>
        private static readonly int UseTZPItem = Animator.StringToHash("useTZPItem");
        private float sniffTime = -1f;
        private const float DoseTime = 0.7f;
        private const float SniffLength = 1.1f;
        private PlayerControllerB sniffer;
        private bool dosed;
        private bool Sniffing => sniffTime >= 0f;

        public override void Start()
        {
            base.Start();
            if (Plugin.EnableTestHotkey.Value)
            {
                Plugin.Log.LogInfo($"A Poppers bottle spawned at {transform.position}.");
            }
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            // Only the press starts a sniff. The release call returns after the base handling.
            if (!buttonDown)
            {
                return;
            }
            try
            {
                // A press during a running sniff ends it first. The timer then restarts at zero
                // and dosed is cleared, so the new sniff can dose again.
                if (Sniffing)
                {
                    EndSniff();
                }
                sniffer = playerHeldBy;
                sniffTime = 0f;
                dosed = false;
                AudioSource source = GetComponent<AudioSource>();
                AudioClip clip = SniffSound.Clip;
                if (source != null && clip != null)
                {
                    source.PlayOneShot(clip);
                    WalkieTalkie.TransmitOneShotAudio(source, clip, 1f);
                }
                // Only the local player's flag and animator are changed. Other clients just run
                // the timer and play the sound.
                if (IsLocal(sniffer))
                {
                    sniffer.activatingItem = true;
                    sniffer.playerBodyAnimator.SetBool(UseTZPItem, true);
                }
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Sniff failed: {exception}");
            }
        }

        public override void Update()
        {
            base.Update();
            if (!Sniffing)
            {
                return;
            }
            try
            {
                // The sniff is cut short if the holder changed, the bottle was pocketed or the
                // holder died. No dose is given if 0.7 s had not yet passed.
                if (sniffer == null || playerHeldBy != sniffer || isPocketed || sniffer.isPlayerDead)
                {
                    EndSniff();
                    return;
                }
                sniffTime += Time.deltaTime;
                // dosed limits the dose to once per sniff. Example: with 0.3 s frames the timer
                // reaches 0.9 on the third frame and doses there, then ends on the fourth at 1.2.
                if (!dosed && sniffTime >= DoseTime)
                {
                    dosed = true;
                    if (IsLocal(sniffer))
                    {
                        Dizziness.AddDose();
                    }
                }
                if (sniffTime >= SniffLength)
                {
                    EndSniff();
                }
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Sniff update failed: {exception}");
                // Resetting to -1 stops Update from running the sniff again after an error.
                sniffTime = -1f;
            }
        }

        public override void DiscardItem()
        {
            SafeEndSniff();
            base.DiscardItem();
        }

        public override void PocketItem()
        {
            SafeEndSniff();
            base.PocketItem();
        }

        public override void OnDestroy()
        {
            SafeEndSniff();
            base.OnDestroy();
        }

        /// <summary>
        /// Does nothing when no sniff is running. Errors are logged and the timer is cleared, so
        /// the base call that follows still runs.
        /// </summary>
        private void SafeEndSniff()
        {
            if (!Sniffing)
            {
                return;
            }
            try
            {
                EndSniff();
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Ending sniff failed: {exception}");
                sniffTime = -1f;
            }
        }

        private void EndSniff()
        {
            // sniffer and the timer are cleared before the animator calls, so the sniff counts as
            // ended even if those calls throw.
            PlayerControllerB released = sniffer;
            sniffer = null;
            sniffTime = -1f;
            if (IsLocal(released))
            {
                released.activatingItem = false;
                released.playerBodyAnimator.SetBool(UseTZPItem, false);
            }
        }

        private static bool IsLocal(PlayerControllerB player)
        {
            // False for a null player and while the network manager does not exist.
            return player != null && GameNetworkManager.Instance != null && player == GameNetworkManager.Instance.localPlayerController;
        }
    }
}
