/*
 * An archetype instance that records only when the crop can be collected, kept by Unity through
 * SerializeField.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Docs.Shared
{
	[Serializable]
	public class CropInstance : ArchetypeInstance
	{
        [SerializeField]
        private DateTime _dateToCollect;
                
        public CropInstance()
		{
		}

        public DateTime DateToCollect
        {
            get { return _dateToCollect; }
            set { _dateToCollect = value; }
        }
	}
}
