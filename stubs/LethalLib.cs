// Stand-in for LethalLib (LethalLib, LethalLib.Modules): network prefabs and the scrap registry, kept as
// lists that the host reads when it spawns scrap.
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib
{
    public static class Plugin
    {
        public const string ModGUID = "evaisa.lethallib";
    }
}

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        private static GameObject holder;

        public static readonly List<GameObject> prefabs = new List<GameObject>();

        // The prefab lives under an inactive holder, so it never runs as a scene object itself.
        public static GameObject CreateNetworkPrefab(string name)
        {
            if (holder == null)
            {
                holder = new GameObject("LethalLib network prefabs");
                holder.SetActive(false);
            }
            var prefab = new GameObject(name);
            prefab.transform.SetParent(holder.transform, false);
            prefab.AddComponent<NetworkObject>();
            prefabs.Add(prefab);
            return prefab;
        }
    }

    public static class Items
    {
        // LethalLib's own scan node comes from its asset bundle, which is art that is not here.
        public static GameObject scanNodePrefab;

        public static readonly List<ScrapItem> scrapItems = new List<ScrapItem>();

        public static void RegisterScrap(Item spawnableItem, int rarity, Levels.LevelTypes levelFlags) =>
            scrapItems.Add(new ScrapItem(spawnableItem, rarity, levelFlags));
    }

    public sealed record ScrapItem(Item item, int rarity, Levels.LevelTypes spawnLevels);

    public static class Levels
    {
        [Flags]
        public enum LevelTypes
        {
            ExperimentationLevel = 1 << 0,
            AssuranceLevel = 1 << 1,
            VowLevel = 1 << 2,
            OffenseLevel = 1 << 3,
            MarchLevel = 1 << 4,
            RendLevel = 1 << 5,
            DineLevel = 1 << 6,
            TitanLevel = 1 << 7,
            Vanilla = (1 << 8) - 1,
            Modded = 1 << 8,
            All = Vanilla | Modded,
        }
    }
}
