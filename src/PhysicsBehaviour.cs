/*
 * Moves its object with simple per-frame physics: forces add into Acceleration, and each Update
 * integrates position and velocity from it, then clears it. The local y = 0 plane acts as a
 * bouncing floor.
 */
using UnityEngine;

public class PhysicsBehaviour: MonoBehaviour
{
    public Vector3 Velocity;
    public Vector3 Acceleration;

    public Vector3 Gravity = new Vector3(0.0f, -0.01f, 0.0f);
    public float BounceFactor = 1.0f;      // 1 is perfect elasticity.  NOTE: A value greater than 1 creates energy.

    public float AirFriction = 1.0f;

    private float _bounceTime = 0;

    private void Update()
    {
        transform.localPosition = transform.localPosition + Velocity * Time.deltaTime + 0.5f * Acceleration * Time.deltaTime * Time.deltaTime;
        Velocity += Acceleration * Time.deltaTime;
        Acceleration = Vector3.zero;
        // At the floor, velocity flips and scales once, then for 0.2 s any further floor contact
        // just zeroes vertical speed.
        if(transform.localPosition.y <= 0)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, 0, transform.localPosition.z);
            if(_bounceTime <= 0)
            {
                _bounceTime = 0.2f;
                this.Velocity.y = -this.Velocity.y;
                this.Velocity *= BounceFactor;
            }
            else
            {
                this.Velocity.y = 0;
            }
        }
        if(_bounceTime > 0)
        {
            _bounceTime -= Time.deltaTime;
        }
        // Forces added here drive the next frame's step: drag opposes velocity, and gravity acts
        // only above the floor.
        ApplyForce(-Velocity * AirFriction);
        if(transform.localPosition.y > 0)
        {
            ApplyForce(Gravity);
        }
    }

    public void ApplyForce(Vector3 force)
    {
        Acceleration += force;
    }
}
