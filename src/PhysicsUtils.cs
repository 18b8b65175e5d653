/*
 * Applies one step of a damped spring force to a velocity and returns the new velocity scaled by
 * damping.
 */
using UnityEngine;

public static class PhysicsUtils
{
    public static float SpringSimple(float distance, float velocity, float springForce, float damping, float mass)
    {
        float acc = -springForce * distance - damping * velocity;
        velocity += acc / mass;
        return velocity * damping;
    }
}
