/*
 * Holds the reward tuning for an event archetype: a probability, per-element and final coin
 * rewards, final XP and an increment reward modifier, each a serialized private field behind a
 * plain get/set property. It doesn't override GetArchetypeKind, so its URL uses the base Archetype
 * prefix, and it matches no tags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Docs.Shared.Archetypes
{
    [Serializable]
    public class EventArchetype : Archetype, ITaggable
    {

        #region Rewards Properties
        /// <summary>
        /// None of the five fields is range-checked, e.g. a probability above 1 is stored
        /// unchanged.
        /// </summary>
        [SerializeField]
        float _eventProbability;

        [SerializeField]
        int _coinsElement;

        [SerializeField]
        int _coinsFinal;

        [SerializeField]
        int _xpFinal;

        [SerializeField]
        float _incrementRewardModifier;

        public float EventProbability
        {
            get
            {
                return _eventProbability;
            }

            set
            {
                _eventProbability = value;
            }
        }

        public int CoinsElement
        {
            get
            {
                return _coinsElement;
            }

            set
            {
                _coinsElement = value;
            }
        }

        public int CoinsFinal
        {
            get
            {
                return _coinsFinal;
            }

            set
            {
                _coinsFinal = value;
            }
        }

        public int XPFinal
        {
            get
            {
                return _xpFinal;
            }

            set
            {
                _xpFinal = value;
            }
        }

        public float IncrementRewardModifier
        {
            get
            {
                return _incrementRewardModifier;
            }

            set
            {
                _incrementRewardModifier = value;
            }
        }
        #endregion
        #region ITaggable
        /// <summary>
        /// Returns false for any list, so events are never selected by tag.
        /// </summary>
        public override bool TagMatch(List<string> tags)
        {
            return false;
        }
        #endregion
    }
}
