/*
 * Decides what a single walking character does on the terrain tile grid. It starts outside, on its
 * entrance tile. TerrainNavigator moves its GameObject, then sets CurrentTile and Inside. Update
 * is called with the frame time and acts only while the person is inside, enabled and standing on
 * its target tile (CurrentTile equal to NextTile). It then refreshes the mission-information flag
 * and checks whether the current behaviour is over. If it is, it picks Walk, choosing an adjacent
 * tile that tends to keep the last direction, or Idle. A PriorityBehaviour request counts for one
 * Update call only and is then reset to None.
 */
using UnityEngine;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using Framework.Utils;

namespace Game.Board.People
{
    public class Person
    {
        // ------------------------------------------------------------------------
        // Members
        // ------------------------------------------------------------------------

        [System.Flags]
        public enum PeopleBehavior
        {
            /// <summary>
            /// Used as flags, but DoIdle and DoWalking always assign a single value, and nothing in
            /// this class sets Run.
            /// </summary>
            None = 0,
            Idle = 1,
            Walk = 2,
            Run = 4
        }

        /// <summary>
        /// Update does nothing while this is false; TerrainNavigator sets it to true when the
        /// person first arrives from the entrance.
        /// </summary>
        private bool _inside;
        private bool _enabled;
        /// <summary>
        /// Recomputed from the mission data each time Update runs while the person stands on a
        /// tile.
        /// </summary>
        private bool _wantShowInformation;

        private CharacterArchetype _archetype;

        private TerrainTile _tile;
        private TerrainTile _nextTile;

        /// <summary>
        /// Starts at 4 times the role's speed factor; after each DoWalking it equals the speed
        /// factor itself.
        /// </summary>
        private float _secondsToNextTile;
        private float _speedAction;

        /// <summary>
        /// Counts down by dt and stops once it is at or below zero; an Idle behaviour ends when it
        /// gets there.
        /// </summary>
        private float _currentBehaviourTime;
        /// <summary>
        /// False until the first walk, so the first step may go in any adjacent direction; after
        /// that, steps prefer to keep _lastDirection.
        /// </summary>
        private bool _validDirection;

        private bool _hasChangesBehaviour;
        private Cardinals _lastDirection;
        private TerrainTile _door;

        private PeopleBehavior _behaviours;

        // ------------------------------------------------------------------------
        // Class methods
        // ------------------------------------------------------------------------

        public Person(CharacterArchetype archetype, TerrainTile entrance)
        {
            // The person starts with both current and next tile set to the door.
            // TerrainNavigator.Init sees NextTile equal to Door and uses its slower entrance
            // timing.
            _door = entrance;
            _tile = _door;
            _nextTile = _door;
            _currentBehaviourTime = 0f;
            _inside = false;

            var speedParam = GetSpeedParams(archetype.Role);
			// Example: a non-Event role has factor 2, giving 8 seconds per tile and an initial
			// speed of 2.5. An Event role has factor 7, giving 28 seconds and a speed of 8.75.
			_secondsToNextTile = 4f * speedParam;
            _speedAction =1.25f * speedParam;

            _archetype = archetype;            

            // North is only a placeholder; it is not used until _validDirection becomes true.
            _lastDirection = Cardinals.North;

            // _behaviours starts as None, so the first Update on a tile always triggers a
            // decision.
            _validDirection = false;
            _enabled = true;
            _wantShowInformation = false;
        }

        // ------------------------------------------------------------------------
        // Class properties
        // ------------------------------------------------------------------------

        public CharacterArchetype Archetype
        {
            get { return _archetype; }
        }

        public bool IsEnable
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool Inside
        {
            get { return _inside; }
            set { _inside = value; }
        }

        public TerrainTile Door
        {
            get { return _door; }
        }

        public bool IsWalking
        {
            get { return (_behaviours & PeopleBehavior.Walk) != 0; }
        }

        public bool IsIdle
        {
            get { return (_behaviours & PeopleBehavior.Idle) != 0; }
        }

        /// <summary>
        /// Set to 0 by DoIdle. After DoWalking it is a random value around half the role's speed
        /// factor.
        /// </summary>
        public float Speed
        {
            get
            {
                {
                    return _speedAction;
                }
            }
        }

