/*
 * Describes a character archetype: its role, how many instances may exist, and when it unlocks,
 * given as an UnlockWhen value paired with a building id. GetArchetypeKind reports Character, so
 * GetURL yields Character/<id>.
 */
using System.Collections.Generic;
using UnityEngine;
using Framework.Utils;
using Game.Docs.Shared.Archetypes;

namespace Game.Docs.Shared.Archetypes
{
    public class CharacterArchetype : Archetype
    {
        #region Archetype Specific Properties

        [SerializeField]
        const string k_CharacterKind = "Character";

        [SerializeField]
        eCharacterRole _role;
        public eCharacterRole Role { get { return _role; } set { _role = value; } }

        [SerializeField]
        int _maxInstances;
        public int MaxInstances { get { return _maxInstances; } set { _maxInstances = value; } }

        /// <summary>
        /// The unlock rule and its building id are stored side by side with separate setters;
        /// nothing here keeps the two consistent.
        /// </summary>
        [SerializeField]
        UnlockWhen _unlockWhen;
        [SerializeField]
        string _unlockWhenbuildingId;
        public UnlockWhen UnlockWhen { get { return _unlockWhen; } set { _unlockWhen = value; } }
        public string UnlockWhenbuildingId { get { return _unlockWhenbuildingId; } set { _unlockWhenbuildingId = value; } }

        [SerializeField]
        bool _isPersonnel;
        #endregion
        #region Transition from server
        ///To support transition to the new json file stucture from the web. They come with the claims/archetypes prefix. 
        public override string GetArchetypeKind()
        {
            return k_CharacterKind;
        }
        #endregion
        #region ITaggable
        /// <summary>
        /// Returns false for every tag list, so characters are never picked by tag matching.
        /// </summary>
        public override bool TagMatch(List<string> tags)
        {
            return false;
        }
        #endregion
    }
}
