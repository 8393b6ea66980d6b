/*
 * Stores the persisted state of one placed copy of an archetype: its Guid, archetype id, level,
 * pending construction time, whether it is placed in the map, and X/Y coordinates. The archetype
 * itself is not stored. The Archetype property resolves ArchetypeID against the ArchetypeDB
 * document each time it is read.
 */
using UnityEngine;
using Framework.Containers;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using Game.Docs.Shared.Archetypes;
using System;

namespace Game.Docs.Shared
{
	[Serializable]
	public class ArchetypeInstance : Document
	{
		[SerializeField]
		private Guid	_guid;
		[SerializeField]
		private string	_archetypeID;
        [SerializeField]
        private int     _level;
		[SerializeField]
		private float	_pendingConstructionTime = 0f;
		[SerializeField]
		private bool	_bPlacedInMap = false;
		public ArchetypeInstance()
		{
		}

		public Guid Id 
		{
			get 
			{ 
				return _guid; 
			}
			set
			{ 
				_guid = value; 
			}
		}

		public string ArchetypeID
		{
			get
			{
				return _archetypeID;
			}
			set
			{
				_archetypeID = value;
			}
		}
        
        /// <summary>
        /// Excluded from JSON because it is derived from ArchetypeID. Returns null for an empty id.
        /// When the id is absent from the database it logs an error and also returns null, so
        /// callers must handle null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Archetype Archetype
        {
            get
            {
                if (!string.IsNullOrEmpty(ArchetypeID))
                {
                    if (!DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB").Archetypes.ContainsKey(ArchetypeID)) { Debug.LogError("Archetype " + ArchetypeID + " not found"); return null; }
                    return DocumentService.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB").Archetypes[ArchetypeID];
                }
                else
                {
                    return null;
                }
            }
        }

		public int Level
		{
			get { return _level; }
			set { _level = value; }
		}

		public float PendingConstructionTime
		{
			get
			{
				return _pendingConstructionTime;
			}
			set
			{
				_pendingConstructionTime = value;
			}
		}

		public bool PlacedInMap
		{
			get
			{
				return _bPlacedInMap;
			}
			set
			{
				_bPlacedInMap = value;
			}
		}

		[SerializeField]
		private int x = 0;
		public int X
		{
			get 
			{ 
				return x; 
			}
			set
			{ 
				x = value; 
			}
		}

		[SerializeField]
		private int y = 0;
		public int Y
		{
			get 
			{ 
				return y; 
			}
			set
			{ 
				y = value; 
			}
		}
	}
}
