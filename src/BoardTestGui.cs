/*
 * Declares a scene-wide singleton component whose Start and Update methods are both empty, so it
 * does no work each frame.
 */
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Framework.Containers;
using UnityEngine;
using UnityEngine.UI;
using Game.Board;
using Game.Screens;
using Game.Board.People;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;

public class BoardTestGui : Singleton<BoardTestGui>
{

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
