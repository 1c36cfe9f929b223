/*
 * Describes an item's market settings: build output, limits, unlock level, category, priority,
 * sell price and visibility flags, with buyable, limited-time and visible rules held as
 * ProtoExpression values.
 */
using System.Collections.Generic;

public interface IProtoMarketItem
{
	int blobLoadLimit {get;set; }

	int buildAmount {get;set; }

	string buildItem {get;set; }

	ProtoExpression buyableExpression {get;set; }

	int groupLimit {get;set; }

	string groupName {get;set; }

	bool isGranted {get;set; }

	int levelUnlock {get;set; }

	ProtoExpression limitedTimeExpression {get;set; }

	int marketCategory {get;set; }

	string marketIcon {get;set; }

	int marketPriority {get;set; }

	int maxInstances {get;set; }

	/// <summary>
	/// Costs have no setter here, so callers read the key and amount pairs but cannot replace the
	/// array.
	/// </summary>
	KeyValuePair<string, int>[] purchaseCosts { get; }

	int sellPrice {get;set; }

	bool showInMarket {get;set; }

	bool suppressAvailabilityAlert {get;set; }

	ProtoExpression visibleExpression {get;set; }

}
