/*
 * Holds a single retry control for a connection-error screen, exposed read-only.
 */
using Framework.GUI.Controller;
using UnityEngine;


namespace Game.Screens
{
    public class ScreenViewConnectError : Framework.GUI.ScreenView 
    {
        [SerializeField]	private ControlInput _retryButton;

        public ControlInput RetryButton 
        {
            get 
            { 
                return _retryButton; 
            }
        }
    }
}
