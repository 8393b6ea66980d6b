using System;
using UnityEngine;
using Framework;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Framework.Network;
using Framework.Localize;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Network;
using Game.Screens;
using UnityEngine.EventSystems;


namespace Game
{
    /// <summary>
    /// Este componente vigila cuando deberá mostrar la pantalla de Misión Completada.
    /// </summary>
    public class MissionWatcher : MonoBehaviour
    {
        /// <summary>
        /// Subscriptions are made in Start rather than Awake so the screen manager already exists
        /// when they are attached.
        /// </summary>
        void Awake()
        {
        }
        
    	void Start()
        {
			// Añadir al init del gestor de pantallas para que no se acceda antes de inicializar dicho gestor para evitar que de una referencia nula.
			ScreenManager.Instance.OnScreenTransitionEnd += Instance_OnScreenTransitionEnd;
			ControlInput.OnGlobalControlInputClickEvent += ControlInput_OnGlobalInputClick;
		}

        /// <summary>
        /// Checked every frame: while rewards are pending and no screen is in transition or
        /// loading, the first pending mission that is neither tutorial, achievement nor declined
        /// event gets its window.
        /// </summary>
        private void Update()
        {            
            if (BoardBehaviour.Instance == null)
	        {
	            return;
	        }
	
	        if (!BoardBehaviour.Instance.CanCheckMissionsCompletedOrLevelUp())
	        {
	            return;
	        }
			
	        if (BoardBehaviour.Instance != null &&
	            BoardBehaviour.Instance.MissionManager != null &&
	            BoardBehaviour.Instance.MissionManager.PendingRewardMissions != null &&
	            BoardBehaviour.Instance.MissionManager.PendingRewardMissions.Count > 0 &&
	            !ScreenManager.Instance.IsInTransitionOrLoadingState())
	        {
				// No se recoge directamente la 0, porque puede no haber encontrado un tutorial / logro al que no le toque salir en esta ventana
				int nCheckedIndex = 0;
	            // Example: with pending missions [tutorial, achievement, normal], the loop stops
	            // at index 2 and that mission is the one shown; declined events are passed over the
	            // same way, and if all are passed over, nothing is shown.
	            bool bFoundMissionNotTutorial = false;
	            
				MissionArchetype missionArchetypeToCheck = null;

				// Vemos si la que se puede mostrar no es ni tutorial ni logro, que saque otra ventana de las pendientes
	            while (!bFoundMissionNotTutorial && 
	                nCheckedIndex < BoardBehaviour.Instance.MissionManager.PendingRewardMissions.Count)
	            {
	                missionArchetypeToCheck = 
                        BoardBehaviour.Instance.MissionManager.PendingRewardMissions[nCheckedIndex].Archetype as MissionArchetype;
	                
	                if (missionArchetypeToCheck.IsTutorial ||
	                    missionArchetypeToCheck.IsAchievement ||
	                    (missionArchetypeToCheck.IsEvent && BoardBehaviour.Instance.MissionManager.PendingRewardMissions[nCheckedIndex].Declined))
	                {
	                    nCheckedIndex ++;
	                }
	                else
	                {
	                    bFoundMissionNotTutorial = true;
	                }
	            }
	            
	            // Si encuentra alguna misión que no sea tutorial / logro, se muestra
	            if (bFoundMissionNotTutorial &&
	                missionArchetypeToCheck != null)
	            {
					// Los eventos no abren la ventana de misión completada, sino la de evento completado
					if (missionArchetypeToCheck.IsEvent)
					{
						// Si no ha sido rechazado, lo saca. Si se ha rechazado, es porque el usuario es nuevo y declinó una vez la petición para empezar el evento.
						if (!BoardBehaviour.Instance.MissionManager.PendingRewardMissions[nCheckedIndex].Declined)
						{
							ScreenControllerEventCompleted sc = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerEventCompleted>(false);

							// Si ya está activo no seguimos para no resetearlo
							if (!sc.gameObject.activeSelf)
							{
								GameUser gameUser = DocumentService.Instance.GetDocument<GameUser>("GameUser");
							    
								// Si al cargar pantalla llega así de pendiente y no detecta evento con estado completado, no continuamos. Puede ser por un glitch raro.
								if (gameUser != null &&
									gameUser.ZooEventStateInfo.CurrentEvent != null)
								{
									sc.SetEventInstance (gameUser.ZooEventStateInfo.CurrentEvent, false);

									ScreenManager.Instance.ShowScreen(
										sc,
										new ScreenManager.ShowParameters(ScreenChannels.POPUPMISSIONS,
											0f,
											0f,
											false,
											ScreenManager.ShowMode.Push,
											ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha(), null));
								}
							}
						}
					}
					else
					{
						ScreenControllerMissionsCompleted sc = ScreenManager.Instance.LoadOrGetScreen<ScreenControllerMissionsCompleted>(false);

						// Si ya está activo no seguimos para no resetearlo
						if (!sc.gameObject.activeSelf)
						{
							MissionInstance missionInstance = BoardBehaviour.Instance.MissionManager.PendingRewardMissions[nCheckedIndex];

							sc.MissionInstanceID = missionInstance.Id;
							
							// An empty id means there is nothing to reward, so the window is
							// loaded but not shown.
							if (sc.MissionInstanceID != Guid.Empty)
							{
								ScreenManager.Instance.ShowScreen(
									sc,
									new ScreenManager.ShowParameters(ScreenChannels.POPUPMISSIONS,
										0f,
										0f,
										false,
										ScreenManager.ShowMode.Push,
										ScreenTransitions.AlphaPopupDuration, new ScreenTransitionAlpha(), null));
							}
						}
					}	           
	            }
	        }
        }

        /// <summary>
        /// Screen visits and closes are reported by scene name only once the board and its zoo
        /// exist; transitions before that are not tracked.
        /// </summary>
        void Instance_OnScreenTransitionEnd(ScreenController screenController, bool isTransitionIn)
        {
            if (BoardBehaviour.Instance != null &&
                BoardBehaviour.Instance.ZooBoard != null)
            {
                if (isTransitionIn)
                {
                    BoardBehaviour.Instance.MissionManager.ScreenVisited(screenController.SceneName);
                }
                else
                {
                    BoardBehaviour.Instance.MissionManager.ScreenClosed(screenController.SceneName);
                }
            }
        }

        /// <summary>
        /// Walks up from the pressed control to the nearest screen controller; only that innermost
        /// screen is considered, and presses outside any screen are not reported.
        /// </summary>
        void ControlInput_OnGlobalInputClick(IControlInput controlInput, PointerEventData eventData)
        {
            // Se busca si está en alguna pantalla mirando en la jerarquía
            for (Transform objTr = controlInput.GameObject.transform; objTr != null; objTr = objTr.parent)
            {
                ScreenController scrCtrl = objTr.GetComponent<ScreenController>();
                if (scrCtrl != null)
                {
                    // Se mira si tiene su View y si el toqueteo es de un botón de la pantalla
                    if (BoardBehaviour.Instance != null &&
                        scrCtrl.View != null && 
                        scrCtrl.View.IsBlockedAndInteresting)
                    {
                        // Reported only when the screen's view flags itself as blocked and
                        // interesting, using the pressed object's name as the button id.
                        BoardBehaviour.Instance.MissionManager.ButtonPressed(scrCtrl.SceneName, controlInput.GameObject.name);
                    }

                    // Al encontrar el GO que está en una pantalla, sale del bucle
                    break;
                }
            }
        }
    }
}