        public bool IsWalkingOverRoad
        {
            // True only when both the tile being left and the tile being entered have a road; a
            // null tile gives false.
            get { return (_tile!=null && _tile.HasRoad && _nextTile != null && _nextTile.HasRoad); }
        }

        public TerrainTile CurrentTile
        {
            get { return _tile; }
            set { _tile = value; }
        }

        public TerrainTile NextTile
        {
            get { return _nextTile; }
            set { _nextTile = value; }
        }

        public float SecondsToNextTile
        {
            get { return _secondsToNextTile; }
        }

        public bool HasChangesBehaviour
        {
            get { return _hasChangesBehaviour; }
        }

        /// <summary>
        /// Read by the next Update, which then resets it to None. Idle forces an idle choice; any
        /// value other than None forces a new decision.
        /// </summary>
        public PeopleBehavior PriorityBehaviour { get; internal set; }

        public static float GetSpeedParams(eCharacterRole role)
        {
            // Event characters get a factor of 7 and all other roles get 2. This factor scales
            // both walking speed and per-tile timing.
            if (role == eCharacterRole.Event)
            {
                return 7f;
            }
            return 2f;
        }

        /// <summary>
        /// Two people collide only if both are inside and share both their current and next tiles.
        /// </summary>
        public static bool AreCollide(Person person1, Person person2)
        {
            if (person1.CurrentTile == person2.CurrentTile && person1.Inside && person2.Inside && person1.NextTile == person2.NextTile)
            {
                // With one person idle and the other walking, both comparisons are false, so there
                // is no collision. With both idle or both walking, there is.
                if (person1.IsIdle == person2.IsIdle || person1.IsWalking == person2.IsWalking)
                {
                    return true;
                }
            }
            return false;
        }

        public bool WantShowInformation()
        {
            return _wantShowInformation;
        }

        public void Update(float dt)
        {
            if (_inside && _enabled)
            {
                // While the person is between tiles, the navigator has not yet copied NextTile
                // into CurrentTile, so no decision is made mid-step.
                if (_tile == _nextTile)
                {
                    UpdateShowInformation();

                    var oldBehaviour = _behaviours;
                    // Returns true when the current behaviour has ended or a priority request is
                    // pending.
                    bool prevoius_recalculate = UpdateCurrentBehaviour(dt);

                    if (prevoius_recalculate)
                    {
                        var typeBehaviour = NewsBehaviour(dt);
                        if ((typeBehaviour & PeopleBehavior.Walk) != 0)
                        {
                            DoWalking();
                        }

                        // Event characters never go idle. If Idle is drawn for them, _behaviours
                        // and speed stay as they were, and only the timer is reset.
                        if (Archetype.Role != eCharacterRole.Event && (typeBehaviour & PeopleBehavior.Idle) != 0)
                        {
                            DoIdle();
                        }

                        // True when the old and new behaviours share no flag. Example: Walk then
                        // Idle gives Walk & Idle = 0, so true. Walk then Walk gives false. The
                        // very first decision starts from None, so it is always true.
                        _hasChangesBehaviour = (oldBehaviour & typeBehaviour) == 0;
                    }
                    else
                    {
                        _hasChangesBehaviour = false;
                    }
                }
                else
                {
                    _hasChangesBehaviour = false;
                }
            }
            else
            {
                _hasChangesBehaviour = false;
            }

            // Reset on every call, including early exits, so a priority set while the person is
            // moving or outside is lost.
            PriorityBehaviour = PeopleBehavior.None;
        }

        public void DoIdle()
        {
            _behaviours = PeopleBehavior.Idle;
            // A speed of zero marks the person as standing still; NextTile is left as it is, so
            // the navigator starts no route.
            _speedAction = 0f;
        }

        public void DoWalking()
        {
            RecalculateNextTile();

            var speedParam = GetSpeedParams(_archetype.Role);
            // Example: factor 2 with a random value of 1.0 gives speed 1.0. The navigator then
            // takes 1/1.0 = 1 second per tile. For Event characters the speed is between 2.975 and
            // 4.025.
            var randomSpeed = UnityEngine.Random.Range(.85f, 1.15f);
            _speedAction = randomSpeed * speedParam * 0.5f;
            // Every walk step resets this to the plain speed factor, replacing the 4× value set in
            // the constructor.
            _secondsToNextTile = speedParam ;
            _behaviours = PeopleBehavior.Walk;
        }

