/*
 * Gets an animal through the server, either bought from the shop or claimed from the breeding
 * center or the genetic reserve, and puts it on the board. The constructor works out the source. A
 * parseable, non-empty cross-breed id marks the breeding center, a genetic-center animal with a
 * non-empty id marks the reserve, and otherwise the board picks a target habitat. BeginTask sends
 * the purchase, and OnRequestBuyAnimalShopResponse applies stats, user state and source-specific
 * cleanup and builds the result. EndTask then places the animal in a habitat slot or the
 * inventory. The base EndTask saves unless the animal came from the genetic reserve.
 */
using System;
using Framework.GUI;
using Framework.IO.DocumentService;
using Framework.Network;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Network;
using Game.Screens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Framework.Localize;
using UnityEngine;

namespace Game.Tasks
{
    /// <summary>
    /// Carries the outcome to the caller. Result holds the server code even on failure, and the two
    /// id fields echo what the task sent.
    /// </summary>
    public class BuyAnimalShopTaskResult : TaskResult
    {
        public Currency Cost;
        public AnimalInstance AnimalInstance;
        public string FromCrossBreedId;
        public string FromGeneticCenterId;
        public int Result;
        public ServerUserState NewServerUserState;
        public ZooStats statsChanged;

        public BuyAnimalShopTaskResult() : base()
        {
        }
    }

    public class BuyAnimalShopTask : ZooTask
    {
        private AnimalArchetype _archetype;
        private PlaceableBehaviour _placeableBehaviour;
        private HabitatInstance _habitatInstance;
        /// <summary>
        /// Id of the breeding slot's record in string form. It is sent as is and compared against
        /// the empty Guid's string when the reply arrives.
        /// </summary>
        private string _strFromCrossBreedId;
        private string _strFromGeneticCenterId;
        private bool _fromGeneticCenter;
        private bool _fromBreedingCenter;
        /// <summary>
        /// Kept so that, after success, the matching entry can be removed by reference from the
        /// reserve's request list.
        /// </summary>
        private AnimalInstance _fromGeneticCenterInstance;

        public BuyAnimalShopTask(AnimalArchetype archetype, string strFromCrossBreedId, AnimalInstance fromGeneticCenter = null)
        {
            _archetype = archetype;
            _strFromCrossBreedId = strFromCrossBreedId;
            _fromGeneticCenterInstance = fromGeneticCenter;

            Guid tmp = Guid.Empty;
            // A string that fails to parse, or that parses to Guid.Empty, counts as not coming
            // from the breeding center.
            if (GuidEx.TryParse(strFromCrossBreedId, out tmp) && tmp != Guid.Empty)
            {
                _fromBreedingCenter = true;
            } 
            else
            {
                _fromBreedingCenter = false;
            }

            if (fromGeneticCenter != null && fromGeneticCenter.Id != Guid.Empty)
            {
                //getting out animal from GeneticCenter : no target place
                _strFromGeneticCenterId = fromGeneticCenter.Id.ToString();
                // No habitat is targeted for a reserve animal. The response handler sends it to
                // the inventory, and EndTask skips placement because these references are null.
                _placeableBehaviour = null;
                _habitatInstance = null;

                _fromGeneticCenter = true;
            } 
            else
            {
                //normal case
                int index;
                // The board picks the slot for this archetype; the index is discarded here and
                // looked up again in EndTask. _habitatInstance becomes null if the chosen building
                // is not a habitat.
                _placeableBehaviour = Singleton<BoardBehaviour>.Instance.GetTargetPlaceableBehaviour(archetype, out index);
                _habitatInstance = _placeableBehaviour.BuildingInstance as HabitatInstance;
                _fromGeneticCenter = false;
            }
        }

