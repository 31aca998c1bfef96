/*
 * Runs Unity physics queries (overlap, check and capsule cast) against the world-space shape of an
 * existing capsule, box or sphere collider, so callers can test that volume without moving the
 * collider or waiting for contact callbacks. Each method rebuilds the shape from the collider's
 * local center and size values, the transform's lossyScale and, for boxes, its rotation. It then
 * passes that shape to the matching Physics call with the given layer mask and trigger rule. The
 * capsule methods share GetCapsuleExtends for the offset to each end, and the box OverlapNonAlloc
 * also draws its box through DrawBox.
 */
using UnityEngine;

public static class ColliderExtensions
{
    public static Collider[] Overlap(this CapsuleCollider collider, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        // Radius is the collider radius times the smaller of the two lossyScale components
        // selected through LoopAround from direction + 1 and direction - 1. The two endpoints are
        // center plus and minus the axis offset, each mapped to world space by TransformPoint.
        var capsuleRadius = Mathf.Min(collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction + 1, 0, 2)], collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction - 1, 0, 2)]) * collider.radius;
        var capsuleMajorAxis = collider.GetCapsuleExtends(capsuleRadius);

        return Physics.OverlapCapsule(collider.transform.TransformPoint(collider.center + capsuleMajorAxis), collider.transform.TransformPoint(collider.center - capsuleMajorAxis), capsuleRadius, mask, triggerInteraction);
    }

    /// <summary>
    /// Same capsule as Overlap, but hits are written into the caller's buffer and the count is
    /// returned, capped at the buffer length, so a reused buffer avoids allocating on each call.
    /// </summary>
    public static int OverlapNonAlloc(this CapsuleCollider collider, Collider[] buffer, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var capsuleRadius = Mathf.Min(collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction + 1, 0, 2)], collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction - 1, 0, 2)]) * collider.radius;
        var capsuleMajorAxis = collider.GetCapsuleExtends(capsuleRadius);

        return Physics.OverlapCapsuleNonAlloc(collider.transform.TransformPoint(collider.center + capsuleMajorAxis), collider.transform.TransformPoint(collider.center - capsuleMajorAxis), capsuleRadius, buffer, mask, triggerInteraction);
    }

    /// <summary>
    /// True as soon as anything in the mask touches the capsule; the radius and endpoints are built
    /// the same way as in Overlap.
    /// </summary>
    public static bool Check(this CapsuleCollider collider, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var capsuleRadius = Mathf.Min(collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction + 1, 0, 2)], collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction - 1, 0, 2)]) * collider.radius;
        var capsuleMajorAxis = collider.GetCapsuleExtends(capsuleRadius);

        return Physics.CheckCapsule(collider.transform.TransformPoint(collider.center + capsuleMajorAxis), collider.transform.TransformPoint(collider.center - capsuleMajorAxis), capsuleRadius, mask, triggerInteraction);
    }

    public static bool Cast(this CapsuleCollider collider, Vector3 direction, float distance, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        // Unlike the other capsule queries, this radius takes the larger of the two selected scale
        // components. Under non-uniform scale the swept capsule is wider than the one Overlap or
        // Check tests, and the axis offset it passes to GetCapsuleExtends is shorter.
        var capsuleRadius = Mathf.Max(collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction + 1, 0, 2)], collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction - 1, 0, 2)]) * collider.radius;
        var capsuleMajorAxis = collider.GetCapsuleExtends(capsuleRadius);

        return Physics.CapsuleCast(collider.transform.TransformPoint(collider.center + capsuleMajorAxis), collider.transform.TransformPoint(collider.center - capsuleMajorAxis), capsuleRadius, direction, distance, mask, triggerInteraction);
    }

    public static RaycastHit[] CastAll(this CapsuleCollider collider, Vector3 direction, float distance, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        // Returns every hit along the sweep, not just the first one.
        var capsuleRadius = Mathf.Min(collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction + 1, 0, 2)], collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction - 1, 0, 2)]) * collider.radius;
        var capsuleMajorAxis = collider.GetCapsuleExtends(capsuleRadius);

        return Physics.CapsuleCastAll(collider.transform.TransformPoint(collider.center + capsuleMajorAxis), collider.transform.TransformPoint(collider.center - capsuleMajorAxis), capsuleRadius, direction, distance, mask, triggerInteraction);
    }

    public static int CastNonAlloc(this CapsuleCollider collider, RaycastHit[] buffer, Vector3 direction, float distance, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var capsuleRadius = Mathf.Min(collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction + 1, 0, 2)], collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction - 1, 0, 2)]) * collider.radius;
        var capsuleMajorAxis = collider.GetCapsuleExtends(capsuleRadius);

        // Physics.CapsuleCastNonAlloc takes the buffer after direction, which is why the order
        // differs from this method's own parameters.
        return Physics.CapsuleCastNonAlloc(collider.transform.TransformPoint(collider.center + capsuleMajorAxis), collider.transform.TransformPoint(collider.center - capsuleMajorAxis), capsuleRadius, direction, buffer, distance, mask, triggerInteraction);
    }

    /// <summary>
    /// Builds the local offset from center to each end sphere's center: half of (the height scaled
    /// by that axis's lossyScale minus two radii). Example: height 2, scale 1 and radius 0.5 give
    /// (2 - 1) * 0.5 = 0.5, so the ends sit at center ± 0.5. A height below twice the radius gives
    /// a negative offset, which only swaps the two ends.
    /// </summary>
    private static Vector3 GetCapsuleExtends(this CapsuleCollider collider, float capsuleRadius = -1f)
    {
        // -1 marks "no radius given", and the radius is then computed with the same Min rule as
        // Overlap; every caller here passes one.
        if (capsuleRadius == -1f)
        {
            capsuleRadius = Mathf.Min(collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction + 1, 0, 2)], collider.transform.lossyScale[IntExtensions.LoopAround(collider.direction - 1, 0, 2)]) * collider.radius;
        }
        // The vector starts at zero and the indexer sets only the component at direction (0 = x, 1
        // = y, 2 = z).
        return new Vector3() { [collider.direction] = (collider.transform.lossyScale[collider.direction] * collider.height - capsuleRadius * 2f) * 0.5f };
    }

    public static bool Check(this BoxCollider collider, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        // Physics box queries take half extents, so size times lossyScale is halved; the box
        // orientation comes from transform.rotation.
        return Physics.CheckBox(collider.transform.TransformPoint(collider.center), Vector3.Scale(collider.transform.lossyScale, collider.size) * 0.5F, collider.transform.rotation, mask, triggerInteraction);
    }

    public static Collider[] Overlap(this BoxCollider collider, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var realSize = Vector3.Scale(collider.transform.lossyScale, collider.size);

        return Physics.OverlapBox(collider.transform.TransformPoint(collider.center), realSize * 0.5F, collider.transform.rotation, mask, triggerInteraction);
    }

    public static int OverlapNonAlloc(this BoxCollider collider, Collider[] buffer, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var realSize = Vector3.Scale(collider.transform.lossyScale, collider.size);

        // Draws the query box as debug rays on every call, before the query runs.
        DrawBox(collider.transform.TransformPoint(collider.center), realSize * 0.5F, collider.transform.rotation);

        return Physics.OverlapBoxNonAlloc(collider.transform.TransformPoint(collider.center), realSize * 0.5F, buffer, collider.transform.rotation, mask, triggerInteraction);
    }

    /// <summary>
    /// Draws rays from the center along size and -size, and along each Multiply(axis, -1) variant
    /// and its negation, with one color per opposite pair. A duration of 0 keeps them for a single
    /// frame, and depthTest false draws them through geometry.
    /// </summary>
    private static void DrawBox(Vector3 point, Vector3 size, Quaternion rotation = default(Quaternion))
    {
        Debug.DrawRay(point, rotation * size, Color.red, 0f, false);
        Debug.DrawRay(point, rotation * -size, Color.red, 0f, false);

        Debug.DrawRay(point, rotation * size.Multiply(Axis.x, -1), Color.blue, 0f, false);
        Debug.DrawRay(point, rotation * -size.Multiply(Axis.x, -1), Color.blue, 0f, false);

        Debug.DrawRay(point, rotation * size.Multiply(Axis.y, -1), Color.green, 0f, false);
        Debug.DrawRay(point, rotation * -size.Multiply(Axis.y, -1), Color.green, 0f, false);

        Debug.DrawRay(point, rotation * size.Multiply(Axis.z, -1), Color.yellow, 0f, false);
        Debug.DrawRay(point, rotation * -size.Multiply(Axis.z, -1), Color.yellow, 0f, false);
    }

    public static Collider[] Overlap(this SphereCollider collider, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        // Radius is the collider radius scaled by lossyScale.HighestAxis(), so the query sphere
        // grows with the transform's scale.
        return Physics.OverlapSphere(collider.transform.TransformPoint(collider.center), collider.transform.lossyScale.HighestAxis() * collider.radius, mask, triggerInteraction);
    }

    public static int OverlapNonAlloc(this SphereCollider collider, Collider[] buffer, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        return Physics.OverlapSphereNonAlloc(collider.transform.TransformPoint(collider.center), collider.transform.lossyScale.HighestAxis() * collider.radius, buffer, mask, triggerInteraction);
    }

    public static bool Check(this SphereCollider collider, LayerMask mask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        return Physics.CheckSphere(collider.transform.TransformPoint(collider.center), collider.transform.lossyScale.HighestAxis() * collider.radius, mask, triggerInteraction);
    }
}
