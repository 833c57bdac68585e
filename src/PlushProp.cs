/*
 * Adds plush behaviour to PhysicsProp. Equipping plays the squeeze clip. A use press by the owning
 * holder triggers the carry-pose squeeze and replays the clip at one of seven pitches, never the
 * same one twice in a row.
 */
using UnityEngine;

namespace PlushPals;

internal sealed class PlushProp : PhysicsProp
{
    [SerializeField] private PlushCarryPose pose = null!;
    [SerializeField] private AudioSource spatialAudio = null!;
    [SerializeField] private AudioSource squeezeAudio = null!;
    private const int PitchSteps = 7;
    private int lastPitchStep = -1;

    internal void Initialize(PlushCarryPose carryPose, AudioSource itemAudio, AudioSource localAudio)
    {
        pose = carryPose;
        spatialAudio = itemAudio;
        squeezeAudio = localAudio;
    }

    public override void EquipItem()
    {
        base.EquipItem();
        // The holding owner hears the clip through the player's own item audio when it exists. In
        // every other case it plays on the plush's spatial source.
        if (playerHeldBy == null || squeezeAudio.clip == null) return;
        (playerHeldBy.IsOwner && playerHeldBy.itemAudio != null ? playerHeldBy.itemAudio : spatialAudio).PlayOneShot(squeezeAudio.clip);
    }

    public override void DiscardItem()
    {
        base.DiscardItem();
        if (fallTime < 1f) hasHitGround = false;
    }

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        // Only a button press counts, and only from the owning player while the plush is held and
        // not pocketed.
        if (!buttonDown || !IsOwner || !isHeld || isPocketed || playerHeldBy == null || !playerHeldBy.IsOwner) return;
        pose.Squeeze();
        if (squeezeAudio.clip == null) return;
        // After step 3, Random.Range(0, 6) gives 0 to 5, and values of 3 or more shift up one,
        // leaving 0, 1, 2, 4, 5 or 6.
        var eligibleSteps = PitchSteps - (lastPitchStep >= 0 ? 1 : 0);
        var step = Random.Range(0, eligibleSteps);
        if (lastPitchStep >= 0 && step >= lastPitchStep) step++;
        lastPitchStep = step;
        // Step / 6 spreads the steps evenly across 0.82 to 1.18, so step 3 gives pitch 1.0.
        squeezeAudio.pitch = Mathf.Lerp(0.82f, 1.18f, step / 6f);
        squeezeAudio.Play();
    }
}
