/*
 * Placeable behaviour whose Awake and Update only call the base class and whose Init does nothing.
 */
using Framework.GUI;
using Game.Board;
using UnityEngine;

public class GeneticReserveBehaviour : PlaceableBehaviour
{
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Update()
    {
        base.Update();
    }

    public override void Init()
    {
    }
}
