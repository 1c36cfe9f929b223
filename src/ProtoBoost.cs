/*
 * A purchasable boost record serialized under include tag 129. GetPrice reports its cost and
 * rescales coin prices using a multiplier from the player's current level record.
 */
using ProtoBuf;
using UnityEngine;

[ProtoDerivedFromData(129, typeof(ProtoData))]
[ProtoContract]
public class ProtoBoost : ProtoData
{
	[ProtoMember(2, IsRequired = false)]
    public string typeID;

	[ProtoMember(3, IsRequired = false)]
    public string property;

	[ProtoMember(4, IsRequired = false)]
    public int amount;

	[ProtoMember(5, IsRequired = false)]
    public string currency;
	
	[ProtoMember(6, IsRequired = false)]
    public int price;
	
	[ProtoMember(7, IsRequired = false)]
    public int duration;
	
	[ProtoMember(8, IsRequired = false)]
    public string iconName;

	[ProtoMember(9, IsRequired = false)]
    public string color;

    /// <summary>
    /// Falls back to the stored price whenever the currency is not "coin" or the player, the
    /// currency inventory or the level record is missing.
    /// </summary>
    public int GetPrice()
    {
        if (this.currency != "coin")
        {
            return this.price;
        }

        SVPlayer player = SVPlayer.Instance;
        if (player == null)
        {
            return this.price;
        }

        SVInventory coin = player.GetInventory("currency");
        if (coin == null)
        {
            return this.price;
        }

        int price = this.price;
        // The player's level is read as the "level" count held in the "currency" inventory.
        var currentLevel = SVProtoDatabase.GetProtoLevelForLevel(coin.GetCount("level"));
        if (currentLevel != null)
        {
            // The multiplier is a percent offset. A value of 20 gives 1.2, so a price of 50
            // becomes 60, and a value of -10 turns 50 into 45.
            var percent = (100f + currentLevel.boostCoinPriceMultiplier)/100f;
            price = Mathf.RoundToInt(percent * this.price);
        }

        return price;
    }
}
