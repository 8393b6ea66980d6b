/*
 * Translates game occurrences into analytics calls on AppStatsManager.Instance. Plain events go
 * through NewEvent, mission start and completion go through NewEventProgression tagged with the
 * user level, and currency gains and spends go through NewEventResource. The source and sink
 * methods and AddBuyMailBox all pass through the private AddActionResource, which splits a
 * Currency into one event per currency type. Several methods have empty bodies and send nothing.
 * The class holds no state, so its methods can be called in any order.
 */
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.Analytics;
using Framework.Utils.Patterns;
using System;

public static class GameAppStatsProxy {

    /// <summary>
    /// Each member's name, via ToString, becomes the action text of the reported event, so renaming
    /// a member changes what analytics receives.
    /// </summary>
    public enum Action {
        DeployBuilding,
        Breeding,
        BuyGenetic,
        BuyAnimal,
        BuyCrop,
        BuyInvestigation,
        BuyMailBox,
        BuyMapItem,
        BuyService,
        DonateAnimal,
        ClaimGenetic,
        FeedAnimal,
        MissionReward,
        ReclaimMapItem,
        RequestGenetic,
        SkipTime,
        UnlockSlot,
        AutoCollectBuy,
        AutoCollect,
        CodeReward,
    }

    // Bioma

    public static void AddSelectBioma(BiomaType biomaType) {
        AppStatsManager.Instance.NewEvent("Bioma", "SelectBioma", biomaType.ToString());
    }

    // Actions

    public static void AddProcessCompleted(Action action, string archetypeId, bool isSkip) {
        // isSkip is sent as the event value: 1 for skipped and 0 otherwise.
        AppStatsManager.Instance.NewEvent("ProcessCompleted", action.ToString(), archetypeId, isSkip ? 1.0f : 0f);
    }

    public static void AddMissionStarted(MissionInstance missionInstance) {

        if (missionInstance == null) { return; }

        // A null mission is dropped silently. Otherwise the user level is read from the
        // BoardBehaviour singleton at the moment of the call.
        AppStatsManager.Instance.NewEventProgression(AppStatsProgressionStatus.Start, missionInstance.ArchetypeID, null, null, Singleton<BoardBehaviour>.Instance.User.Level);
    }

    public static void AddMissionCompleted(MissionInstance missionInstance) {

        if (missionInstance == null) { return; }

        AppStatsManager.Instance.NewEventProgression(AppStatsProgressionStatus.Complete, missionInstance.ArchetypeID, null, null, Singleton<BoardBehaviour>.Instance.User.Level);
    }

    public static void AddEventCompleted() {
    }

    public static void AddLevelUp() {
    }

    public static void AddBuyRegion() {
    }

    // Source/Sink

    public static void AddSourceActionResource(Action action, ArchetypeInstance instance, Currency currency) {

        if (instance == null) { return; }

        AddActionResource(AppStatsFlowType.Source, action, instance.ArchetypeID, currency);
    }

    public static void AddSinkActionResource(Action action, ArchetypeInstance instance, Currency currency) {

        if (instance == null) { return; }

        AddActionResource(AppStatsFlowType.Sink, action, instance.ArchetypeID, currency);
    }

    /// <summary>
    /// For callers that have only an id; AddActionResource reports a null or empty itemId as
    /// "Unknown".
    /// </summary>
    public static void AddSinkActionResource(Action action, string itemId, Currency cost) {

        AddActionResource(AppStatsFlowType.Sink, action, itemId, cost);
    }

    // Animals

    public static void AddFreedAnimal() {
    }

    public static void AddCrossAnimal() {
    }

    public static void AddBreedAnimal(BreedInstance breedInstance) {
        if (breedInstance == null) { return; }

        AppStatsManager.Instance.NewEvent("Animal", "Breed", breedInstance.ChildId);
    }

    /// <summary>
    /// Only animalResult is checked and reported; the event carries its archetype id.
    /// </summary>
    public static void AddFusionAnimal(AnimalInstance animal1, AnimalInstance animal2, AnimalInstance animalResult, HabitatInstance habitat) {
        if (animalResult == null) { return; }
        AppStatsManager.Instance.NewEvent("Animal", "Fusion", animalResult.ArchetypeID);
    }

    // Others

    public static void AddGeneticReserveCompleted() {
    }

    public static void AddAchievementCompleted() {
    }

    // Social

    public static void AddVisitFriend() {
        AppStatsManager.Instance.NewEvent("Social", "VisitFriend");
    }

    // MailBox

    public static void AddBuyMailBox(ZooReward mailBoxReward, eMailBoxType mailBoxType, Currency cost) {

        string itemId = "MailBox" + mailBoxType.ToString();

        AddActionResource(AppStatsFlowType.Sink, Action.BuyMailBox, itemId, cost);
    }

    // Daily

    public static void AddDailyReward(LoginResult loginResult) {
        if (loginResult == null) { return; }

        // The reward day number is sent as the event value.
        AppStatsManager.Instance.NewEvent("DailyReward", "Claim", "Day", loginResult.DailyRewardDayRewarded);
    }

    #region Privates

    /// <summary>
    /// Emits one resource event for each currency type with a non-zero amount. The loop casts each
    /// index below CurrencyTypeLength to eCurrencyType, so it relies on those enum values running
    /// 0, 1, 2… in step with that length. Amounts are sent as absolute values, leaving the
    /// direction to the flow type, and experience is always reported as a Source. For example, a
    /// Sink with -50 of another currency and 10 experience gives a Sink of 50 and an experience
    /// Source of 10.
    /// </summary>
    static void AddActionResource(AppStatsFlowType flowType, Action action, string itemId, Currency currency) {

        if (currency == null || !currency.HasAnyValue) { return; }

        for (int i = 0; i < currency.CurrencyTypeLength; ++i) {

            eCurrencyType type = (eCurrencyType)i;
            float value = currency.GetValueByCurrencyType(type);

            if (value == 0) {
                continue;
            }

            string resourceType = type.ToString();
            float amount = Math.Abs(value);
            string actionTxt = action.ToString();
            itemId = String.IsNullOrEmpty(itemId) ? "Unknown" : itemId;

            AppStatsManager.Instance.NewEventResource(type == eCurrencyType.experience ? AppStatsFlowType.Source : flowType, resourceType, amount, actionTxt, itemId);
        }
    }


    #endregion
}