        public override void BeginTask()
        {
            // Both center ids go with every purchase; a missing breeding center is sent as the
            // empty Guid's string.
            string genId = Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.Id.ToString();
            string breedId = (Singleton<BoardBehaviour>.Instance.ZooBoard.BreedingCenter != null) ? (Singleton<BoardBehaviour>.Instance.ZooBoard.BreedingCenter.Id.ToString()) : (Guid.Empty.ToString());

            // The archetype counts as a hybrid when it appears among the animal document's
            // children.
            bool isHybrid = Singleton<BoardBehaviour>.Instance.AnimalDoc.ChildrenData.ContainsKey(_archetype.Id);
            // Guid.Empty stands for "no target habitat", and _strFromGeneticCenterId stays null
            // unless the constructor set it.
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandBuyAnimalShop(_archetype.Id, (_habitatInstance != null) ? (_habitatInstance.Id) : Guid.Empty, _strFromCrossBreedId, _strFromGeneticCenterId, breedId, genId, isHybrid), new NetworkScheduler.MessageResponseHandler(this.OnRequestBuyAnimalShopResponse));
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            // Placement happens only for a successful purchase that had a target habitat, which
            // rules out genetic-reserve claims.
            BuyAnimalShopTaskResult taskResult = this._result as BuyAnimalShopTaskResult;
            if (taskResult.IsOK && _habitatInstance != null && _placeableBehaviour != null)
            {
                int index;
                // The target is looked up again now, so the slot reflects the board when the task
                // ends rather than when it was built.
                PlaceableBehaviour placeableBehaviour = Singleton<BoardBehaviour>.Instance.GetTargetPlaceableBehaviour(_archetype, out index);
                bool haveAnimalCapUpgrade = Singleton<BoardBehaviour>.Instance.HaveAnimalCapUpgrade(placeableBehaviour);
                // Four slots with the cap upgrade, three without. Without the upgrade, 4 - 1 = 3,
                // so only indices 0 to 2 are accepted.
                int max_instances = 4 - ((haveAnimalCapUpgrade) ? 0 : 1);

                // A valid slot adds the animal to the board, its behaviour and the habitat's list;
                // any other index sends it to the inventory.
                if (index >= 0 && index < max_instances)
                {
                    Singleton<BoardBehaviour>.Instance.ZooBoard.AddInstance(taskResult.AnimalInstance);
                    Singleton<BoardBehaviour>.Instance.AddAnimal(taskResult.AnimalInstance, _archetype, placeableBehaviour, index, true);
                    Singleton<BoardBehaviour>.Instance.ZooBoard.HabitatInstances[(placeableBehaviour.BuildingInstance as HabitatInstance).Id].AddAnimalInstance(taskResult.AnimalInstance);
                }
                else
                {
                    // Once the animal is in inventory, the popup text depends on the upgrade. With
                    // it, the habitat is simply full; without it, the message points to the
                    // missing fourth slot.
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(taskResult.AnimalInstance);
                    if (haveAnimalCapUpgrade)
                    {
                        ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                        popup.ConfigureNotification(Singleton<LocalizeManager>.Instance.GetText("_TO_INVENTORY_NO_SPACE"), "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);
                        popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                    }
                    else
                    {
                        ScreenControllerPopupGeneric popup = ScreenControllerPopupGeneric.GetGlobal();
                        popup.ConfigureNotification(Singleton<LocalizeManager>.Instance.GetText("_NO_SPACE_FOURTH_ANIMAL"), "_ACCEPT", ScreenViewPopupGeneric.CharacterType.None);
                        popup.ShowWithoutTransition(ScreenChannels.POPUPMESSAGES);
                    }
                }
            }

            // The caller's bSave is ignored. Genetic-reserve claims end with saving off, and every
            // other purchase ends with it on.
            base.EndTask(!_fromGeneticCenter);
        }

        private void OnRequestBuyAnimalShopResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);

            // Finished on every reply. For a non-zero code _result is set below; for other message
            // states it is left unset.
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();
                if (result == 0)
                {
                    // Starts false and becomes true only when the checks below pass.
                    bool isOK = false;
                    try
                    {
                        string objectStr = message.JSONResponse["Currency"].Value<string>();
                        Currency currency = JsonConvert.DeserializeObject<Currency>(objectStr, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));

                        // Success needs either a cross-breed id other than the empty Guid's
                        // string, or a positive coin or premium cost. For example, a shop buy
                        // reported with zero cost and no cross-breed id leaves isOK false.
                        if (_strFromCrossBreedId != Guid.Empty.ToString() || (currency != null && (currency.Coins > 0.0f || currency.PremiumCoins > 0.0f)))
                        {
                            isOK = true;
                        }

                        string objectDataStr = message.JSONResponse["AnimalInstance"].Value<string>();
                        AnimalInstance instance = JsonConvert.DeserializeObject<AnimalInstance>(objectDataStr, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));

                        // Animal can be null
                        if (instance == null)
                        {
                            // Without an animal instance the purchase counts as failed, whatever
                            // the cost.
                            isOK = false;
                        }

                        string userStateJson = message.JSONResponse["ServerUserState"].Value<string>();
                        // User state and stats also arrive as nested JSON strings, deserialized
                        // through CommandBuilder.
                        ServerUserState serverUserState = CommandBuilder.Deserialize<ServerUserState>(userStateJson);
                        string statsChanged = message.JSONResponse["ZooStats"].Value<string>();
                        ZooStats stats = CommandBuilder.Deserialize<ZooStats>(statsChanged);

