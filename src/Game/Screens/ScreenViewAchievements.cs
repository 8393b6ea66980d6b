/*
 * Exposes the achievements screen's serialized exit button and scroll rect through read-only
 * properties; both fields are assigned in the Unity inspector rather than in code.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Localize;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using UnityEngine;
using UnityEngine.UI;
using Framework.Audio;
using Framework.IO.DocumentService;
using Framework.Strings;

namespace Game.Screens {
    public class ScreenViewAchievements : ScreenView {

        [SerializeField]
        ControlInput _exitButton;

        [SerializeField]
        ScrollRect _scroll;

        #region Metodes/Funcions GET/SET.

        /// <summary>
        /// Accessor pel ControlInput del botó de sortida.
        /// </summary>
        public ControlInput ExitButton {
            get { return _exitButton; }
        }

        /// <summary>
        /// Read-only access to the serialized ScrollRect.
        /// </summary>
        public ScrollRect Scroll {
            get { return _scroll; }
        }

        #endregion
    }
}
