/*
 * A Unity component that holds an archetype database and a jungle zoo board as public fields, with
 * empty Start and Update methods.
 */
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using UnityEngine;


#region DOCUMENT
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
