using UnityEngine;

/// <summary>
/// Char waterwave.
/// </summary>
public class CharWaterwave : MonoBehaviour
{
	/// <summary>
	/// The water wave.
	/// </summary>
	public Transform[] waterWave;
    public float height = 0.02f;

    /// <summary>
    /// Lates the update.
    /// </summary>
    private void LateUpdate ()
	{
        for (int i = 0; i < waterWave.Length; i++)
        {
            // One missing entry stops the loop, so later wakes are not moved this frame.
            if (!waterWave[i])
            {
                return;
            }
            Vector3 pos = waterWave[i].parent.transform.position;
            // Keeps each wake at a fixed water height under its parent's horizontal position.
            waterWave[i].position = new Vector3(pos.x, height, pos.z);
        }
    }
}
