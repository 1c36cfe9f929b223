/*
 * Exposes construction cost, loot, steps, time and unlock level, plus read-only upgrade costs as
 * key and amount pairs.
 */
using System.Collections.Generic;

public interface IProtoMultiStageBuilding {
	int constructionAccelerationCashCost { get; set; }
	string constructionLoot { get; set; }
	int constructionSteps { get; set; }
	int constructionTimeSeconds { get; set; }
	int levelUnlock { get; set; }

	KeyValuePair<string, int>[] upgradeCosts { get; }
}
