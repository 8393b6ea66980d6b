using Framework.Core.Command;
using Framework.Core.Task;
using Framework.IO.DocumentService;
using Framework.Security;
using Framework.Utils.Patterns;
using Framework.UI;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using UnityEngine;

using Framework.Generics;
using Framework.IO.File;

#region DOCUMENT
/// <summary>
/// Simulation harness that only builds an archetype database and a jungle zoo board when the
/// component is created.
/// </summary>
public class TestMonoBehaviour: MonoBehaviour
{
    public ArchetypeDatabase ArchetipeDB = new ArchetypeDatabase();
    public ZooBoard ZooBoard = new ZooBoard(BiomaType.Jungle);

    private void Start()
    {
    }

    private void Update()
    {
    }
}
#endregion // DOCUMENT