        private bool UpdateCurrentBehaviour(float dt)
        {
            bool RecalculateBehaviourParams = false;
            // Any pending priority forces a new decision, even if the current behaviour has not
            // ended.
            if (PriorityBehaviour != PeopleBehavior.None)
            {
                RecalculateBehaviourParams = true;
            }

            // The timer only counts down while positive, so it never drifts far below zero.
            if (_currentBehaviourTime > 0.0f)
            {
                _currentBehaviourTime -= dt;
            }

            if ((_behaviours & PeopleBehavior.Idle) != 0)
            {
                if (_currentBehaviourTime <= 0.0f)
                {
                    RecalculateBehaviourParams = true;
                }
            }
            else
            if ((_behaviours & PeopleBehavior.Walk) != 0)
            {
                // Update calls this only when the tiles are equal, so this is always true here. A
                // walking person decides again on every tile it reaches, and the walk timer is
                // never checked.
                if (_tile == _nextTile)
                {
                    RecalculateBehaviourParams = true;
                }
            }
            else
            {
                // Covers the initial None state, so a new person decides on its first Update on a
                // tile.
                RecalculateBehaviourParams = true;
            }

            return RecalculateBehaviourParams;
        }
        
        private PeopleBehavior NewsBehaviour(float dt)
        {
            float seletType = UnityEngine.Random.Range(0.0f, 1.0f);
            // Random.Range with floats includes both ends, so Idle has about a 5% chance unless a
            // priority Idle forces it.
            if (seletType >= 0.95f
                || PriorityBehaviour == PeopleBehavior.Idle)
            {
                // Idle lasts 4 to 15 seconds. The walk duration set below is not read by
                // UpdateCurrentBehaviour, because walking ends on arrival at each tile.
                _currentBehaviourTime = UnityEngine.Random.Range(4.0f, 15.0f);
                return PeopleBehavior.Idle;
            }
            else
            {
                _currentBehaviourTime = UnityEngine.Random.Range(5.0f, 15.0f);
                return PeopleBehavior.Walk;
            }
        }

        private void RecalculateNextTile()
        {
            // The integer Random.Range excludes its upper bound, so selectIndex is a valid
            // position in Adjacents.
            int selectIndex = UnityEngine.Random.Range(0, _tile.Adjacents.Length);
            if (_validDirection)
            {
                // Asks for an adjacent tile that continues the last direction. If there is none,
                // it falls back to the plain adjacent tile, which also sets _lastDirection through
                // the out parameter.
                _nextTile = _tile.GetRandomForwardAdjacent(selectIndex, _lastDirection);
                if (_nextTile == null)
                {
                    _nextTile = _tile.GetAdjacent(selectIndex, out _lastDirection);
                }
                else
                {
                    // The direction is worked out from the chosen tile, so the next step continues
                    // the way the person actually moved.
                    _tile.GetTileDirection(_nextTile, out _lastDirection);
                }
            }
            else
            {
                _nextTile = _tile.GetAdjacent(selectIndex, out _lastDirection);
                // From now on, later steps prefer continuing in _lastDirection.
                _validDirection = true;
            }
        }

        private void UpdateShowInformation()
        {
            // Cleared first so the flag goes false once the mission has been viewed or no longer
            // exists.
            _wantShowInformation = false;

            // If no MissionManager document is available, the flag stays false.
            MissionManager missionManager = Singleton<DocumentService>.Instance.GetDocument<MissionManager>("MissionManager");
            if (missionManager != null)
            {
                string nameCharacter = Archetype.Id;
                MissionInstance mission = missionManager.GetMissionFromResponsible(nameCharacter);
                // Shown only for a mission whose responsible character is this archetype's Id and
                // whose MissionViewed stat is still zero.
                if (mission != null && BoardBehaviour.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.MissionViewed, mission.ArchetypeID) == 0)
                {
                    _wantShowInformation = true;
                }
            }
        }
    }
}
