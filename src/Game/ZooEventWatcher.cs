/*
 * Runs the zoo's timed events each frame, driven by the event state held in the GameUser document.
 * Update notices when an event starts or ends. While the player has joined, SpawnItem periodically
 * places tappable inputs on shops, habitats, free terrain tiles or animator characters, or adds
 * event characters for security events. Tapping an input raises the event score through
 * ControlInput_OnInputClickEvent or ZooEventWatcher_OnInputDownEvent; both persist the score to
 * PlayerPrefs and refresh missions. EndEvent removes everything spawned and resets the stored
 * score, end date and joined flag, and the fields below are the state these methods share
 * according to the current event's type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Maths;


using Framework;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Containers;
using Framework.IO;
using Framework.IO.DocumentService;

using Game.Board;
using Game.Board.People;

using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Screens;

using Game;

using Game.Network;


namespace Game {
	

	public class ZooEventWatcher : Singleton<ZooEventWatcher> {
	
		/// <summary>
		/// The event being run, or null when there is none; Update treats the change from null to
		/// non-null as the start of an event and calls StartEvent then.
		/// </summary>
		private MissionInstance _currentEvent = null;
		/// <summary>
		/// Tap inputs for shop, carer, entertainer and maintenance events; security events keep
		/// their characters in a separate list.
		/// </summary>
		private List<EventInputElement> _spawnedItems = new List<EventInputElement>();
		/// <summary>
		/// For maintenance events this list runs parallel to _spawnedItems: entry i is the tile
		/// locked for the garbage input at index i, so both lists must gain and lose entries at the
		/// same index.
		/// </summary>
		private List<Point2<int>> _spawnedItemPoints = new List<Point2<int>>(); // Used for removing maintenance points

		/// <summary>
		/// Seconds left before the next spawn; it starts at 2, so the first item appears about two
		/// seconds after joining, and EndEvent restores this value.
		/// </summary>
		private float _fSpawnTimer = 2.0f;

		/// <summary>
		/// Each spawned security character paired with its ControlInput3D, which stays null until
		/// Controller_OnNewPerson sees the character's visual and fills it in.
		/// </summary>
		private List<KeyValuePair<Person, ControlInput3D>> _securityEventSpawnedItems = new List<KeyValuePair<Person, ControlInput3D>>();

		public override void Awake() {
			base.Awake();
		}

		void Start() {
			
		}

		void Update() {
			if ( DocumentService.Instance != null ) {
				GameUser user = DocumentService.Instance.GetDocument<GameUser>( "GameUser" );

				if ( user != null ) {

					// Spawning happens only while the user document reports an event that
					// IsEventFinished does not yet consider over.
					if ( user.ZooEventStateInfo.CurrentEvent != null && IsEventFinished( user.ZooEventStateInfo.CurrentEvent.ArchetypeID ) == false ) {

						if ( _currentEvent == null ) {
							// Event was just started
							StartEvent( user.ZooEventStateInfo.CurrentEvent );
						}
						

						// Reassigned every frame so _currentEvent follows the instance currently
						// held in the user document.
						_currentEvent = user.ZooEventStateInfo.CurrentEvent;

						if ( _currentEvent.Joined == true ) {

							// Counts down by frame time; once it reaches zero, one item is spawned
							// and the timer is reset to a random value between the archetype's
							// minimum and maximum spawn gap, e.g. somewhere from 3 to 6 seconds
							// for values 3 and 6.
							if ( _fSpawnTimer > 0 ) {
								_fSpawnTimer -= Time.deltaTime;
							} else {
								SpawnItem();

								MissionArchetype arch = _currentEvent.Archetype as MissionArchetype;
								_fSpawnTimer = UnityEngine.Random.Range( arch.MinTimeBetweenSpawns, arch.MaxTimeBetweenSpawns );
							}

						}

					} else if ( user.ZooEventStateInfo.CurrentEvent == null || ( _currentEvent != null && user.ZooEventStateInfo.CurrentEvent.ArchetypeID != _currentEvent.ArchetypeID ) ) {
						// Reached when the document holds no event or a different one. A finished
						// event with the same ID matches neither branch, so spawning stops but its
						// items stay until the document changes.
						if ( _currentEvent != null ) {
							// Not joined this event or just finished or declined
							EndEvent();
						}
					}
				} 
			}

		}

		private void StartEvent( MissionInstance currentEvent ) {
			// A resumed event (EventOnCourse true) keeps its stored score and end date; a fresh one
			// resets the score to zero and is open to join for its duration. The flag is cleared
			// afterwards.
			if ( BoardBehaviour.Instance.MissionManager.EventOnCourse == false ) {
				PlayerPrefs.SetInt( GameConstants.EventScoreStr, 0 );
				PlayerPrefs.Save();
				currentEvent.DateToEnd = TimeSpanGame.Now().AddSeconds( (currentEvent.Archetype as MissionArchetype).EventDuration );
			}

			MissionArchetype arch = currentEvent.Archetype as MissionArchetype;
			// Removing before adding keeps the handler subscribed at most once even if StartEvent
			// runs again; removing a handler that was never added does nothing. Only security
			// events listen for new people.
			if ( arch.EventType == MissionArchetype.eEventType.Ev_Security ) {
				ScreenControllerMap.Controller.OnNewPerson -= Controller_OnNewPerson;
				ScreenControllerMap.Controller.OnNewPerson += Controller_OnNewPerson;
			} else {
				ScreenControllerMap.Controller.OnNewPerson -= Controller_OnNewPerson;
			}

			BoardBehaviour.Instance.MissionManager.EventOnCourse = false;
		}

		public void EndEvent() {
			if ( _currentEvent != null ) {

				MissionArchetype arch = _currentEvent.Archetype as MissionArchetype;
				if ( arch != null ) {
					// Cleanup depends on the type, because security characters live in their own
					// list rather than among the tap inputs.
					switch ( arch.EventType ) {
						case MissionArchetype.eEventType.Ev_Carer:
						case MissionArchetype.eEventType.Ev_Shops:
						case MissionArchetype.eEventType.Ev_Entertainer:

						// RemoveEventInput is called with false because removing from
						// _spawnedItems inside this foreach would invalidate the enumerator; the
						// list is cleared after the loop instead.
						foreach ( EventInputElement eventInput in _spawnedItems ) {
							RemoveEventInput( eventInput, false );
						}
						_spawnedItems.Clear();
						break;
						case MissionArchetype.eEventType.Ev_Maintenance:

						// Passing false also leaves _spawnedItemPoints untouched, so IndexOf in
						// RemoveEventInput still finds each item's locked tile and clears it.
						foreach ( EventInputElement eventInput in _spawnedItems ) {
							RemoveEventInput( eventInput, false );
						}
						_spawnedItems.Clear();
						_spawnedItemPoints.Clear();

						break;

						case MissionArchetype.eEventType.Ev_Security:

						// Security characters are taken off the board here, since RemoveEventInput
						// does nothing for this type.
						foreach ( KeyValuePair<Person, ControlInput3D> keyValuePair in _securityEventSpawnedItems ) {
							BoardBehaviour.Instance.People.RemoveCharacter( keyValuePair.Key );
						}

						_securityEventSpawnedItems.Clear();

						break;
					}
				}
			}

			// This reset runs even when _currentEvent was null, so every call clears the stored
			// score, end date and joined flag.
			_currentEvent = null;
			_fSpawnTimer = 2.0f;

			PlayerPrefs.SetInt( GameConstants.EventScoreStr, 0 );
			PlayerPrefs.SetString( GameConstants.EventDateToEndStr, String.Empty );
			PlayerPrefs.SetInt( GameConstants.EventJoinedStr, 0 );
			PlayerPrefs.Save();

		}


		/// <summary>
		/// Returns true only for the event already being run: when joined and the score strictly
		/// exceeds the three-star score for the user's level, when its end date has passed, or when
		/// it was declined. A score of 151 against 150 ends the event, but 150 does not. With no
		/// current event or a different ID it returns false, which lets Update start a new event.
		/// </summary>
		public bool IsEventFinished( string archetypeID ) {
			GameUser user = DocumentService.Instance.GetDocument<GameUser>( "GameUser" );
			if ( user != null ) {
				if ( _currentEvent != null && _currentEvent.ArchetypeID == archetypeID ) {
					if ( (_currentEvent.Joined == true && _currentEvent.CurrentScore > (_currentEvent.Archetype as MissionArchetype).GetScore3StarsByLevel( user.Level ))
						|| (_currentEvent != null && _currentEvent.DateToEnd < TimeSpanGame.Now()) || _currentEvent.Declined == true )
					{
						return true;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Adds at most one item per call, chosen by event type. Nothing is added once the type's
		/// list reaches MaxSpawnedItems; for example, with a maximum of 3 and three inputs live,
		/// the call returns at once.
		/// </summary>
		private void SpawnItem() {
			
			MissionInstance currentEvent = _currentEvent;
			MissionArchetype arch = currentEvent.Archetype as MissionArchetype;
			MissionArchetype.eEventType type = arch.EventType;

			// Security counts its own list, since its characters are never put in _spawnedItems.
			if ( ( type != MissionArchetype.eEventType.Ev_Security && _spawnedItems.Count >= arch.MaxSpawnedItems )
				|| ( type == MissionArchetype.eEventType.Ev_Security && _securityEventSpawnedItems.Count >= arch.MaxSpawnedItems ) ) 
			{
				return;
			}

			switch ( type ) {
				case MissionArchetype.eEventType.Ev_Shops:

				{
					List<ShopBehaviour> shopList = BoardBehaviour.Instance.GetShopList();

					if ( shopList.Count > 0 ) {

						// Filters backwards so that RemoveAt does not shift entries not yet
						// visited. A shop stays eligible only if it has no input yet, the zoo
						// state is Normal and its building is operative; any other zoo state
						// empties the list.
						for ( int i = shopList.Count - 1; i >= 0; --i ) {

							if ( HasEventInput( shopList[ i ] ) || BoardBehaviour.Instance.ZooState != eZooStates.Normal || shopList[ i ].BuildingInstance.ConstructionState != BuildingInstance.eConstructionState.Operative ) {
								shopList.RemoveAt( i );
							}
						}

						if ( shopList.Count > 0 ) {
							// The integer overload of Random.Range excludes its upper bound, so
							// elem is always a valid index.
							int elem = UnityEngine.Random.Range( 0, shopList.Count );

							// The input object is parented to the shop so it follows it. Owner is
							// what HasEventInput compares against to avoid a second input on the
							// same shop.
							GameObject gObj = new GameObject();
							EventInputElement eventInput = gObj.AddComponent<EventInputElement>();
							gObj.transform.parent = shopList[ elem ].gameObject.transform;

							gObj.name = "EventInputObject";
							gObj.gameObject.layer = LayerMask.NameToLayer( "Building" );

							eventInput.Owner = shopList[ elem ].gameObject;

							eventInput.SetNewEventElement( type );

							_spawnedItems.Add( eventInput );

							// This subscription is what routes taps to
							// ControlInput_OnInputClickEvent for scoring.
							eventInput.ControlInput.OnInputClickEvent += ControlInput_OnInputClickEvent;
						}
					}
	
					break;
				}
				case MissionArchetype.eEventType.Ev_Carer:
				{

					List<HabitatBehaviour> habitatList = BoardBehaviour.Instance.GetHabitatList();

					if ( habitatList.Count > 0 ) {

						// Habitats use the same filter as shops, except that there is no
						// construction-state check.
						for ( int i = habitatList.Count - 1; i >= 0; --i ) {

							if ( HasEventInput( habitatList[ i ] ) || BoardBehaviour.Instance.ZooState != eZooStates.Normal ) {
								habitatList.RemoveAt( i );
							}
						}

						if ( habitatList.Count > 0 ) {
							int elem = UnityEngine.Random.Range( 0, habitatList.Count );

							GameObject gObj = new GameObject();
							EventInputElement eventInput = gObj.AddComponent<EventInputElement>();
							gObj.transform.parent = habitatList[ elem ].gameObject.transform;

							gObj.name = "EventInputObject";
							gObj.gameObject.layer = LayerMask.NameToLayer( "Building" );

							eventInput.Owner = habitatList[ elem ].gameObject;

							eventInput.SetNewEventElement( type );

							_spawnedItems.Add( eventInput );

							eventInput.ControlInput.OnInputClickEvent += ControlInput_OnInputClickEvent;
						}
					}

					break;
				}

					case MissionArchetype.eEventType.Ev_Maintenance:
				{

					List<Point2<int>> spawnPoints = new List<Point2<int>>();
					List<Vector3> positions = new List<Vector3>();
					// Asks for up to MaxSpawnedItems free tiles together with their world
					// positions, then picks one of them at random.
					int freeTiles = BoardBehaviour.Instance.GetFreeTerrainTile( arch.MaxSpawnedItems, true, true, out spawnPoints, out positions );

					if ( freeTiles > 0 ) {
						int elem = UnityEngine.Random.Range( 0, spawnPoints.Count );

						GameObject gObj = new GameObject();
						// The garbage input is placed in world space rather than parented to a
						// building, and no Owner is set.
						gObj.transform.position = positions[ elem ];
						EventInputElement eventInput = gObj.AddComponent<EventInputElement>();

						gObj.name = "EventInputObjectGarbage";
						gObj.gameObject.layer = LayerMask.NameToLayer( "Building" );
						eventInput.SetNewEventElement( MissionArchetype.eEventType.Ev_Maintenance );
						_spawnedItems.Add( eventInput );
						// The point is recorded at the same index as the input, and the tile gets
						// a custom lock that RemoveEventInput clears when the input goes.
						_spawnedItemPoints.Add( spawnPoints[ elem ] );
						eventInput.ControlInput.OnInputClickEvent += ControlInput_OnInputClickEvent;
						BoardBehaviour.Instance.SetTileCustomLock( spawnPoints[ elem ] );
					}

					break;
				}

					case MissionArchetype.eEventType.Ev_Entertainer:
				{

					List<KeyValuePair<Person, ScreenControllerMap.PersonVisual>> visuals;
					// Candidates are characters with the Animator role, filtered the same way as
					// habitats.
					ScreenControllerMap.Controller.GetPeopleByRole( eCharacterRole.Animator, out visuals );

					if ( visuals.Count > 0 ) {

						for ( int i = visuals.Count - 1; i >= 0; --i ) {

							if ( HasEventInput( visuals[ i ] ) || BoardBehaviour.Instance.ZooState != eZooStates.Normal ) {
								visuals.RemoveAt( i );
							}
						}

						if ( visuals.Count > 0 ) {

							int elem = UnityEngine.Random.Range( 0, visuals.Count );

							GameObject gObj = new GameObject();
							EventInputElement eventInput = gObj.AddComponent<EventInputElement>();
							// Parented to the character's transform so the input moves with the
							// animator.
							gObj.transform.parent = visuals[ elem ].Value.Character.transform;

							gObj.name = "EventInputObject";
							gObj.gameObject.layer = LayerMask.NameToLayer( "Building" );

							eventInput.Owner = visuals[ elem ].Value.Character;

							eventInput.SetNewEventElement( type );

							_spawnedItems.Add( eventInput );

							eventInput.ControlInput.OnInputClickEvent += ControlInput_OnInputClickEvent;
						}
					}

					break;
				}

					case MissionArchetype.eEventType.Ev_Security:
				{
					// Spawns a board character with the Event role. Its ControlInput3D is not
					// known until its visual exists, so a null placeholder is stored for
					// Controller_OnNewPerson to fill; if AddCharacter returns null, nothing is
					// recorded.
					Person eventPerson = BoardBehaviour.Instance.People.AddCharacter( eCharacterRole.Event );
					if ( eventPerson != null ) {
						_securityEventSpawnedItems.Add( new KeyValuePair<Person, ControlInput3D>( eventPerson, null ) );
					}

					break;
				}
			}

		}

		/// <summary>
		/// Destroys a tap input and, when the flag is true, drops it from _spawnedItems; callers
		/// that are iterating _spawnedItems pass false. The type is read from _currentEvent, so
		/// that must still be set.
		/// </summary>
		private void RemoveEventInput( EventInputElement eventInput, bool bRemoveFromSpawnedItems = true ) {
			MissionArchetype.eEventType type = (_currentEvent.Archetype as MissionArchetype).EventType;
			switch ( type ) {
				case MissionArchetype.eEventType.Ev_Carer:
				case MissionArchetype.eEventType.Ev_Shops:
				case MissionArchetype.eEventType.Ev_Entertainer:

					if ( bRemoveFromSpawnedItems ) {
						_spawnedItems.Remove( eventInput );
					}

					UnityEngine.Object.Destroy( eventInput.gameObject );

					break;
				case MissionArchetype.eEventType.Ev_Maintenance:
				{
					// The index is read before any removal so it still points at the matching tile
					// in _spawnedItemPoints. The lock is cleared in both modes, but the point is
					// removed only together with the item.
					int index = _spawnedItems.IndexOf( eventInput );
					if ( bRemoveFromSpawnedItems ) {

						_spawnedItems.Remove( eventInput );
					}

					BoardBehaviour.Instance.ClearTileCustomLock( _spawnedItemPoints[ index ] );

					if ( bRemoveFromSpawnedItems ) {
						_spawnedItemPoints.RemoveAt( index );
					}

					UnityEngine.Object.Destroy( eventInput.gameObject );

					break;
				}

					// Security characters have no EventInputElement; their cleanup happens in
					// EndEvent and ZooEventWatcher_OnInputDownEvent.
					case MissionArchetype.eEventType.Ev_Security:

					break;
			}
		}


		/// <summary>
		/// Finds the tapped input and adds the archetype's ScoreByTap plus a type-specific bonus,
		/// then plays a short effect. It then persists the score and end date, removes the input
		/// and refreshes missions.
		/// </summary>
		private void ControlInput_OnInputClickEvent( IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData ) {

			foreach ( EventInputElement eventInput in _spawnedItems ) {
				if ( eventInput.ControlInput == controlInput ) {

					MissionArchetype arch = _currentEvent.Archetype as MissionArchetype;

					_currentEvent.CurrentScore += arch.ScoreByTap;

					MissionArchetype.eEventType type = (_currentEvent.Archetype as MissionArchetype).EventType;
					switch ( type ) {
						case MissionArchetype.eEventType.Ev_Entertainer:
						{
							ArchetypeDatabase archDatabase = DocumentService.Instance.GetDocument<ArchetypeDatabase>( "ArchetypeDB" );


							GameObject partclObejct = GameObjectManager.Instance.Instantiate( ScreenControllerMap.Controller.gameObject, "main",
								"Assets/Game/Prefabs/Main/Fx/Vfx_EntertanerEvent.prefab", true );

							partclObejct.transform.position = controlInput.GameObject.transform.position + new Vector3( 0, 0, 0 );
							// The effect is attached to the parent of the character that the input
							// hangs on, so it survives the input's removal; it is destroyed after
							// two seconds.
							partclObejct.transform.parent = controlInput.GameObject.transform.parent.parent;

							ParticleSystem particle = partclObejct.GetComponent<ParticleSystem>();

							particle.Play();

							UnityEngine.Object.Destroy( partclObejct, 2.0f );

							List<BuildingElementArchetype> archetypes = new List<BuildingElementArchetype>();
							// Each EntertainmentCenter element whose ID is among the bought
							// upgrades adds its EventSatisfactionPoints; two bought upgrades worth
							// 5 and 10 add 15 on top of ScoreByTap.
							if ( archDatabase.BuildingElementsByBuilding.TryGetValue( "EntertainmentCenter", out archetypes ) ) {
								foreach ( BuildingElementArchetype itemArchetype in archetypes ) {

									if ( BoardBehaviour.Instance.ZooBoard.BoughtUpgrades.Contains( itemArchetype.Id ) ) {
										_currentEvent.CurrentScore += itemArchetype.EventSatisfactionPoints;
									}
								}
							}
						
							break;
						}
						case MissionArchetype.eEventType.Ev_Shops:
						{
							List<ShopBehaviour> shopList = BoardBehaviour.Instance.GetShopList();

							GameObject partclObejct = GameObjectManager.Instance.Instantiate( ScreenControllerMap.Controller.gameObject, "main",
								"Assets/Game/Prefabs/Main/Fx/Vfx_ShopEvent.prefab", true );

							partclObejct.transform.position = controlInput.GameObject.transform.position + new Vector3( 0, 0.5f, 0 );
							partclObejct.transform.parent = controlInput.GameObject.transform.parent;

							UnityEngine.Object.Destroy( partclObejct, 2.0f );

							// Every shop on the board adds its building's EventSatisfactionPoints,
							// not only the tapped one; with ScoreByTap 10 and three shops worth 5
							// each, a tap gives 25.
							foreach ( ShopBehaviour shopBehavior in shopList ) {

								BuildingArchetype buildArch = shopBehavior.BuildingInstance.Archetype as BuildingArchetype;
								if ( buildArch != null ) {
									_currentEvent.CurrentScore += buildArch.EventSatisfactionPoints;
								}
							}
						
							break;
						}
						// The carer bonus is the number of animals times TapScoreBonusByElement;
						// for example, 8 animals at 2 points add 16.
						case MissionArchetype.eEventType.Ev_Carer:
						{
							// Not a building -> no data needed

							_currentEvent.CurrentScore += BoardBehaviour.Instance.ZooBoard.AnimalInstances.Values.Count * arch.TapScoreBonusByElement;

							GameObject partclObejct = GameObjectManager.Instance.Instantiate( ScreenControllerMap.Controller.gameObject, "main",
								"Assets/Game/Prefabs/Main/Fx/Vfx_HeartsEvent.prefab", true );

							partclObejct.transform.position = controlInput.GameObject.transform.position + new Vector3( 0, 4.5f, 0 );
							partclObejct.transform.parent = controlInput.GameObject.transform.parent;
						
							ParticleSystem particle = partclObejct.GetComponent<ParticleSystem>();

							particle.Play();

							UnityEngine.Object.Destroy( partclObejct, 2.0f );
						
							break;
						}
						case MissionArchetype.eEventType.Ev_Maintenance:
						{
							List<PlaceableBehaviour> itemsList = BoardBehaviour.Instance.GetTypedElementsList( ePlaceableType.Maintenance );

							GameObject partclObejct = GameObjectManager.Instance.Instantiate( ScreenControllerMap.Controller.gameObject, "main",
								"Assets/Game/Prefabs/Main/Fx/Vfx_MaintenanceEvent.prefab", true );

							partclObejct.transform.localEulerAngles = new Vector3(270f, 0f, 0f);

							// The input must have a child named Ev_MaintenanceSprite. That sprite
							// is moved to the input's grandparent before the input is destroyed,
							// so it can fade through SpriteAlphaDestroy until it is removed after
							// three seconds, and the particle is parented to it so both go
							// together.
							GameObject spriteObejct = controlInput.GameObject.transform.Find( "Ev_MaintenanceSprite" ).gameObject;

							partclObejct.transform.position = controlInput.GameObject.transform.position + new Vector3( 0, 0, 0 );
							partclObejct.transform.parent = spriteObejct.transform;

							spriteObejct.transform.parent = controlInput.GameObject.transform.parent.parent;				

							spriteObejct.AddComponent<SpriteAlphaDestroy>();

							ParticleSystem particle = partclObejct.GetComponent<ParticleSystem>();
							particle.Play();

							UnityEngine.Object.Destroy( spriteObejct, 3.0f );

							// Each Maintenance-type placeable on the board adds its building's
							// EventSatisfactionPoints.
							foreach ( PlaceableBehaviour placeableBehaviour in itemsList ) {

								BuildingArchetype buildArch = placeableBehaviour.BuildingInstance.Archetype as BuildingArchetype;
								if ( buildArch != null ) {
									_currentEvent.CurrentScore += buildArch.EventSatisfactionPoints;
								}
							}

							break;
						}

					case MissionArchetype.eEventType.Ev_Security:

						break;
					}

					// Score and end date are written to PlayerPrefs after each tap; StartEvent
					// keeps them on its resumed path instead of resetting.
					PlayerPrefs.SetInt( GameConstants.EventScoreStr, _currentEvent.CurrentScore );
					PlayerPrefs.SetString( GameConstants.EventDateToEndStr, _currentEvent.DateToEnd.ToString() );
					PlayerPrefs.Save();

					// Removing here changes _spawnedItems during the foreach, so the break below
					// must follow to leave the loop before the enumerator moves on.
					RemoveEventInput( eventInput, true );

					BoardBehaviour.Instance.MissionManager.UpdateMissions( false );

					break;
				}
			}
		}


		/// <summary>
		/// Security counterpart of the click handler, wired in Controller_OnNewPerson. It matches
		/// the pressed ControlInput3D to its character, adds ScoreByTap plus the
		/// EventSatisfactionPoints of every Security placeable, and persists the score.
		/// </summary>
		private void ZooEventWatcher_OnInputDownEvent( IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData ) {

			foreach ( KeyValuePair<Person, ControlInput3D> keyValuePair in _securityEventSpawnedItems ) {
				if ( keyValuePair.Value == controlInput ) {

					MissionArchetype arch = _currentEvent.Archetype as MissionArchetype;

					_currentEvent.CurrentScore += arch.ScoreByTap;

					MissionArchetype.eEventType type = (_currentEvent.Archetype as MissionArchetype).EventType;

					List<PlaceableBehaviour> securityInstanced = BoardBehaviour.Instance.GetTypedElementsList( ePlaceableType.Security );

					foreach ( PlaceableBehaviour placeableBehaviour in securityInstanced ) {
						BuildingArchetype buildArch = placeableBehaviour.BuildingInstance.Archetype as BuildingArchetype;
						if ( buildArch != null ) {
							_currentEvent.CurrentScore += buildArch.EventSatisfactionPoints;
						}
					}

					PlayerPrefs.SetInt( GameConstants.EventScoreStr, _currentEvent.CurrentScore );
					PlayerPrefs.SetString( GameConstants.EventDateToEndStr, _currentEvent.DateToEnd.ToString() );
					PlayerPrefs.Save();

					// Each child named Vfx_SmokeThief is cloned and placed under the character's
					// parent, so the smoke keeps playing for two seconds after the character is
					// removed.
					for ( int i = 0; i < controlInput.GameObject.transform.childCount; ++i ) {
						if ( controlInput.GameObject.transform.GetChild( i ).name == "Vfx_SmokeThief" ) {
							GameObject partclObject = UnityEngine.Object.Instantiate( controlInput.GameObject.transform.GetChild( i ).gameObject );

							partclObject.transform.position = controlInput.GameObject.transform.GetChild( i ).position;
							partclObject.transform.parent = controlInput.GameObject.transform.parent;

						
							ParticleSystem particle = partclObject.GetComponent<ParticleSystem>();

							particle.Play();

							UnityEngine.Object.Destroy( partclObject, 2.0f );
						}
					}

					BoardBehaviour.Instance.People.RemoveCharacter( keyValuePair.Key );
					// The pair is removed from the list being enumerated, so the break that
					// follows is required.
					_securityEventSpawnedItems.Remove( keyValuePair );

					BoardBehaviour.Instance.MissionManager.UpdateMissions( false );

					break;
				}
			}
		}

		/// <summary>
		/// True if a tap input already has this placeable's GameObject as Owner; SpawnItem uses
		/// this so each building carries at most one input.
		/// </summary>
		private bool HasEventInput( PlaceableBehaviour placeableBehaviour ) {
			foreach ( EventInputElement eventInput in _spawnedItems ) {
				if ( eventInput.Owner == placeableBehaviour.gameObject ) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same check for a character visual, comparing Owner with the character object.
		/// </summary>
		private bool HasEventInput( KeyValuePair<Person, ScreenControllerMap.PersonVisual> keyValuePair ) {
			foreach ( EventInputElement eventInput in _spawnedItems ) {
				if ( eventInput.Owner == keyValuePair.Value.Character ) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Wires up security characters once their visual exists. The call is ignored unless an
		/// event is running, the person has the Event role and the event is a security one.
		/// </summary>
		private void Controller_OnNewPerson( Person p, ScreenControllerMap.PersonVisual visual ) {
			if ( _currentEvent == null || p.Archetype.Role != eCharacterRole.Event ) {
				return;
			}

			MissionArchetype arch = _currentEvent.Archetype as MissionArchetype;
			if ( arch.EventType != MissionArchetype.eEventType.Ev_Security ) {
				return;
			}

			for ( int i = 0; i < _securityEventSpawnedItems.Count; ++i ) {
				KeyValuePair<Person, ControlInput3D> keyValuePair = _securityEventSpawnedItems[ i ];
				if ( keyValuePair.Key == p ) {
					// The ControlInput3D comes from the character's GameObject. The pair is
					// rebuilt because KeyValuePair is immutable, and the new one replaces the null
					// placeholder stored by SpawnItem.
					ControlInput3D cp = visual.Character.gameObject.GetComponent<ControlInput3D>();

					cp.OnInputDownEvent += ZooEventWatcher_OnInputDownEvent;

					_securityEventSpawnedItems[i] = new KeyValuePair<Person, ControlInput3D>(p, cp);
				}

			}
		}
	}
}
