/*
 * Marks placeable archetypes of the obstacle kind. It reports the kind string "Obstacle" and
 * matches tags against the Obstacle archetype type.
 */
using System;
using System.Collections.Generic;

namespace Game.Docs.Shared.Archetypes
{
	[Serializable]
	public class ObstacleArchetype : PlaceableArchetype
	{        
        private const string k_ObstacleKind = "Obstacle";
        public ObstacleArchetype()
		{
		}
        public override string GetArchetypeKind()
        {
            return k_ObstacleKind;
        }

        public override bool TagMatch(List<string> tags)
        {
            return ITaggableHelper.TagMatch(eArchetypeType.Obstacle, tags);
        }



    }
}
