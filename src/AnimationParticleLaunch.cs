using UnityEngine;

/// <summary>
/// Animation particle launch.
/// </summary>
public class AnimationParticleLaunch : MonoBehaviour
{
	/// <summary>
	/// The particle launch.
	/// </summary>
	public ParticleSystem _ParticleLaunch;

	/// <summary>
	/// Launchs the particle.
	/// </summary>
	public void LaunchParticle() {
		// Called from an animation event, so the name must match the event in the clip.
		_ParticleLaunch.Play();
	}
}
