/*
 * Exposes exit, load-save and reset-profile controls, four numbered cheat buttons, and a mission
 * control pair, all serialized and read-only.
 */
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewCheats : Framework.GUI.ScreenView
    {
        [SerializeField]    private ControlInput _exitButton;
        /// <summary>
        /// Two property names differ from their fields: _cheat1Button is exposed as
        /// TutorialOnOffButton and _cheat2Button as LevelUpButton. The inspector shows the field
        /// names, so match on those when wiring.
        /// </summary>
        [SerializeField]    private ControlInput _cheat1Button;
        [SerializeField]    private ControlInput _cheat2Button;
        [SerializeField]    private ControlInput _cheat3Button;
        [SerializeField]    private ControlInput _cheat4Button;
        [SerializeField]    private ControlInput _missionCheatButton;
        [SerializeField]    private ControlInput _loadSaveButton;
        [SerializeField]	private ControlInput _resetProfileButton;
        /// <summary>
        /// Typed as ControlInput, not InputField, despite its name, so text entry must come from
        /// the referenced control itself.
        /// </summary>
        [SerializeField]	private ControlInput _missionCheatInputField;



        public ControlInput ExitButton { get { return _exitButton; } }
        public ControlInput TutorialOnOffButton { get { return _cheat1Button; } }
        public ControlInput LevelUpButton { get { return _cheat2Button; } }
        public ControlInput Cheat3Button { get { return _cheat3Button; } }
        public ControlInput Cheat4Button { get { return _cheat4Button; } }
        public ControlInput LoadSaveButton { get { return _loadSaveButton; } }
        public ControlInput ResetProfileButton { get { return _resetProfileButton; } }
        public ControlInput MissionCheatInputField { get { return _missionCheatInputField; } }
        public ControlInput MissionCheatButton { get { return _missionCheatButton; } }
      
    }
}
