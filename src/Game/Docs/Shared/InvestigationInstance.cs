/*
 * Investigation record whose DateToCollect, serialized through a private field, is the time tested
 * with TimeSpanGame.SecondsLeft.
 */
using Game.Docs;
using System;
using UnityEngine;

namespace Game.Docs.Shared
{
    [Serializable]
    public class InvestigationInstance : ArchetypeInstance
    {
        [SerializeField]
        private DateTime _dateToCollect;

        public DateTime DateToCollect { get { return _dateToCollect; } set { _dateToCollect = value; } }

    }
}
