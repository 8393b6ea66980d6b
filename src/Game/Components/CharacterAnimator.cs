/*
 * Wraps an Animator so callers switch a character between the Idle and Walk bool parameters, set
 * its playback speed and pick a walk variant through the WalkBlend float.
 */
using UnityEngine;

namespace Game.Components
{
    public class CharacterAnimator : MonoBehaviour
    {
        public bool IdleByDefault;
        [SerializeField]
        private bool Scientist;
        [SerializeField]
        private bool Child;
        [SerializeField]
        private bool Thief;

        private Animator _animator;

        public float IdleBlend
        {
            set
            {
                // Writes the same WalkBlend parameter that the Walk setter overrides for each
                // character flag.
                _animator.SetFloat("WalkBlend", value);
            }
        }

        public bool Idle
        {
            get
            {
                bool idle = _animator.GetBool("Idle");

                return idle;
            }
            set
            {
                _animator.SetBool("Walk", false);

                // Idle is only ever raised here: once true, assigning false leaves it true until
                // the Walk setter clears it.
                if (!_animator.GetBool("Idle"))
                {
                    _animator.SetBool("Idle", value);
                }
            }
        }

        public bool Walk
        {
            get
            {
                bool walk = _animator.GetBool("Walk");

                return walk;
            }
            set
            {
                _animator.SetBool("Idle", false);
                _animator.SetBool("Walk", value);

                // Flags are checked in order and each overwrites WalkBlend, so with several set
                // the last wins, e.g. Child and Thief give 3.
                if (Scientist)
                {
                    _animator.SetFloat("WalkBlend", 1.0f);
                }

                if (Child)
                {
                    _animator.SetFloat("WalkBlend", 2.0f);
                }

                if (Thief)
                {
                    _animator.SetFloat("WalkBlend", 3.0f);
                }
            }
        }

        public float Speed
        {
            get
            {
                return _animator.speed;
            }
            set
            {
                _animator.speed = value;               
            }
        }

        public void Awake()
        {
            _animator = GetComponent<Animator>();

            // Runs after the animator is cached, since the Idle setter reads it.
            if (IdleByDefault)
                Idle = true;
        }

        public void OnEnable()
        {
        }
    }
}
