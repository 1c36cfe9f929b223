/*
 * Handler receiving a set of distinct item id strings at once.
 */
using System.Collections.Generic;

public delegate void ItemIdsHandler(HashSet<string> itemIds);
