/*
 * Moves a GameObject between tile world positions on behalf of a Person. Init binds the person,
 * marks it outside and starts a route toward its NextTile. Each frame UpdateMoving advances
 * position and rotation until the route's timer runs out, then snaps to the destination and copies
 * NextTile into CurrentTile. The first arrival sets Inside through UpdateToEntrance. After that,
 * UpdateInside starts a new route whenever Person.Update has picked a different NextTile, so
 * Person chooses where to go and this component only moves there.
 */
using Framework.Utils;
using System;
using UnityEngine;

namespace Game.Board.People
{
    public class TerrainNavigator : MonoBehaviour
    {
        // ------------------------------------------------------------------------
        // MonoBehaviour Methods
        // ------------------------------------------------------------------------
        // Use this for initialization

        private Person _person;

        private Vector3 _origin;
        private Vector3 _dest;

        private Quaternion _currentDirection;
        private Quaternion _wantedDirection;

        private bool _moving;
        /// <summary>
        /// Set by UpdateMoving on each arrival and cleared by each new route. UpdateToEntrance uses
        /// it only while the person is outside.
        /// </summary>
        private bool _arrive;
        /// <summary>
        /// Remaining route time. When it reaches zero the object snaps to _dest, whatever distance
        /// is still left.
        /// </summary>
        private float _secondsToGo;
        private float _speedToGo;

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (_moving)
            {
                UpdateMoving();
            }

            // Runs after UpdateMoving, so an arrival in this frame can already start the next
            // route or let the person enter.
            if (_person != null)
            {
                if (_person.Inside)
                {
                    UpdateInside();
                }
                else
                {
                    UpdateToEntrance();
                }
            }
        }

        public void Init(Person p)
        {
            _person = p;
            _person.Inside = false;

            _currentDirection = Quaternion.identity;
            _wantedDirection = Quaternion.identity;

            // Falls back to the role's speed factor when the person's speed is zero.
            var speedParam = _person.Speed != 0 ? _person.Speed : Person.GetSpeedParams(p.Archetype.Role);
          float secondsToNextTile;
            // Example: a new Person has NextTile equal to Door, so a non-Event role takes 8/2 = 4
            // seconds to reach the entrance, and an Event role 8/7, about 1.14 seconds.
            if (p.NextTile != p.Door)
            {
                secondsToNextTile = 1f / speedParam;
            }
            else
            {
                secondsToNextTile = 8f / Person.GetSpeedParams(p.Archetype.Role);
            }
            // The first route starts from wherever the GameObject was spawned, not from a tile
            // position.
            NewRoute(gameObject.transform.position, _person.NextTile.WorldPosition, secondsToNextTile);
        }

        // ------------------------------------------------------------------------
        // Class methods
        // ------------------------------------------------------------------------

        void UpdateMoving()
        {
            float dt = UnityEngine.Time.deltaTime;
            if (_secondsToGo > 0f)
            {
                _secondsToGo -= dt;
            }

            if (_secondsToGo > 0f)
            {
                Vector3 diff = _dest - gameObject.transform.position;
                // Movement stays on the horizontal plane. The direction is normalized so speed
                // alone controls how far the object moves each frame.
                diff.y = 0.0f;
                diff.Normalize();

                // _speedToGo is distance divided by route time, so the object covers about the
                // full distance by the time the timer ends.
                Vector3 translation = diff * dt * _speedToGo;

                gameObject.transform.position += translation;

                _wantedDirection = Quaternion.LookRotation(diff);

                // Turns a quarter of the way toward the target facing each frame, so turning is
                // smooth but its speed depends on frame rate.
                _currentDirection = Quaternion.Lerp(_currentDirection, _wantedDirection, 0.25f);

                gameObject.transform.rotation = _currentDirection;
            }
            else
            {
                _secondsToGo = 0f;
                // Snapping removes any overshoot or shortfall left by the per-frame steps.
                gameObject.transform.position = _dest;

                // Once CurrentTile equals NextTile, Person.Update can make its next decision.
                _person.CurrentTile = _person.NextTile;
                _arrive = true;

                _moving = false;
            }
        }

        void UpdateToEntrance()
        {
            // Only the first arrival matters here; it moves the person inside, and after that
            // Update calls UpdateInside instead.
            if (_arrive)
            {
                _arrive = false;
                _person.Inside = true;
            }
        }

        void UpdateInside()
        {
            if (!_moving)
            { 
                // A new route starts only when the person is standing still and Person.Update has
                // chosen a different tile.
                if(_person.CurrentTile != _person.NextTile )
                {
                    if (_person.NextTile != null)
                    {
                        // Example: a walking speed of 1.0 gives 1 second per tile, and 2.0 gives
                        // half a second.
                        var secondsToNextTile = 1f / _person.Speed;
                        NewRoute(_person.CurrentTile.WorldPosition, _person.NextTile.WorldPosition, secondsToNextTile);
                    }
                }
            }
        }

        void NewRoute(Vector3 source, Vector3 dest, float seconds)
        {
            _origin = source;
            _dest = dest;

            var diff = _dest - _origin;
            _secondsToGo = seconds;
            // Example: a 2-unit step over 4 seconds gives 0.5 units per second.
            _speedToGo = diff.magnitude / seconds;
            _wantedDirection = Quaternion.LookRotation(diff);
            _moving = true;
            _arrive = false;
        }
    }
}
