/*
 * Drives a creature that follows one assigned player and plays random clips from its sound pool at
 * configurable intervals. The spawner sets the target through a client RPC, and each AI interval
 * then re-paths toward that player while they are alive. Update counts down between clips only
 * while nothing is playing.
 */
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.AI;
using Unity.Netcode;

namespace VerityMod;

public class VerityEnemyScript : EnemyAI
{
    /// <summary>
    /// Seconds until the first clip; it counts down only while the voice is silent, so a clip's
    /// length doesn't eat into the pause.
    /// </summary>
    private float soundTimer = 1.5f;
    public AudioClip[] annoyingSounds;

    public override void Start()
    {
        base.Start();
        enemyType.canDie = false;

        if (creatureVoice != null)
        {
            // Fully 3D sound with a 2-unit near distance and a 25-unit far distance.
            creatureVoice.spatialBlend = 1.0f;
            // Громкость берется из конфига ConfigSoundVolume
            creatureVoice.volume = Mathf.Clamp01(Plugin.ConfigSoundVolume.Value); 
            creatureVoice.minDistance = 2.0f;    
            creatureVoice.maxDistance = 25.0f;   
        }
    }

    [ClientRpc]
    public void SetTargetClientRpc(ulong clientId)
    {
        // Matches the client id against each player script; if none matches, the target stays as
        // it was.
        foreach (var player in StartOfRound.Instance.allPlayerScripts)
        {
            if (player.playerClientId == clientId)
            {
                targetPlayer = player;
                break;
            }
        }
    }

    public override void DoAIInterval()
    {
        base.DoAIInterval();

        if (targetPlayer != null && !targetPlayer.isPlayerDead)
        {
            SetDestinationToPosition(targetPlayer.transform.position, true);
        }
    }

    public override void Update()
    {
        base.Update();

        if (creatureVoice != null && !creatureVoice.isPlaying)
        {
            // Случайная пауза между звуками настраивается через конфиги
            soundTimer -= Time.deltaTime;
            if (soundTimer <= 0f)
            {
                // The next pause is drawn before playing, and it starts counting once this clip
                // ends.
                soundTimer = UnityEngine.Random.Range(Plugin.ConfigMinDelay.Value, Plugin.ConfigMaxDelay.Value);
                PlayAnnoyingSound();
            }
        }
    }

    private void PlayAnnoyingSound()
    {
        if (annoyingSounds != null && annoyingSounds.Length > 0 && creatureVoice != null)
        {
            AudioClip randomSound = annoyingSounds[UnityEngine.Random.Range(0, annoyingSounds.Length)];
            creatureVoice.clip = randomSound;
            creatureVoice.Play();

            // Also raises a game noise of range 25 at this position, matching the audio's far
            // distance.
            RoundManager.Instance.PlayAudibleNoise(transform.position, 25f, 0.8f, 0, false, 0);
        }
    }

    /// <summary>
    /// Overridden with an empty body, so touching a player runs no contact logic.
    /// </summary>
    public override void OnCollideWithPlayer(Collider other) { }
}
