/*
 * Plays a one-shot intro animation and sound on Start, then removes itself the first time the
 * board reports an input-down or drag-cancel event. Awake registers with EventManager, and both
 * OnEvent and OnDestroy unregister.
 */
namespace Game.Screens
{
    using Framework.Sound;
    using Framework.Utils.Patterns;
    using Framework;
    using UnityEngine;
    using Game.Events;
    using System.Collections.Generic;

    public class ReadySetGoController : MonoBehaviour
    {
        [SerializeField]
        private Animation _animationRSG;


        private void Awake()
        {
            var listeners = new List<EventId>()
            {
                EventIdGame.InputDownBoard,
                EventIdGame.DragCancelBoard,
            };

            EventManager.Add(listeners, this);
        }

        void OnDestroy()
        {
            EventManager.Remove(this);
        }

        private void Start()
        {
            _animationRSG.Play("ReadySetGo");
            Singleton<SoundManager>.Instance.PlaySound("SndRSG", 1f);
        }

        public bool OnEvent(EventId id, object data)
        {
            // Unregisters before the deferred Destroy so that no further events reach this object
            // during the rest of the frame.
            EventManager.Remove(this);        
            Destroy(gameObject);

            return false;
        }
    }
}
