/*
 * Each frame, placed by DefaultExecutionOrder(10) after default-order scripts, this poses a held
 * plush's model just above the holder's hand anchor and turns it horizontally toward the holder's
 * camera. It also plays a short squash-and-stretch when squeezed. Squeeze only records where that
 * animation starts, and LateUpdate advances it. When the item is dropped, pocketed or loses its
 * holder, the model's local pose and scale are restored once and the squeeze state is reset.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace PlushPals;

[DefaultExecutionOrder(10)]
internal sealed class PlushCarryPose : MonoBehaviour
{
    [SerializeField] private PhysicsProp prop = null!;
    [SerializeField] private Transform visual = null!;
    [SerializeField] private Vector3 restScale;
    private bool wasCarried;
    /// <summary>
    /// PalmClearance lifts the model 0.045 above the anchor, and ForwardClearance moves it 0.08
    /// back along the facing direction, away from the camera.
    /// </summary>
    private const float PalmClearance = 0.045f, ForwardClearance = 0.08f;
    private const float SqueezeAttack = 0.045f, SqueezeRelease = 0.17f;
    private static readonly Vector3 SqueezedScale = new Vector3(0.91f, 0.94f, 1.04f);
    private float squeezeAmount;
    private float squeezeStart;
    /// <summary>
    /// Starting at the full 0.215 duration marks the animation as idle, so the scale is left alone
    /// until Squeeze is called.
    /// </summary>
    private float squeezeTime = SqueezeAttack + SqueezeRelease;

    internal void Initialize(PhysicsProp item, Transform model)
    {
        prop = item;
        visual = model;
        restScale = model.localScale;
    }

    internal void Squeeze()
    {
        // Starting from the current amount lets a squeeze during a running animation continue from
        // the present scale instead of snapping back to rest.
        squeezeStart = squeezeAmount;
        squeezeTime = 0f;
    }

    private void LateUpdate()
    {
        var carrier = prop.parentObject;
        var player = prop.playerHeldBy;
        if (!prop.isHeld || prop.isPocketed || carrier == null || player == null)
        {
            // The reset runs only on the first frame after carrying ends, so the visual is not
            // rewritten on every frame while it is on the ground.
            if (wasCarried)
            {
                visual.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
                visual.localScale = restScale;
            }

            wasCarried = false;
            squeezeTime = SqueezeAttack + SqueezeRelease;
            squeezeAmount = 0f;
            return;
        }

        var head = player.gameplayCamera != null ? player.gameplayCamera.transform : player.transform;
        // Turn the plush to face the viewer.
        var facing = Vector3.ProjectOnPlane(head.position - carrier.position, Vector3.up);
        // With the camera almost straight above the anchor, the flattened direction is near zero
        // and LookRotation has no usable direction, so the direction opposite the player's forward
        // is used.
        if (facing.sqrMagnitude < 0.0001f) facing = -player.transform.forward;
        var orientation = Quaternion.LookRotation(facing, Vector3.up);
        var target = carrier.position + Vector3.up * PalmClearance - orientation * Vector3.forward * ForwardClearance;
        visual.SetPositionAndRotation(target, orientation);
        if (squeezeTime < SqueezeAttack + SqueezeRelease)
        {
            squeezeTime += Time.deltaTime;
            // Over the first 0.045 s the amount rises from its start to 1, then SmoothStep eases
            // it back to 0 over 0.17 s. At squeezeTime 0.13, (0.13 - 0.045) / 0.17 = 0.5 gives
            // amount 0.5, so the scale is restScale times (0.955, 0.97, 1.02).
            squeezeAmount = squeezeTime < SqueezeAttack
                ? Mathf.Lerp(squeezeStart, 1f, squeezeTime / SqueezeAttack)
                : 1f - Mathf.SmoothStep(0f, 1f, (squeezeTime - SqueezeAttack) / SqueezeRelease);
            visual.localScale = Vector3.Scale(restScale, Vector3.Lerp(Vector3.one, SqueezedScale, squeezeAmount));
        }
        wasCarried = true;
    }
}
