/*
 * Placeable behaviour whose Awake sets a static flag, shared by every instance, recording that one
 * has been created.
 */
using UnityEngine;

public class AdministrativeCenterBehaviour : PlaceableBehaviour
{
    public static bool IsAdministrativeCenterCreated = false;

    protected override void Awake()
    {
        base.Awake();
        IsAdministrativeCenterCreated = true;
        
    }

    protected override void Update()
    {
        base.Update();
    }

    public override void Init()
    {
    }
}
