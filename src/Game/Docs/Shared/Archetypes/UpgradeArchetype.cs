/*
 * An upgrade as data: an archetype with a Currency cost. It is taggable but reports no match for
 * any tag list.
 */
using System;
using System.Collections.Generic;

namespace Game.Docs.Shared.Archetypes
{
	[Serializable]
	public class UpgradeArchetype : Archetype, ITaggable
	{
        [UnityEngine.SerializeField]
        private Currency _cost;
        public Currency Cost
        {
            get { return _cost; }
            set { _cost = value; }
        }

        public UpgradeArchetype()
		{
		}

        public override bool TagMatch(List<string> tags)
        {
            return false;
        }
    }
}
