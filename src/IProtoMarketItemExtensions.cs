/*
 * Extension methods decide whether a market item can be bought right now and whether it is priced
 * in the hard currency. They read the player's level and a database setting to do this.
 */
using System.Collections.Generic;

// app-specific functionality for script extensions
public static class IProtoMarketItemExtensions {
    // determines whether a purchasable item in the app matches certain conditions
    public static bool IsBuyable(this IProtoMarketItem item, int level = -1) {
        bool buyable = true;

        if (!item.showInMarket)
            buyable = false;

        // A caller-supplied level is used only when it is above zero; the default of -1 (or 0)
        // falls back to the current level. For example, with level 5 and levelUnlock 6 the item is
        // not buyable.
        int userLevel = level > 0 ? level : SVLevelManager.Instance.Level;
        if (buyable && item.levelUnlock > userLevel)
            buyable = false;

        // Each later check runs only while buyable is still true, so the expressions are not
        // evaluated for hidden or locked items. True is passed as the default to
        // EvaluateOrDefault.
        if (buyable && !item.visibleExpression.EvaluateOrDefault(true))
            buyable = false;

        if (buyable && !item.buyableExpression.EvaluateOrDefault(true))
            buyable = false;

        return buyable;
    }

    public static bool IsPremium(this IProtoMarketItem item) {
        string hardCurrencyName = (string)SVProtoDatabase.GetSetting("HardCostCurrency");

        // Only the currency key is compared and the cost amount is ignored, so an entry of 0 hard
        // currency still marks the item premium.
        foreach (KeyValuePair<string, int> cost in item.purchaseCosts)
            if (cost.Key == hardCurrencyName)
                return true;

        return false;
    }
}
