/*
 * Every frame forces the object's scale to one and snaps it to a fixed local offset and rotation,
 * with one pair for aquatic animals and another for the rest. It also zeroes its first child's
 * local position so the model sits centered under it.
 */
using UnityEngine;
using Game.Docs.Shared.Archetypes;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
#pragma warning disable 109

/// <summary>
/// Recolocar el modelo para que caiga en su area;
/// </summary>
public class CenterPosition : MonoBehaviour
{
    private AnimalArchetype _animalArq;
    public AnimalArchetype AnimalArqu
    {
        get { return _animalArq; }
        set { _animalArq = value; }
    }


    private AnimIdle _animalIdle;

    public AnimIdle AnimalIdle
    {
        get { return _animalIdle; }
        set { _animalIdle = value; }
    }

    private bool setup;

    void OnEnable()
    {
        setup = false;
    }

    void Update()
    {
        if (gameObject.transform.localScale != Vector3.one)
            gameObject.transform.localScale = new Vector3(1, 1, 1);

        Vector3 positionAdd = new Vector3(0f, 0f, 0.3f);

        // AnimalIdle must be assigned before the first Update; the aquatic flag picks a z offset
        // of 1.2 instead of 0.3.
        if (_animalIdle.isAcuatic)
        {
            positionAdd = new Vector3(0f, 0f, 1.2f);
        }

        gameObject.transform.localPosition = new Vector3(0f, 0f, positionAdd.z);

        if (!_animalIdle.isAcuatic)
        {
            gameObject.transform.localEulerAngles = new Vector3(0f, 270f, 270f);
        }
        else
        {
            gameObject.transform.localEulerAngles = new Vector3(339.971f, 85f, 0f);
        }

        // Needs at least one child; cancelling that child's offset leaves the parent's placement
        // alone to decide where the model appears.
        gameObject.transform.GetChild(0).transform.localPosition = new Vector3(0f, 0f, 0f);//remove position of center
    }
}
