/// <summary>
/// Lists quest task kinds, grouped by comments into core, troll, animation, generic event, social
/// and exchange cases. Values are implicit ints in declaration order, so ClearDebris is 0 and
/// EntityMove 1; inserting a member shifts every later value.
/// </summary>
public enum QuestTaskType
{
    // Core tasks.
	ClearDebris,
	EntityMove,
	EntitySell,
	EntityTend,
	EntityUpgrade,
	FastFinish,
	LandExpansion,
	MarketBuy,
	MarketOpen,
	QuestHelp,
	ResourceChanged,
	RuinExplore,
	UIOpenDialog,
	Zoom,
	BuildingConstructionComplete,
	MarketSell,
	FTUEComplete,
	SeafarerSell,
	FreeHero,
	BuildingInteract,
	Crafting,

    // Trolls
    TrollMerchant,

    // Animation tasks.
    AnimationComplete,
    AnimationStart,

    // Generic event cases.
    GenericEvent,
    MillStartedEvent,
    MillCompletedEvent,

    // Social
    SendSpeedSeed,
    VisitFriend,
    UseFriendshipFertilizer,
    JoinAlliance,
    AskForSpeedSeed,
    Mastery,
    RequestFarmHand,
    TreasureChestOpened,
    SocialEvent,

    // Exchange
    TradingBuy,
    TradingSell,
    CompleteWhenTimeIsUp,
    MarketSellOffers,
    BoostActivated,
    EventPointsAdded,
}