                        BuyAnimalShopTaskResult taskResult = new BuyAnimalShopTaskResult { IsOK = isOK
                                                                                            ,Cost = currency
                                                                                            ,AnimalInstance = instance
                                                                                            ,FromCrossBreedId = _strFromCrossBreedId
                                                                                            ,FromGeneticCenterId = _strFromGeneticCenterId
                                                                                            ,Result = result
                                                                                            ,NewServerUserState = serverUserState 
                                                                                            ,statsChanged = stats};
                        // The result is stored before the board updates below, so it stays in
                        // place if a later step throws.
                        _result = taskResult;

                        // Apply stats
                        Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(stats);
                        // Stats and user state are applied whenever the code is 0, even when isOK
                        // came out false.
                        Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                        // Collections are re-checked after the stat deltas land, so they see the
                        // updated totals.
                        Singleton<BoardBehaviour>.Instance.MissionManager.CheckCollections();
                        Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(taskResult.NewServerUserState);

                        // Game stats
                        if (isOK)
                        {
                            // Breeding cleanup clears the slot that held this breed and releases
                            // both parents from breeding. It then removes the breed record from
                            // the board.
                            if (_fromBreedingCenter)
                            {
                                BreedingCenterInstance breedCenter = Singleton<BoardBehaviour>.Instance.ZooBoard.BreedingCenter;

                                if (breedCenter != null)
                                {
                                    Guid id = Guid.Empty;
                                    if (GuidEx.TryParse(taskResult.FromCrossBreedId, out id))
                                    {
                                        for (int i = 0; i < breedCenter.BreedSlots.Count; ++i)
                                        {
                                            // Only unlocked slots pointing at this breed id are
                                            // cleared. The loop keeps going after a match, so
                                            // every such slot is cleared.
                                            if (breedCenter.BreedSlots[i].bUnlocked && breedCenter.BreedSlots[i].BreedInstanceId == id)
                                            {
                                                // The breed record is read by the slot's id from the
                                                // board's breed collection.
                                                BreedInstance breed = Singleton<BoardBehaviour>.Instance.ZooBoard.BreedInstances[id];

                                                AnimalInstance animalInstance1 = null;
                                                AnimalInstance animalInstance2 = null;

                                                // Both parents' flags are cleared only if both are
                                                // still present among the board's animals; the slot
                                                // and record are cleared either way.
                                                if (Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(breed.Animal1Id, out animalInstance1) &&
                                                    Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(breed.Animal2Id, out animalInstance2))
                                                {
                                                    animalInstance1.IsBreeding = false;
                                                    animalInstance2.IsBreeding = false;
                                                }

                                                // Emptying the slot id frees the slot before the
                                                // breed record itself is removed.
                                                breedCenter.BreedSlots[i].BreedInstanceId = Guid.Empty;
                                                Singleton<BoardBehaviour>.Instance.ZooBoard.RemoveInstance(breed);
                                            }
                                        }
                                    }
                                }

                                // Analytics are logged only when the cost holds some value, so
                                // free claims are not recorded as sinks.
                                if (currency.HasAnyValue)
                                {
                                    GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.Breeding, instance, currency);
                                }
                            }
                            else if (_fromGeneticCenter)
                            {
                                // The claimed animal and its price are removed at the same
                                // position, which keeps the two request lists aligned. Matching is
                                // by reference and stops at the first hit.
                                for (int i = 0; i < Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals.Count; i++)
                                {
                                    if (_fromGeneticCenterInstance == Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals[i])
                                    {
                                        Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListAnimals.RemoveAt(i);
                                        Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.RequestListPrices.RemoveAt(i);
                                        break;
                                    }
                                }

                                // Reserve animals always go to the inventory rather than a
                                // habitat, and they count as rescued for missions.
                                Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(instance);
                                Singleton<BoardBehaviour>.Instance.MissionManager.AnimalRescued(instance.ArchetypeID);

                                if (currency.HasAnyValue)
                                {
                                    GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.BuyGenetic, instance, currency);
                                }
                            }
                            else if (currency.HasAnyValue)
                            {
                                // A plain shop purchase with a cost is logged as a regular animal
                                // buy.
                                GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.BuyAnimal, instance, currency);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are logged, and the task stays finished with whatever _result
                        // was stored before the throw.
                        Debug.LogException(e);
                    }
                }
                else
                {
                    // A non-zero code still produces a failed result carrying the code, an empty
                    // Currency and the echoed ids, so EndTask has a result to read.
                    _result = new BuyAnimalShopTaskResult { IsOK = false
                                                          , Cost = new Currency()
                                                          , AnimalInstance = null
                                                          , FromCrossBreedId = _strFromCrossBreedId
                                                          , FromGeneticCenterId = _strFromGeneticCenterId
                                                          , Result = result };
                }
            }
            else
            {
            }
        }

        /// <summary>
        /// Tells the base task which result type this task produces.
        /// </summary>
        protected override Type GetResultType()
        {
            return typeof(BuyAnimalShopTaskResult);
        }
    }
}
