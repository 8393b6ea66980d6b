/*
 * Serves as the abstract base for game entity definitions stored as documents, holding the
 * serialized identity (name, id, asset bundle, asset name) and the unlock and store flags common
 * to every kind. Subclasses override GetArchetypeKind so that GetURL builds a kind-prefixed
 * address, and override GetAssociatedInstanceType to name the runtime instance type that goes with
 * them.
 */
using UnityEngine;
using Framework.Utils;
using Framework.IO.DocumentService;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Game.Docs.Shared.Archetypes
{
    /// <summary>
    /// Base class for all sort of Game Archetypes/Entities
    /// </summary>
    public abstract partial class Archetype : Document, ITaggable
    {
        #region ITaggable
        /// <summary>
        /// Abstract, so every concrete subclass must supply its own matching rule; several of them
        /// simply return false.
        /// </summary>
        public abstract bool TagMatch(List<string> tags);
        #endregion
        #region Archetype Properties
        /// <summary>
        /// Private with SerializeField so Unity stores them while callers go through the
        /// properties; all four start as empty strings rather than null.
        /// </summary>
        [SerializeField]
        private string _name = string.Empty;
        [SerializeField]
        private string _id = string.Empty;
        [SerializeField]
        private string _bundleName = string.Empty;
        [SerializeField]
        private string _assetName = string.Empty;
        public string Name { get { return _name; } set { _name = value; } }
        public string Id { get { return _id; } set { _id = value; } }
        public string BundleName { get { return _bundleName; } set { _bundleName = value; } }
        public string AssetName { get { return _assetName; } set { _assetName = value; } }
        #endregion
        #region Shared Archetype Properties
        [SerializeField]
        int _unlockAtZooLvl;
        [SerializeField]
        int _unlockAtWonderLvl;
        [SerializeField]
        bool _showInStore;
        [SerializeField]
        bool _showOffer;
        [SerializeField]
        bool _isSpecial;

        public int UnlockAtZooLvl { get { return _unlockAtZooLvl; } set { _unlockAtZooLvl = value; } }
        public int UnlockAtWonderLvl { get { return _unlockAtWonderLvl; } set { _unlockAtWonderLvl = value; } }
        public bool ShowInStore { get { return _showInStore; } set { _showInStore = value; } }
        public bool ShowOffer { get { return _showOffer; } set { _showOffer = value; } }
        public bool IsSpecial { get { return _isSpecial; } set { _isSpecial = value; } }
        #endregion
        #region Document
        #region Urls
        /// <summary>
        /// The kind of archetype, overridden by each kind; the first segment of its URL.
        /// </summary>
        public virtual string GetArchetypeKind()
        {
            return "Archetype";
        }

        /// <summary>
        /// Joins the kind and the id with a slash, e.g. a CropsArchetype whose Id is 42 yields
        /// Crop/42, while kinds that don't override GetArchetypeKind yield Archetype/42.
        /// </summary>
        public virtual string GetURL()
        {
            return GetArchetypeKind() + "/" + _id;
        }
        #endregion
        #endregion
        #region Transition from game
        /// <summary>
        /// Returns the base ArchetypeInstance type; the crop, decoration, habitat and investigation
        /// kinds override it with their own instance type.
        /// </summary>
        public virtual System.Type GetAssociatedInstanceType()
        {
            return typeof(ArchetypeInstance);
        }
        #endregion
    }
}
