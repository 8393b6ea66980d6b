// Stand-in for the game's server: the animal commands (feeding, levels and fusion, breeding,
// setting free and DNA, the genetic reserve, stats and names).
using System;
using System.Collections.Generic;
using Game;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Network;

public partial class ZooServer
{
    private readonly List<Dictionary<string, List<int>>[]> _animalStatsUploads = new List<Dictionary<string, List<int>>[]>();

    #region Feeding, levels and fusion
    protected override int DoCommandFeedAnimal(string strUserGuid, string strHabitatInstanceGuid, string strArchetypeInstanceGuid, string strArchetypeID, float fFoodAmount, int timesFed, out float fAnimalFood, out int nAnimalLevel, out ServerUserState userState, out ZooStats statsChanged)
    {
        fAnimalFood = 0;
        nAnimalLevel = 0;
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        AnimalInstance animal = user == null ? null : Instance<AnimalInstance>(user, strArchetypeInstanceGuid);
        AnimalArchetype archetype = animal == null ? null : Arch(animal.ArchetypeID) as AnimalArchetype;
        if (archetype == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        if (fFoodAmount <= 0 || timesFed <= 0)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        if (AtLevelCap(animal))
        {
            return Fail(NetworkConstantsZoo.k_Result_AlreadyAtMaxLevel);
        }
        int result = Pay(user, new Currency { Food = fFoodAmount });
        if (result != Ok)
        {
            return Fail(result);
        }
        // The same rule the habitat screen applies locally: past a level's food, the next level.
        animal.Food += fFoodAmount;
        while (!AtLevelCap(animal) && animal.Food > archetype.FeedNeedToLevel(animal.Level))
        {
            animal.Level++;
        }
        userState = Levelled(user, animal, out fAnimalFood, out nAnimalLevel);
        return Ok;
    }

    // The animal's food and level, and the user's state with its habitat counted again.
    private ServerUserState Levelled(ZooUser user, AnimalInstance animal, out float fAnimalFood, out int nAnimalLevel)
    {
        HabitatInstance habitat = HabitatOf(user, animal.Id);
        Refresh(user, habitat);
        fAnimalFood = animal.Food;
        nAnimalLevel = animal.Level;
        return State(user, habitat);
    }

    protected override int DoCommandMaxLevelAnimal(string strUserGuid, string strHabitatInstanceGuid, string strArchetypeInstanceGuid, string strArchetypeID, out float fAnimalFood, out int nAnimalLevel, out ServerUserState userState, out ZooStats statsChanged)
    {
        fAnimalFood = 0;
        nAnimalLevel = 0;
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        AnimalInstance animal = user == null ? null : Instance<AnimalInstance>(user, strArchetypeInstanceGuid);
        AnimalArchetype archetype = animal == null ? null : Arch(animal.ArchetypeID) as AnimalArchetype;
        if (archetype == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        if (AtLevelCap(animal))
        {
            return Fail(NetworkConstantsZoo.k_Result_AlreadyAtMaxLevel);
        }
        // Up to the next fusion step, for the premium price the habitat screen shows.
        int next = NextFusionLevel(animal.Level);
        float foodNeeded = archetype.FeedNeedToLevel(next - 1) - animal.Food;
        foodNeeded = foodNeeded > 0 ? foodNeeded + 1 : 1;
        int result = Pay(user, new Currency { PremiumCoins = (int)(foodNeeded / 286f) + 1 });
        if (result != Ok)
        {
            return Fail(result);
        }
        animal.Level = next;
        animal.Food = Math.Max(animal.Food, archetype.FeedNeedToLevel(next - 1));
        userState = Levelled(user, animal, out fAnimalFood, out nAnimalLevel);
        return Ok;
    }

    protected override int DoCommandAnimalsFusion(string strUserGuid, string strHabitatGuid, string strAnimal1Guid, string strAnimal2Guid, out AnimalInstance animalInstanceOverride1, out ServerUserState userState, out ZooStats statsChanged)
    {
        animalInstanceOverride1 = null;
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        AnimalInstance first = user == null ? null : Instance<AnimalInstance>(user, strAnimal1Guid);
        AnimalInstance second = user == null ? null : Instance<AnimalInstance>(user, strAnimal2Guid);
        if (first == null || second == null || first == second)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        int result = first.ArchetypeID != second.ArchetypeID ? NetworkConstantsZoo.k_Result_FusionDifferentArchetypes
                   : first.Level != second.Level ? NetworkConstantsZoo.k_Result_FusionDifferentLevels
                   : first.Level >= (int)Param("MaxAnimalLevel") ? NetworkConstantsZoo.k_Result_FusionMaxLevel
                   : !first.IsFusionableWith(second, (int)Param("FusionMinLevel"), (int)Param("FusionNumSteps"), (int)Param("FusionLevelsBetweenSteps")) ? NetworkConstantsZoo.k_Result_FusionNotFusableLevel
                   : Ok;
        if (result != Ok)
        {
            return Fail(result);
        }
        // The second animal joins the first, which goes one level up.
        first.Level++;
        first.Food = Math.Max(first.Food, second.Food);
        HabitatInstance habitat = HabitatOf(user, second.Id);
        if (habitat != null)
        {
            habitat.RemoveAnimalInstance(second);
        }
        user.Board.Instances.Remove(second.Id);
        TakeFromInventory(user, second.Id);
        habitat = habitat ?? HabitatOf(user, first.Id);
        Refresh(user, habitat);
        animalInstanceOverride1 = first;
        userState = State(user, habitat);
        return Ok;
    }

    /// <summary>
    /// True at the highest level, and on a fusion step (only a fusion goes past it).
    /// </summary>
    private bool AtLevelCap(AnimalInstance animal)
    {
        return animal.Level >= (int)Param("MaxAnimalLevel") || animal.IsFusionable((int)Param("FusionMinLevel"), (int)Param("FusionNumSteps"), (int)Param("FusionLevelsBetweenSteps"));
    }

    private int NextFusionLevel(int level)
    {
        for (int step = 0; step < (int)Param("FusionNumSteps"); step++)
        {
            int stepLevel = (int)Param("FusionMinLevel") + step * (int)Param("FusionLevelsBetweenSteps");
            if (stepLevel > level)
            {
                return stepLevel;
            }
        }
        return (int)Param("MaxAnimalLevel");
    }
    #endregion

    #region Breeding
    protected override int DoCommandCrossBreedAnimal(string strUserGuid, string strHabitatGuid, string strAnimal1Id, string strAnimal2Id, bool bIsCrossBreed, int iSlotNumber, string strBreedingCenterId, out BreedInstance breedInstance, out ServerUserState newServerUserState)
    {
        breedInstance = null;
        newServerUserState = null;
        ZooUser user = Find(strUserGuid);
        BreedingCenterInstance center = user == null ? null : Instance<BreedingCenterInstance>(user, strBreedingCenterId);
        AnimalInstance first = user == null ? null : Instance<AnimalInstance>(user, strAnimal1Id);
        AnimalInstance second = user == null ? null : Instance<AnimalInstance>(user, strAnimal2Id);
        if (center == null || first == null || second == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        if (iSlotNumber < 0 || iSlotNumber >= center.BreedSlots.Count || !center.BreedSlots[iSlotNumber].bUnlocked || center.BreedSlots[iSlotNumber].BreedInstanceId != Guid.Empty)
        {
            return Fail(NetworkConstantsZoo.k_Result_SlotIsOccupied);
        }
        // Two adults of one kind breed their kind; a cross gives the hybrid the animal document
        // names. Either takes the pair's compatibility time.
        int adult = (int)Param("AdultAnimalLevel");
        string child = bIsCrossBreed ? _content.Animals.GetChildFor(first.ArchetypeID, second.ArchetypeID) : first.ArchetypeID == second.ArchetypeID ? first.ArchetypeID : string.Empty;
        int seconds = _content.Animals.AreAnimalsCompatible(first.ArchetypeID, second.ArchetypeID);
        if (first == second || !first.CanBreed(adult) || !second.CanBreed(adult) || string.IsNullOrEmpty(child) || seconds <= 0)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        breedInstance = new BreedInstance { Id = Guid.NewGuid(), Animal1Id = first.Id, Animal2Id = second.Id, IsCrossBreed = bIsCrossBreed, TimeToBreed = seconds, ChildId = child, DateToCollect = DateTime.UtcNow.AddSeconds(seconds) };
        AddToBoard(user, breedInstance);
        center.BreedSlots[iSlotNumber].BreedInstanceId = breedInstance.Id;
        first.IsBreeding = true;
        second.IsBreeding = true;
        HabitatInstance habitat = HabitatOf(user, first.Id);
        Refresh(user, habitat);
        newServerUserState = State(user, habitat);
        return Ok;
    }
    #endregion

    #region Setting free and DNA
    protected override int DOCommandFreeAnimal(string strUserGuid, UpdateEditionModeTaskSendInfo updateEditionModeTaskSendInfo, out List<HabitatInstance> listHabitatsModifiedInServer, out List<HabitatInstance> listHabitatsCreatedInServer, out List<DecorationInstance> listDecorationsModifiedInServer, out ServerUserState userState, out AllAnimalAdnResponse response, out ZooStats statsChanged)
    {
        response = null;
        int result = DoCommandUpdateMapItemsPosition(strUserGuid, updateEditionModeTaskSendInfo, out listHabitatsModifiedInServer, out listHabitatsCreatedInServer, out listDecorationsModifiedInServer, out userState, out statsChanged);
        if (result == Ok)
        {
            response = new AllAnimalAdnResponse { AdnInformation = Find(strUserGuid).Adn };
        }
        return Fail(result);
    }

    /// <summary>
    /// A freed animal leaves the zoo for DNA of its kind (by its level) and repopulation
    /// experience, which also counts as animals released.
    /// </summary>
    private HabitatInstance SetFree(ZooUser user, AnimalInstance animal)
    {
        AnimalArchetype archetype = animal == null ? null : Arch(animal.ArchetypeID) as AnimalArchetype;
        if (archetype == null || animal.IsBreeding || animal.IsBeingDonated)
        {
            return null;
        }
        HabitatInstance habitat = HabitatOf(user, animal.Id);
        if (habitat != null)
        {
            habitat.RemoveAnimalInstance(animal);
        }
        user.Board.Instances.Remove(animal.Id);
        TakeFromInventory(user, animal.Id);
        Adn(user, archetype.Id).AdnPoints += AnimalAdn.GetDnaPerLevel(animal.Level, Param(GameConstants.StrAnimalDnaFactorTier1), Param(GameConstants.StrAnimalDnaFactorTier2), Param(GameConstants.StrAnimalDnaFactorTier3));
        float experience = archetype.FreedomRepopularionPoints(animal.Level, (int)Param("MaxAnimalLevel"));
        user.User.AnimalsReleased += (int)experience;
        Give(user, new Currency { Experience = experience });
        return habitat;
    }

    private static AnimalAdn Adn(ZooUser user, string archetypeID)
    {
        AnimalAdn adn;
        if (!user.Adn.TryGetValue(archetypeID, out adn))
        {
            adn = new AnimalAdn { ArchetypeID = archetypeID };
            user.Adn.Add(archetypeID, adn);
        }
        return adn;
    }

    protected override int DoCommandGetAllAnimalAdn(string strUserGuid, out AllAnimalAdnResponse response)
    {
        ZooUser user = Find(strUserGuid);
        response = new AllAnimalAdnResponse { AdnInformation = user == null ? new Dictionary<string, AnimalAdn>() : user.Adn };
        return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : Ok);
    }

    protected override int DoCommandGetAnimalAdn(string strUserGuid, string archetypeID, out AnimalAdnResponse response)
    {
        response = new AnimalAdnResponse();
        ZooUser user = Find(strUserGuid);
        if (user == null || !(Arch(archetypeID) is AnimalArchetype))
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        response.AdnInformation = Adn(user, archetypeID);
        return Ok;
    }

    protected override int DoCommandSetAnimalAdn(string strUserGuid, string archetypeID, float adnPoints)
    {
        ZooUser user = Find(strUserGuid);
        if (user == null || !(Arch(archetypeID) is AnimalArchetype) || adnPoints < 0)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        Adn(user, archetypeID).AdnPoints = adnPoints;
        return Ok;
    }

    protected override int DOCommandBuyDna(string strUserGuid, string archetypeID, int dnaAmount, out ServerUserState userState, out float finalDNA, out ZooStats statsChanged, bool isOffer = false)
    {
        userState = null;
        finalDNA = 0;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        if (user == null || !(Arch(archetypeID) is AnimalArchetype) || dnaAmount <= 0)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        int result = Pay(user, new Currency { PremiumCoins = AnimalAdn.GetPremiumCoinsForDna(dnaAmount, Param(GameConstants.StrDnaToTicketConversion)) });
        if (result != Ok)
        {
            return Fail(result);
        }
        finalDNA = Adn(user, archetypeID).AdnPoints += dnaAmount;
        userState = State(user);
        return Ok;
    }
    #endregion

    #region Genetic reserve
    protected override int DoCommandDonateAnimal(string strUserGuid, string strGeneticReserveGuid, string strHabitatGuid, string strAnimalId, int nSlot, int price, out Currency cost, out DateTime expirationDate, out ZooStats statsChanged)
    {
        cost = new Currency();
        expirationDate = DateTime.MinValue;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        GeneticReserveInstance reserve = user == null ? null : Instance<GeneticReserveInstance>(user, strGeneticReserveGuid);
        AnimalInstance animal = user == null ? null : Instance<AnimalInstance>(user, strAnimalId);
        if (reserve == null || animal == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        if (nSlot < 0 || nSlot >= reserve.DonateSlots.Count || !reserve.DonateSlots[nSlot].bUnlocked || reserve.DonateSlots[nSlot].AnimalInstanceId != Guid.Empty)
        {
            return Fail(NetworkConstantsZoo.k_Result_SlotIsOccupied);
        }
        if (price <= 0 || animal.IsBreeding || animal.IsBeingDonated)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        // The reserve keeps its commission, in coins, on the asking price.
        cost = new Currency { Coins = (int)(price * Param(GameConstants.StrAnimalCenterCommission) / 100f) };
        int result = Pay(user, cost);
        if (result != Ok)
        {
            return Fail(result);
        }
        HabitatInstance habitat = HabitatOf(user, animal.Id);
        if (habitat != null)
        {
            habitat.RemoveAnimalInstance(animal);
            Refresh(user, habitat);
        }
        AddToBoard(user, TakeFromInventory(user, animal.Id) ?? animal);
        animal.IsBeingDonated = true;
        DonateSlot slot = reserve.DonateSlots[nSlot];
        slot.AnimalInstanceId = animal.Id;
        slot.Coins = price;
        slot.TimeExpires = DateTime.UtcNow.AddSeconds(Param(GameConstants.StrDonateTimeFinish));
        expirationDate = slot.TimeExpires;
        return Ok;
    }

    protected override int DoCommandCancelAnimalDonation(string strUserGuid, string strGeneticReserveGuid, string strAnimalId, int nSlot)
    {
        ZooUser user = Find(strUserGuid);
        GeneticReserveInstance reserve = user == null ? null : Instance<GeneticReserveInstance>(user, strGeneticReserveGuid);
        AnimalInstance animal = user == null ? null : Instance<AnimalInstance>(user, strAnimalId);
        if (reserve == null || animal == null || nSlot < 0 || nSlot >= reserve.DonateSlots.Count || reserve.DonateSlots[nSlot].AnimalInstanceId != animal.Id)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        if (Claim(user, animal.Id) != null)
        {
            return Fail(NetworkConstantsZoo.k_Result_AlreadySold);
        }
        // The animal comes back to the inventory, to be placed again.
        reserve.DonateSlots[nSlot].AnimalInstanceId = Guid.Empty;
        animal.IsBeingDonated = false;
        user.Board.Instances.Remove(animal.Id);
        user.Board.ZooInventory.AddInstancePublic(animal);
        return Ok;
    }

    /// <summary>
    /// Lists the animals on sale: other players' donations still on offer, then new animals at the
    /// shop price, four in all. Refreshing a list costs more each time until it expires.
    /// </summary>
    protected override int DoCommandRequestGeneticReserveAnimals(string strUserGuid, string strGeneticReserveGuid, out List<AnimalInstance> listAnimals, out List<Currency> listPrices, out Currency cost, out DateTime expirationDate, out int refreshCounter, out ZooStats statsChanged)
    {
        listAnimals = new List<AnimalInstance>();
        listPrices = new List<Currency>();
        cost = new Currency();
        expirationDate = DateTime.MinValue;
        refreshCounter = 0;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        GeneticReserveInstance reserve = user == null ? null : Instance<GeneticReserveInstance>(user, strGeneticReserveGuid);
        if (reserve == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        DateTime now = DateTime.UtcNow;
        int counter = user.User.GeneticRefreshExpirationDate < now ? 0 : user.User.GeneticRefreshCounter;
        cost = counter == 0 ? new Currency() : counter <= 2 ? new Currency { Coins = Param("RefreshCost" + counter) } : new Currency { PremiumCoins = Param("RefreshCost3") };
        int result = Pay(user, cost);
        if (result != Ok)
        {
            return Fail(result);
        }
        user.ReserveSellers.Clear();
        foreach (ZooUser seller in _users.Values)
        {
            GeneticReserveInstance sellerReserve = seller == user ? null : Reserve(seller);
            foreach (DonateSlot slot in sellerReserve == null ? new List<DonateSlot>() : sellerReserve.DonateSlots)
            {
                AnimalInstance onSale = Instance<AnimalInstance>(seller, slot.AnimalInstanceId.ToString());
                if (listAnimals.Count < 4 && onSale != null && slot.TimeExpires > now && Claim(seller, onSale.Id) == null)
                {
                    listAnimals.Add(Clone(onSale));
                    listPrices.Add(new Currency { Coins = slot.Coins });
                    user.ReserveSellers.Add(onSale.Id, seller.User.UserGuid);
                }
            }
        }
        List<AnimalArchetype> kinds = new List<AnimalArchetype>(_content.Archetypes.Animals.Values).FindAll(a => a.ShowInStore);
        while (listAnimals.Count < 4 && kinds.Count > 0)
        {
            AnimalArchetype kind = kinds[_random.Next(kinds.Count)];
            AnimalInstance offered = NewAnimal(kind);
            listAnimals.Add(offered);
            listPrices.Add(PriceOf(kind, user.User));
            user.ReserveSellers.Add(offered.Id, Guid.Empty);
        }
        reserve.RequestListAnimals = listAnimals;
        reserve.RequestListPrices = listPrices;
        refreshCounter = user.User.GeneticRefreshCounter = counter + 1;
        user.User.GeneticRefreshExpirationDate = counter == 0 ? now.AddDays(1) : user.User.GeneticRefreshExpirationDate;
        expirationDate = user.User.GeneticRefreshExpirationDate;
        return Ok;
    }

    /// <summary>
    /// Buys an animal of the user's reserve list; a player's donation turns into a claim for the
    /// seller.
    /// </summary>
    private int BuyFromReserve(ZooUser user, Guid animalId, out AnimalInstance animal, out Currency cost)
    {
        animal = null;
        cost = new Currency();
        GeneticReserveInstance reserve = Reserve(user);
        int index = reserve == null ? -1 : reserve.RequestListAnimals.FindIndex(a => a.Id == animalId);
        if (index < 0 || !Available(user, animalId))
        {
            return Fail(index < 0 ? NetworkConstantsZoo.k_Result_DataNotPresent : NetworkConstantsZoo.k_Result_AlreadySold);
        }
        cost = reserve.RequestListPrices[index];
        int result = Pay(user, cost);
        if (result != Ok)
        {
            return Fail(result);
        }
        ZooUser seller;
        _users.TryGetValue(user.ReserveSellers[animalId], out seller);
        animal = reserve.RequestListAnimals[index];
        animal.IsBeingDonated = false;
        if (seller != null)
        {
            GeneticReserveInstance sellerReserve = Reserve(seller);
            int slot = sellerReserve.DonateSlots.FindIndex(s => s.AnimalInstanceId == animalId);
            seller.PendingClaims.Add(new GeneticReservePendingClaim(Instance<AnimalInstance>(seller, animalId.ToString()), sellerReserve.DonateSlots[slot].Coins, slot));
        }
        reserve.RequestListAnimals.RemoveAt(index);
        reserve.RequestListPrices.RemoveAt(index);
        user.ReserveSellers.Remove(animalId);
        user.Board.ZooInventory.AddInstancePublic(animal);
        return Ok;
    }

    private bool Available(ZooUser user, Guid animalId)
    {
        Guid sellerGuid;
        ZooUser seller;
        if (!user.ReserveSellers.TryGetValue(animalId, out sellerGuid))
        {
            return false;
        }
        return sellerGuid == Guid.Empty
            || (_users.TryGetValue(sellerGuid, out seller) && Claim(seller, animalId) == null && Reserve(seller).DonateSlots.Exists(s => s.AnimalInstanceId == animalId));
    }

    private static GeneticReserveInstance Reserve(ZooUser user)
    {
        foreach (ArchetypeInstance instance in user.Board.Instances.Values)
        {
            if (instance is GeneticReserveInstance)
            {
                return (GeneticReserveInstance)instance;
            }
        }
        return null;
    }

    private static GeneticReservePendingClaim Claim(ZooUser user, Guid animalId)
    {
        return user.PendingClaims.PendingClaims == null ? null : user.PendingClaims.PendingClaims.Find(c => c.Animal.Id == animalId);
    }

    protected override int DoCommandCheckGeneticReserveAnimalsAvailable(string strUserGuid, List<string> listAnimalsToCheck, out List<string> listAnimalsAvailable)
    {
        listAnimalsAvailable = new List<string>();
        ZooUser user = Find(strUserGuid);
        if (user == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidGuid);
        }
        foreach (string id in listAnimalsToCheck ?? new List<string>())
        {
            Guid guid;
            if (Guid.TryParse(id, out guid) && Available(user, guid))
            {
                listAnimalsAvailable.Add(id);
            }
        }
        return Ok;
    }

    protected override int DoCommandCheckGeneticReeservePendingClaims(string strUserGuid, out GeneticReservePendingClaims pendingClaims)
    {
        ZooUser user = Find(strUserGuid);
        pendingClaims = user == null ? null : user.PendingClaims;
        return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : Ok);
    }

    protected override int DoCommandGeneticReserveClaim(string strUserGuid, string strAnimalGuid, string archetypeID, out ServerUserState userState, out ZooStats statsChanged)
    {
        userState = null;
        statsChanged = new ZooStats();
        ZooUser user = Find(strUserGuid);
        Guid animalId;
        GeneticReservePendingClaim claim = user == null || !Guid.TryParse(strAnimalGuid, out animalId) ? null : Claim(user, animalId);
        if (claim == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        // The sold animal leaves its slot and the zoo; its price is paid.
        user.PendingClaims.PendingClaims.Remove(claim);
        Reserve(user).DonateSlots.ForEach(s => s.AnimalInstanceId = s.AnimalInstanceId == claim.Animal.Id ? Guid.Empty : s.AnimalInstanceId);
        user.Board.Instances.Remove(claim.Animal.Id);
        TakeFromInventory(user, claim.Animal.Id);
        Give(user, new Currency { Coins = claim.Coins });
        userState = State(user);
        return Ok;
    }
    #endregion

    #region Stats and names
    protected override int DoCommandInvestigateAnimal(string strUserGuid, string animalInstanceID, bool[] animalStatsLockedout, out AnimalInstance animalInstanceGuid, out ServerUserState userState)
    {
        userState = null;
        ZooUser user = Find(strUserGuid);
        animalInstanceGuid = user == null ? null : Instance<AnimalInstance>(user, animalInstanceID);
        if (animalInstanceGuid == null)
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : NetworkConstantsZoo.k_Result_DataNotPresent);
        }
        bool[] locked = animalStatsLockedout ?? new bool[0];
        int lockedCount = Array.FindAll(locked, l => l).Length;
        int result = Pay(user, new Currency { PremiumCoins = Param("CostIdentify" + lockedCount + "Lock") });
        if (result != Ok)
        {
            return Fail(result);
        }
        // The four stats are drawn again, but for the locked ones, with rarity by its weights.
        AnimalStat[] old = animalInstanceGuid.Stats;
        AnimalStat[] stats = new AnimalStat[4];
        List<AnimalStat.RarityEnum> rarities = new List<AnimalStat.RarityEnum>((AnimalStat.RarityEnum[])Enum.GetValues(typeof(AnimalStat.RarityEnum)));
        for (int i = 0; i < stats.Length; i++)
        {
            bool keep = i < locked.Length && locked[i] && old != null && i < old.Length && old[i] != null;
            stats[i] = keep ? old[i] : new AnimalStat(Draw(rarities, r => (int)Param("ProbabilityIdentify" + r)), i, _random.Next(10));
        }
        animalInstanceGuid.Stats = stats;
        userState = State(user);
        return Ok;
    }

    protected override int DoCommandSetAnimalInstanceNick(string strUserGuid, string animalInstanceID, string nick)
    {
        ZooUser user = Find(strUserGuid);
        AnimalInstance animal = user == null ? null : Instance<AnimalInstance>(user, animalInstanceID);
        if (animal == null || string.IsNullOrEmpty(nick))
        {
            return Fail(user == null ? NetworkConstantsZoo.k_Result_InvalidGuid : animal == null ? NetworkConstantsZoo.k_Result_DataNotPresent : NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        animal.Nick = nick;
        return Ok;
    }

    protected override int DoCommandUploadAnimalStatsToDynamo(Dictionary<string, List<int>>[] dictionaries)
    {
        if (dictionaries == null)
        {
            return Fail(NetworkConstantsZoo.k_Result_InvalidParameter);
        }
        _animalStatsUploads.Add(dictionaries);
        return Ok;
    }
    #endregion
}
