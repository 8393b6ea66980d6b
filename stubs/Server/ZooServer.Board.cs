// Stand-in for the game's server: the board commands (buying, placing and editing, collecting,
// construction, slots, services, crops and investigations, biome).
using System;
using System.Collections.Generic;
using Game;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Network;

public partial class ZooServer
{
    #region Buying
    protected override int DoCommandBuyMapItemShop(string strUserGuid, string archetypeID, int strBoardTileX, int strBoardTileY, string strFromCrossBreedGuid, string strBreedingCenterGuid, List<int> tilesInfo, bool isHybrid, out ArchetypeInstance archetypeInstance, out ArchetypeInstance extraInstance, out Currency cost, out ServerUserState userState, out ZooStats statsChanged)
    {
        archetypeInstance = null;
        extraInstance = null;
        cost = new Currency();
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        // An animal comes with a new habitat of its kind, which is what gets placed.
        AnimalArchetype animal = Arch(archetypeID) as AnimalArchetype;
        PlaceableArchetype placeable = animal != null ? Arch(animal.HabitatID) as PlaceableArchetype : Arch(archetypeID) as PlaceableArchetype;
        if (placeable == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        BreedInstance breed;
        int result = TakeBreed(user, strFromCrossBreedGuid, archetypeID, out breed);
        cost = breed != null ? new Currency() : PriceOf(Arch(archetypeID), user.User);
        result = result != Ok ? result : Pay(user, cost);
        if (result != Ok)
        {
            return Fail(result);
        }

        BuildingInstance building = Place(user, (BuildingInstance)NewInstance(placeable), strBoardTileX, strBoardTileY);
        archetypeInstance = building;
        if (animal != null)
        {
            AnimalInstance newAnimal = NewAnimal(animal);
            AddToBoard(user, newAnimal);
            ((HabitatInstance)building).AddAnimalInstance(newAnimal);
            archetypeInstance = newAnimal;
            extraInstance = building;
            Give(user, new Currency { Experience = breed != null ? animal.XPBreeding : animal.XPBuying });
        }
        else if (building.ConstructionState == BuildingInstance.eConstructionState.Operative)
        {
            Give(user, new Currency { Experience = placeable.XP });
        }
        Refresh(user, building);
        ZooBoard.ApplyRoadsValidate(user.Board.Roads, tilesInfo ?? new List<int>());
        userState = State(user, building);
        return Ok;
    }

    protected override int DoCommandBuyAnimalShop(string strUserGuid, string archetypeID, string habitatInstanceGuid, string strFromCrossBreedGuid, string strFromGeneticCenterGuid, string strBreedingCenterGuid, string strGeneticCenterGuid, bool isHybrid, out AnimalInstance animalInstanceGuid, out Currency cost, out ServerUserState userState, out ZooStats statsChanged)
    {
        animalInstanceGuid = null;
        cost = new Currency();
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        AnimalArchetype animal = Arch(archetypeID) as AnimalArchetype;
        if (user == null || animal == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        Guid fromReserve;
        if (Guid.TryParse(strFromGeneticCenterGuid, out fromReserve) && fromReserve != Guid.Empty)
        {
            int bought = BuyFromReserve(user, fromReserve, out animalInstanceGuid, out cost);
            userState = State(user);
            return Fail(bought);
        }

        BreedInstance breed;
        int result = TakeBreed(user, strFromCrossBreedGuid, archetypeID, out breed);
        cost = breed != null ? new Currency() : PriceOf(animal, user.User);
        result = result != Ok ? result : Pay(user, cost);
        if (result != Ok)
        {
            return Fail(result);
        }

        animalInstanceGuid = NewAnimal(animal);
        HabitatInstance habitat = Instance<HabitatInstance>(user, habitatInstanceGuid);
        bool fits = habitat != null && habitat.ArchetypeID == animal.HabitatID && user.Board.Instances.ContainsKey(habitat.Id) && habitat.AnimalCount() < AnimalCap(user, habitat);
        if (fits)
        {
            AddToBoard(user, animalInstanceGuid);
            habitat.AddAnimalInstance(animalInstanceGuid);
            Refresh(user, habitat);
        }
        else
        {
            user.Board.ZooInventory.AddInstancePublic(animalInstanceGuid);
        }
        Give(user, new Currency { Experience = breed != null ? animal.XPBreeding : animal.XPBuying });
        userState = fits ? State(user, habitat) : State(user);
        return Ok;
    }

    /// <summary>
    /// A habitat holds three animals, four with its kind's animal cap upgrade.
    /// </summary>
    private int AnimalCap(ZooUser user, HabitatInstance habitat)
    {
        HabitatArchetype archetype = Arch(habitat.ArchetypeID) as HabitatArchetype;
        return archetype != null && ZooBoard.HaveAnimalCapUpgrade(archetype.HabitatType, Upgrades(user)) ? 4 : 3;
    }

    /// <summary>
    /// Puts a new building on the board; one with a deploy time starts in construction.
    /// </summary>
    private BuildingInstance Place(ZooUser user, BuildingInstance building, int x, int y)
    {
        UpgradeableArchetype archetype = Arch(building.ArchetypeID) as UpgradeableArchetype;
        bool builds = archetype != null && archetype.DeployTime > 0 && !(building is HabitatInstance);
        building.X = x;
        building.Y = y;
        building.PlacedInMap = true;
        building.ConstructionState = builds ? BuildingInstance.eConstructionState.InConstruction : BuildingInstance.eConstructionState.Operative;
        building.DateToInaugurate = DateTime.UtcNow.AddSeconds(builds ? archetype.DeployTime : 0);
        user.User.IsBuilding |= builds;
        AddToBoard(user, building);
        return building;
    }

    /// <summary>
    /// A newborn is collected from its finished breed: the nest is freed and the parents stop
    /// breeding. No guid means the purchase is not a birth.
    /// </summary>
    private int TakeBreed(ZooUser user, string strBreedGuid, string archetypeID, out BreedInstance breed)
    {
        breed = null;
        Guid id;
        if (!Guid.TryParse(strBreedGuid, out id) || id == Guid.Empty)
        {
            return Ok;
        }
        BreedInstance found = Instance<BreedInstance>(user, strBreedGuid);
        if (found == null || found.ChildId != archetypeID)
        {
            return Fail(found == null ? NetworkConstantsZoo.k_Result_DataNotPresent : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        if (found.DateToCollect > DateTime.UtcNow)
        {
            return Fail(NetworkConstantsZoo.k_Result_DateTimeNotMetYet);
        }
        foreach (ArchetypeInstance instance in user.Board.Instances.Values)
        {
            BreedingCenterInstance center = instance as BreedingCenterInstance;
            foreach (BreedSlot slot in center != null ? center.BreedSlots : new List<BreedSlot>())
            {
                slot.BreedInstanceId = slot.BreedInstanceId == id ? Guid.Empty : slot.BreedInstanceId;
            }
        }
        foreach (AnimalInstance parent in new[] { Instance<AnimalInstance>(user, found.Animal1Id.ToString()), Instance<AnimalInstance>(user, found.Animal2Id.ToString()) })
        {
            if (parent != null)
            {
                parent.IsBreeding = false;
            }
        }
        user.Board.Instances.Remove(id);
        breed = found;
        return Ok;
    }
    #endregion

    #region Edition mode
    protected override int DoCommandUpdateMapItemsPosition(string strUserGuid, UpdateEditionModeTaskSendInfo updateEditionModeTaskSendInfo, out List<HabitatInstance> listHabitatsModifiedInServer, out List<HabitatInstance> listHabitatsCreatedInServer, out List<DecorationInstance> listDecorationsModifiedInServer, out ServerUserState userState, out ZooStats statsChanged)
    {
        listHabitatsModifiedInServer = new List<HabitatInstance>();
        listHabitatsCreatedInServer = new List<HabitatInstance>();
        listDecorationsModifiedInServer = new List<DecorationInstance>();
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        if (user == null || updateEditionModeTaskSendInfo == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        ApplyEdition(user, updateEditionModeTaskSendInfo, listHabitatsModifiedInServer, listHabitatsCreatedInServer, listDecorationsModifiedInServer);
        userState = State(user, listHabitatsModifiedInServer.ToArray());
        return Ok;
    }

    /// <summary>
    /// Applies an edition of the board as the client sends it: what was moved, what went to or
    /// came from the inventory, habitats created and removed, animals moved between habitats or
    /// set free, roads, and which decorations improve which habitats.
    /// </summary>
    private void ApplyEdition(ZooUser user, UpdateEditionModeTaskSendInfo info, List<HabitatInstance> modified, List<HabitatInstance> created, List<DecorationInstance> decorations)
    {
        MoveItems(user, info, created);
        MoveAnimals(user, info, modified);
        ZooBoard.ApplyRoadsValidate(user.Board.Roads, info._tiles ?? new List<int>());
        user.Board.RoadsType = info._roadType;
        foreach (KeyValuePair<Guid, List<Guid>> pair in info._decorationsInprovingHabitats ?? new SerializableDictionary<Guid, List<Guid>>())
        {
            ImproveHabitat(user, Instance<HabitatInstance>(user, pair.Key.ToString()), pair.Value, modified, decorations);
        }
        foreach (HabitatInstance habitat in modified)
        {
            Refresh(user, habitat);
        }
    }

    private void MoveItems(ZooUser user, UpdateEditionModeTaskSendInfo info, List<HabitatInstance> created)
    {
        ZooBoard board = user.Board;
        foreach (ArchetypeInstance habitat in info._deletedHabitats)
        {
            board.Instances.Remove(habitat.Id);
        }
        foreach (Game.Network.CommandData.MapItemPosition item in info._elementsToInventory)
        {
            ArchetypeInstance instance = Instance<ArchetypeInstance>(user, item.Id);
            if (instance != null && board.Instances.Remove(instance.Id))
            {
                board.ZooInventory.AddInstancePublic(instance);
            }
        }
        foreach (Game.Network.CommandData.MapItemPosition item in info._elementsFromInventory)
        {
            Guid id;
            Move(Guid.TryParse(item.Id, out id) ? TakeFromInventory(user, id) : null, item, user);
        }
        foreach (Game.Network.CommandData.MapItemPosition item in info._decorationsFromInventory)
        {
            // A decoration is kept in the inventory as a count; placing one makes its instance.
            DecorationArchetype archetype = Arch(item.ArchetypeID) as DecorationArchetype;
            Guid id;
            if (archetype != null && board.ZooInventory.DecorationItems.ContainsKey(archetype.Id) && Guid.TryParse(item.Id, out id))
            {
                board.ZooInventory.RemoveDecoration(archetype.Id);
                ArchetypeInstance decoration = NewInstance(archetype);
                decoration.Id = id;
                ((BuildingInstance)decoration).ConstructionState = BuildingInstance.eConstructionState.Operative;
                Move(decoration, item, user);
            }
        }
        foreach (ArchetypeInstance instance in info._createdHabitats)
        {
            HabitatInstance habitat = (HabitatInstance)instance;
            habitat.ConstructionState = BuildingInstance.eConstructionState.Operative;
            habitat.DateToInaugurate = DateTime.UtcNow;
            AddToBoard(user, habitat);
            created.Add(habitat);
        }
        foreach (Game.Network.CommandData.MapItemPosition item in info._archetypeInstances)
        {
            ArchetypeInstance instance = Instance<ArchetypeInstance>(user, item.Id);
            if (instance != null && board.Instances.ContainsKey(instance.Id))
            {
                Move(instance, item, user);
            }
        }
    }

    private void MoveAnimals(ZooUser user, UpdateEditionModeTaskSendInfo info, List<HabitatInstance> modified)
    {
        foreach (KeyValuePair<Guid, Guid> pair in info._animalsRemovedFromHabitats)
        {
            HabitatInstance habitat = Instance<HabitatInstance>(user, pair.Value.ToString());
            AnimalInstance animal = Instance<AnimalInstance>(user, pair.Key.ToString());
            if (habitat != null && animal != null)
            {
                habitat.RemoveAnimalInstance(animal);
                Touch(modified, habitat);
            }
        }
        foreach (KeyValuePair<Guid, Guid> pair in info._animalsAddedToHabitats)
        {
            HabitatInstance habitat = Instance<HabitatInstance>(user, pair.Value.ToString());
            AnimalInstance animal = Instance<AnimalInstance>(user, pair.Key.ToString());
            if (habitat != null && animal != null && !habitat.ListAnimalIds.Contains(animal.Id))
            {
                AddToBoard(user, TakeFromInventory(user, animal.Id) ?? animal);
                habitat.AddAnimalInstance(animal);
                Touch(modified, habitat);
            }
        }
        foreach (Game.Network.CommandData.MapItemPosition item in info._animalsSetFree)
        {
            Touch(modified, SetFree(user, Instance<AnimalInstance>(user, item.Id)));
        }
    }

    /// <summary>
    /// The decorations now improving the habitat, as the client worked them out.
    /// </summary>
    private static void ImproveHabitat(ZooUser user, HabitatInstance habitat, List<Guid> decorationIds, List<HabitatInstance> modified, List<DecorationInstance> decorations)
    {
        if (habitat == null || decorationIds == null)
        {
            return;
        }
        habitat.DecorationsImproving = new List<Guid>(decorationIds);
        Touch(modified, habitat);
        foreach (Guid decorationId in decorationIds)
        {
            DecorationInstance decoration = Instance<DecorationInstance>(user, decorationId.ToString());
            if (decoration != null && !decoration.HabitatsImproved.Contains(habitat.Id))
            {
                decoration.HabitatsImproved.Add(habitat.Id);
                decorations.Add(decoration);
            }
        }
    }

    private static void Move(ArchetypeInstance instance, Game.Network.CommandData.MapItemPosition item, ZooUser user)
    {
        if (instance != null)
        {
            instance.X = item.X;
            instance.Y = item.Y;
            instance.PlacedInMap = true;
            AddToBoard(user, instance);
        }
    }

    private static void Touch(List<HabitatInstance> modified, HabitatInstance habitat)
    {
        if (habitat != null && !modified.Contains(habitat))
        {
            modified.Add(habitat);
        }
    }
    #endregion

    #region Collecting
    protected override int DoCommandReclaimMapItem(string strUserGuid, string strForeignerGuid, string strArchetypeInstanceGuid, string strSlotGuid, out Currency reward, out List<Guid> claimedItems, out ServerUserState userState, out ZooStats statsChanged)
    {
        reward = new Currency();
        claimedItems = new List<Guid>();
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        Guid foreigner;
        int result = Guid.TryParse(strForeignerGuid, out foreigner) && foreigner != Guid.Empty
            ? VisitReward(user, foreigner, strArchetypeInstanceGuid, reward)
            : Collect(user, Instance<BuildingInstance>(user, strArchetypeInstanceGuid), strSlotGuid, reward, claimedItems);
        if (result != Ok)
        {
            return Fail(result);
        }
        Give(user, reward);
        user.User.CoinsGenerated += (int)reward.Coins;
        userState = State(user, Instance<BuildingInstance>(user, strArchetypeInstanceGuid));
        return Ok;
    }

    /// <summary>
    /// Empties a producing building: habitats and shops pay coins (habitats also their share of
    /// experience), the wonder premium coins, the hothouse and the investigation centre the food of
    /// their finished crops (or the one in the given slot) and investigations, which the zoo then
    /// owns as upgrades.
    /// </summary>
    private int Collect(ZooUser user, BuildingInstance building, string strSlotGuid, Currency reward, List<Guid> claimedItems)
    {
        if (building == null || !user.Board.Instances.ContainsKey(building.Id))
        {
            return NetworkConstantsZoo.k_Result_DataNotPresent;
        }
        if (building is HothouseInstance || building is InvestigationCenterInstance)
        {
            // The investigation centre sends the gate's id in the slot's place.
            reward.Food = Harvest(user, building, building is HothouseInstance ? strSlotGuid : null, claimedItems);
            return Ok;
        }
        if (!(building is HabitatInstance || building is ShopInstance || building is WonderInstance))
        {
            return NetworkConstantsZoo.k_Result_InvalidParameter;
        }
        DateTime now = DateTime.UtcNow;
        float accrued = Accrued(user, building, now);
        int amount = (int)accrued;
        building.CoinsAccumulated = accrued - amount;
        building.LastCoinsAccumDate = now;
        HabitatInstance habitat = building as HabitatInstance;
        if (building is WonderInstance)
        {
            reward.PremiumCoins = amount;
        }
        else
        {
            reward.Coins = amount;
        }
        if (habitat != null && habitat.CapCoins >= 1)
        {
            reward.Experience = (int)(habitat.XPCap * amount / habitat.CapCoins);
        }
        return Ok;
    }

    private float Harvest(ZooUser user, BuildingInstance building, string strSlotGuid, List<Guid> claimedItems)
    {
        Guid onlySlot;
        bool oneSlot = Guid.TryParse(strSlotGuid, out onlySlot) && onlySlot != Guid.Empty;
        float food = 0;
        HothouseInstance hothouse = building as HothouseInstance;
        InvestigationCenterInstance center = building as InvestigationCenterInstance;
        int slots = hothouse != null ? hothouse.CropSlots.Count : center.InvestigationSlots.Count;
        for (int i = 0; i < slots; i++)
        {
            Guid id = hothouse != null ? hothouse.CropSlots[i].CropsInstanceId : center.InvestigationSlots[i].InvestigationInstanceId;
            ArchetypeInstance item;
            if ((oneSlot && id != onlySlot) || !user.Board.Instances.TryGetValue(id, out item) || ReadyAt(item) > DateTime.UtcNow)
            {
                continue;
            }
            food += hothouse != null ? ((CropsArchetype)Arch(item.ArchetypeID)).Food : ((InvestigationArchetype)Arch(item.ArchetypeID)).Value1;
            claimedItems.Add(id);
            user.Board.Instances.Remove(id);
            if (hothouse != null)
            {
                hothouse.CropSlots[i].CropsInstanceId = Guid.Empty;
            }
            else
            {
                center.InvestigationSlots[i].InvestigationInstanceId = Guid.Empty;
                // ZooBoard.AddBoughtUpgrade also tells the client's mission manager.
                if (!user.Board.BoughtUpgrades.Contains(item.ArchetypeID))
                {
                    user.Board.BoughtUpgrades.Add(item.ArchetypeID);
                }
            }
        }
        return food;
    }

    private static DateTime ReadyAt(ArchetypeInstance item)
    {
        return item is CropInstance ? ((CropInstance)item).DateToCollect : ((InvestigationInstance)item).DateToCollect;
    }

    protected override int DoCommandAutoCollect(string strUserGuid, string strDeviceID, AutoCollectRequest request, out AutoCollectResponse response, out ZooStats statsChanged)
    {
        response = new AutoCollectResponse();
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        if (user == null || request == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        AutoCollectInfo info = user.Board.AutoCollect;
        DateTime now = DateTime.UtcNow;
        int result = request.Request == AutoCollectRequest.RequestType.BuyAutoCollect ? BuyAutoCollect(user, request.AutoCollectBuyIndex, response)
                   : request.Request != AutoCollectRequest.RequestType.DoAutoCollect ? NetworkConstantsZoo.k_Result_InvalidParameter
                   : info.AutoCollectStartDate > now || info.AutoCollectStopDate <= info.AutoCollectStartDate ? NetworkConstantsZoo.k_Result_AutoCollectNotActive
                   : AutoCollectAll(user, request, response);
        response.DateStartAutoCollect = info.AutoCollectStartDate;
        response.DateStopAutoCollect = info.AutoCollectStopDate;
        response.NewServerUserState = State(user);
        return Fail(result);
    }

    /// <summary>
    /// Buys the tier's time (Autocollectible{n}Time seconds for Autocollectible{n}Cost premium
    /// coins), added after any time still running.
    /// </summary>
    private int BuyAutoCollect(ZooUser user, int index, AutoCollectResponse response)
    {
        if (index < 0 || index >= (int)Param(GameConstants.StrNumAutoCollectibles))
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        Currency cost = new Currency { PremiumCoins = Param(GameConstants.GetAutoCollectibleCostStr(index)) };
        int result = Pay(user, cost);
        if (result != Ok)
        {
            return Fail(result);
        }
        AutoCollectInfo info = user.Board.AutoCollect;
        DateTime now = DateTime.UtcNow;
        bool running = info.AutoCollectStopDate > now && info.AutoCollectStartDate <= now;
        info.AutoCollectStartDate = running ? info.AutoCollectStartDate : now;
        info.AutoCollectStopDate = (running ? info.AutoCollectStopDate : now).AddSeconds(Param(GameConstants.GetAutoCollectibleTimeStr(index)));
        response.Cost = cost;
        return Ok;
    }

    private int AutoCollectAll(ZooUser user, AutoCollectRequest request, AutoCollectResponse response)
    {
        response.Cost = new Currency();
        response.Collected = new Currency();
        response.HabitatsModified = new List<HabitatInstance>();
        response.ShopsModified = new List<ShopInstance>();
        List<Guid> ids = new List<Guid>(request.ListHabitats ?? new List<Guid>());
        ids.AddRange(request.ListShops ?? new List<Guid>());
        foreach (Guid id in ids)
        {
            BuildingInstance building = Instance<BuildingInstance>(user, id.ToString());
            Currency collected = new Currency();
            if ((building is HabitatInstance || building is ShopInstance) && Collect(user, building, null, collected, new List<Guid>()) == Ok)
            {
                response.Collected = response.Collected + collected;
                if (building is HabitatInstance)
                {
                    response.HabitatsModified.Add((HabitatInstance)building);
                }
                else
                {
                    response.ShopsModified.Add((ShopInstance)building);
                }
            }
        }
        Give(user, response.Collected);
        user.User.CoinsGenerated += (int)response.Collected.Coins;
        return Ok;
    }
    #endregion

    #region Construction, time and slots
    protected override int DoCommandDeployBuilding(string strUserGuid, string strItemId, out ServerUserState userState, out ZooStats statsChanged)
    {
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        BuildingInstance building = user == null ? null : Instance<BuildingInstance>(user, strItemId);
        if (building == null || building.ConstructionState == BuildingInstance.eConstructionState.Operative)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : building == null ? NetworkConstantsZoo.k_Result_DataNotPresent : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        if (building.DateToInaugurate > DateTime.UtcNow)
        {
            return Fail(NetworkConstantsZoo.k_Result_DateTimeNotMetYet);
        }
        building.Deploy();
        building.LastCoinsAccumDate = DateTime.UtcNow;
        user.User.IsBuilding = false;
        Refresh(user, building);
        Give(user, new Currency { Experience = ((UpgradeableArchetype)Arch(building.ArchetypeID)).XP });
        userState = State(user, building);
        return Ok;
    }

    protected override int DoCommandSkipTime(string strUserGuid, string strInstanceGuid, string strBuildingArchetype, string strSkipTimeParam, int iSkipTimeCost, out DateTime now, out DateTime expireDate, out ZooStats statsChanged)
    {
        now = DateTime.UtcNow;
        expireDate = now;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        NetworkConstantsZoo.eSkipTimeParam skip;
        if (user == null || iSkipTimeCost < 0 || !Enum.TryParse(strSkipTimeParam, out skip))
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        ArchetypeInstance instance = Instance<ArchetypeInstance>(user, strInstanceGuid);
        MissionInstance mission = skip == NetworkConstantsZoo.eSkipTimeParam.SkipMissionObjective ? MissionOfObjective(user, strInstanceGuid) : null;
        if (instance == null && mission == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        // The client shows the price and subtracts the same amount when the answer comes.
        int result = Pay(user, new Currency { PremiumCoins = iSkipTimeCost });
        if (result != Ok)
        {
            return Fail(result);
        }
        switch (skip)
        {
            case NetworkConstantsZoo.eSkipTimeParam.SkipConstructionTime: ((BuildingInstance)instance).DateToInaugurate = now; break;
            case NetworkConstantsZoo.eSkipTimeParam.SkipCrossBreed: ((BreedInstance)instance).DateToCollect = now; break;
            case NetworkConstantsZoo.eSkipTimeParam.SkipCrop: ((CropInstance)instance).DateToCollect = now; break;
            case NetworkConstantsZoo.eSkipTimeParam.SkipInvestigationTime: ((InvestigationInstance)instance).DateToCollect = now; break;
            case NetworkConstantsZoo.eSkipTimeParam.SkipMissionObjective: SkipObjective(mission, strInstanceGuid); break;
        }
        return Ok;
    }

    protected override int DoCommandUnlockSlot(string strUserGuid, string strInstanceGuid, string strUnlockSlotParam, int iUnlockSlotNumber, out Currency cost, out ZooStats statsChanged)
    {
        cost = new Currency();
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        NetworkConstantsZoo.eUnlockSlotParam slot;
        if (user == null || !Enum.TryParse(strUnlockSlotParam, out slot))
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        if (slot == NetworkConstantsZoo.eUnlockSlotParam.UnlockRegionSlot)
        {
            return UnlockRegion(user, iUnlockSlotNumber, out cost);
        }
        ArchetypeInstance building = Instance<ArchetypeInstance>(user, strInstanceGuid);
        bool? locked = SlotLocked(building, iUnlockSlotNumber, false);
        if (locked != true)
        {
            return Fail(locked == null ? NetworkConstantsZoo.k_Result_DataNotPresent : NetworkConstantsZoo.k_Result_SlotIsOccupied);
        }
        string key = "Slot" + building.ArchetypeID + iUnlockSlotNumber;
        cost = new Currency { Coins = Param(key + "Coins"), PremiumCoins = Param(key + "Tickets") };
        int result = Pay(user, cost);
        if (result == Ok)
        {
            SlotLocked(building, iUnlockSlotNumber, true);
        }
        return Fail(result);
    }

    /// <summary>
    /// A land expansion costs the "Land{n}" archetype, n counting the regions bought after the
    /// starting four.
    /// </summary>
    private int UnlockRegion(ZooUser user, int region, out Currency cost)
    {
        cost = new Currency();
        RegionMap regions = user.Board.RegionMap;
        ExpansionArchetype land = Arch("Land" + (regions.GetUnlockedRegionCount() - 3)) as ExpansionArchetype;
        if (land == null || region < 0 || regions.IsUnlocked(region))
        {
            return Fail(land == null ? NetworkConstantsZoo.k_Result_DataNotPresent : NetworkConstantsZoo.k_Result_SlotIsOccupied);
        }
        cost = land.Cost;
        int result = Pay(user, cost);
        if (result == Ok)
        {
            regions.UnlockRegion(region);
            Give(user, new Currency { Experience = land.Xp });
        }
        return Fail(result);
    }

    /// <summary>
    /// Whether the building's slot n is locked (null when there is no such slot); unlock opens it.
    /// </summary>
    private static bool? SlotLocked(ArchetypeInstance building, int n, bool unlock)
    {
        HothouseInstance hothouse = building as HothouseInstance;
        BreedingCenterInstance breeding = building as BreedingCenterInstance;
        GeneticReserveInstance reserve = building as GeneticReserveInstance;
        InvestigationCenterInstance investigation = building as InvestigationCenterInstance;
        int count = hothouse != null ? hothouse.CropSlots.Count : breeding != null ? breeding.BreedSlots.Count
                  : reserve != null ? reserve.DonateSlots.Count : investigation != null ? investigation.InvestigationSlots.Count : 0;
        if (n < 0 || n >= count)
        {
            return null;
        }
        if (hothouse != null) { hothouse.CropSlots[n].bUnlocked |= unlock; return !hothouse.CropSlots[n].bUnlocked; }
        if (breeding != null) { breeding.BreedSlots[n].bUnlocked |= unlock; return !breeding.BreedSlots[n].bUnlocked; }
        if (reserve != null) { reserve.DonateSlots[n].bUnlocked |= unlock; return !reserve.DonateSlots[n].bUnlocked; }
        investigation.InvestigationSlots[n].bUnlocked |= unlock;
        return !investigation.InvestigationSlots[n].bUnlocked;
    }
    #endregion

    #region Services, crops, investigations, biome
    protected override int DoCommandBuyServiceItem(string strUserGuid, string stritemId, string strHabitatArchetypeId, List<Guid> affectedBuildings, List<Guid> affectedHabitats, out ServerUserState userState, out ZooStats statsChanged)
    {
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        BuildingElementArchetype item = Arch(stritemId) as BuildingElementArchetype;
        if (user == null || item == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        if (Upgrades(user).Contains(item.Id))
        {
            return Fail(NetworkConstantsZoo.k_Result_AlreadyAtMaxLevel);
        }
        int result = Pay(user, item.Cost);
        if (result != Ok)
        {
            return Fail(result);
        }
        user.Stats.SetSpecificStat(ZooStats.eStat.HabitatUpgradesBought, item.Id, 1);
        statsChanged.SetSpecificStat(ZooStats.eStat.HabitatUpgradesBought, item.Id, 1);
        Give(user, new Currency { Experience = item.Xp });
        List<ArchetypeInstance> modified = new List<ArchetypeInstance>();
        List<Guid> ids = new List<Guid>(affectedBuildings ?? new List<Guid>());
        ids.AddRange(affectedHabitats ?? new List<Guid>());
        foreach (Guid id in ids)
        {
            BuildingInstance building = Instance<BuildingInstance>(user, id.ToString());
            ShopInstance shop = building as ShopInstance;
            if (shop != null)
            {
                List<BuildingElementArchetype> elements;
                _content.Archetypes.BuildingElementsByBuilding.TryGetValue(shop.ArchetypeID, out elements);
                shop.SpeedBonusByItemsBought = shop.CalculateSpeedBonusByItemsBought(elements ?? new List<BuildingElementArchetype>(), Upgrades(user));
            }
            Refresh(user, building);
            modified.Add(building);
        }
        userState = State(user, modified.ToArray());
        return Ok;
    }

    protected override int DoCommandBuyCrop(string strUserGuid, string strArchetypeInstanceGuid, string strArchetypeID, out float coinCost, out DateTime dateToCollect, out CropInstance cropInstance, out ZooStats statsChanged)
    {
        coinCost = 0;
        dateToCollect = DateTime.MinValue;
        cropInstance = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        CropsArchetype crop = Arch(strArchetypeID) as CropsArchetype;
        HothouseInstance hothouse = user == null ? null : Instance<HothouseInstance>(user, strArchetypeInstanceGuid);
        if (hothouse == null || crop == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        CropSlot slot = hothouse.CropSlots.Find(s => s.bUnlocked && s.CropsInstanceId == Guid.Empty);
        int result = slot == null ? NetworkConstantsZoo.k_Result_SlotIsOccupied : Pay(user, crop.Cost);
        if (result != Ok)
        {
            return Fail(result);
        }
        cropInstance = (CropInstance)NewInstance(crop);
        cropInstance.DateToCollect = DateTime.UtcNow.AddSeconds(crop.Time);
        slot.CropsInstanceId = cropInstance.Id;
        AddToBoard(user, cropInstance);
        coinCost = crop.Cost.Coins;
        dateToCollect = cropInstance.DateToCollect;
        return Ok;
    }

    protected override int DoCommandBuyInvestigation(string strUserGuid, string strArchetypeInstanceGuid, string strArchetypeID, out DateTime dateToCollect, out InvestigationInstance investigationInstance, out ServerUserState userState, out ZooStats statsChanged)
    {
        dateToCollect = DateTime.MinValue;
        investigationInstance = null;
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        InvestigationArchetype research = Arch(strArchetypeID) as InvestigationArchetype;
        InvestigationCenterInstance center = user == null ? null : Instance<InvestigationCenterInstance>(user, strArchetypeInstanceGuid);
        if (center == null || research == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        InvestigationSlot slot = center.InvestigationSlots.Find(s => s.bUnlocked && s.InvestigationInstanceId == Guid.Empty);
        int result = slot == null ? NetworkConstantsZoo.k_Result_SlotIsOccupied : Pay(user, research.Cost);
        if (result != Ok)
        {
            return Fail(result);
        }
        investigationInstance = (InvestigationInstance)NewInstance(research);
        investigationInstance.DateToCollect = DateTime.UtcNow.AddSeconds(research.Time);
        slot.InvestigationInstanceId = investigationInstance.Id;
        AddToBoard(user, investigationInstance);
        Give(user, new Currency { Experience = research.Xp });
        dateToCollect = investigationInstance.DateToCollect;
        userState = State(user);
        return Ok;
    }

    protected override int DOCommandDeleteDecorationFromInventory(string strUserGuid, string archetypeID, int amount)
    {
        ZooUser user = Find(strUserGuid);
        if (user == null || amount <= 0)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        if (archetypeID == null || !user.Board.ZooInventory.DecorationItems.ContainsKey(archetypeID))
        {
            return Fail(NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        user.Board.ZooInventory.RemoveDecoration(archetypeID, amount);
        return Ok;
    }

    protected override int DoCommandChangeBiome(string strUserGuid, BiomaType biomaType, out ServerUserState newServerUserState)
    {
        newServerUserState = null;
        ZooUser user = Find(strUserGuid);
        if (user == null || biomaType == BiomaType.None || biomaType == user.User.BiomaType)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        int result = Pay(user, new Currency { PremiumCoins = Param(GameConstants.StrChangeBiome) });
        if (result == Ok)
        {
            user.User.BiomaType = biomaType;
            user.Board.Bioma = biomaType;
        }
        newServerUserState = State(user);
        return Fail(result);
    }

    protected override int DoCommandHabitatWatchVideo(string strUserGuid, string habitatId, out HabitatInstance habitatInstance)
    {
        ZooUser user = Find(strUserGuid);
        habitatInstance = user == null ? null : Instance<HabitatInstance>(user, habitatId);
        if (habitatInstance == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        // Each video adds a fifth to the yield for an hour from the first one, up to five.
        habitatInstance.CheckVideoAdsBonusTimeOut();
        if (habitatInstance.CurrentVideoReward >= 5)
        {
            return Fail(NetworkConstantsZoo.k_Result_AlreadyAtMaxLevel);
        }
        habitatInstance.VideoRewardStart = habitatInstance.CurrentVideoReward == 0 ? DateTime.UtcNow : habitatInstance.VideoRewardStart;
        habitatInstance.CurrentVideoReward++;
        Refresh(user, habitatInstance);
        return Ok;
    }
    #endregion
}
