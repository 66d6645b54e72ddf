/*
 * Checks plugin start-up and the grafting of the bottle onto vanilla items. The config file is
 * read as text to confirm that entries were bound with their defaults. LethalLib's scrap list and
 * Harmony's patch table confirm registration. The finished prefab is then inspected for fields
 * copied from donors, its materials, its lathe meshes, its collider and its label texture. The
 * graft runs when a round wakes, and Host.ForgetGraft lets a test run it again under changed
 * conditions.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using LethalLib.Modules;
using UnityEngine;
using Xunit;

namespace LethalPoppers.Tests;

public class LoadTests
{
    [Fact]
    public void Load_BindsTheConfigRegistersTheScrapAndPatches()
    {
        Host.NewRound();
        var config = File.ReadAllText(Host.ConfigFile);
        Assert.Contains("Duration = 5", config);
        Assert.Contains("VignetteStrength = 1", config);
        Assert.Contains("# Acceptable value range: From 0 to 50", config);
        Assert.Contains("SpawnRarity = 77", config);
        Assert.Contains("WeightPounds = 50", config);

        // The first registered scrap entry is this plugin's bottle.
        var scrap = Items.scrapItems.First();
        Assert.Equal(77, scrap.rarity);
        Assert.Equal(Levels.LevelTypes.ExperimentationLevel | Levels.LevelTypes.RendLevel, scrap.spawnLevels);
        Assert.Equal((100, 300), (scrap.item.minValue, scrap.item.maxValue));
        // The config's 50 pounds becomes an item weight of 1 + 50 / 105 ≈ 1.4762.
        Assert.Equal(1f + 50f / 105f, scrap.item.weight, 5);
        Assert.True(Harmony.HasAnyPatches(Plugin.Guid));
        Assert.Contains("LethalPoppers 1.0.0 loaded", Host.LoadLog);
    }

    [Fact]
    public void Moons_BlankAndAllMeanEveryMoonAndAnUnreadableValueWarns()
    {
        Host.NewRound();
        var moons = Plugin.Moons.Value;
        try
        {
            // Blank and space-padded "all" both mean every moon with no warning. An unknown name
            // also falls back to every moon, but logs a warning.
            foreach (var (value, warns) in new[] { ("", false), (" all ", false), ("Nowhere", true) })
            {
                Plugin.Moons.Value = value;
                // Each RegisterShell call adds another scrap entry, so the check reads the last
                // one.
                var log = Host.Capture(PoppersRegistry.RegisterShell);
                Assert.Equal(Levels.LevelTypes.All, Items.scrapItems.Last().spawnLevels);
                Assert.Equal(warns, log.Contains("Could not read Moons value"));
            }
        }
        finally
        {
            Plugin.Moons.Value = moons;
            Host.NewRound();
        }
    }

    [Fact]
    public void Graft_FinishesTheBottleFromTheVanillaDonorsAndResetsTheEffect()
    {
        Host.NewRound();
        Dizziness.AddDose();
        FrameRunner.Run(1f);
        // Starting a new round both finishes the bottle and resets the running effect to zero
        // blur.
        var log = Host.Capture(() => Host.NewRound());

        Assert.Equal(0f, Host.Stack<PoppersBlur>().Strength.value);
        Assert.Contains("Poppers bottle finished", log);
        // In the item list that StandInGame provides, entry 0 is the inhalant donor and entry 1 is
        // the pill bottle.
        var inhalant = StandInGame.Items.itemsList[0];
        var pills = StandInGame.Items.itemsList[1];
        var item = PoppersRegistry.Item;
        var prefab = PoppersRegistry.Prefab;
        var materials = prefab.GetComponentsInChildren<MeshRenderer>(true).Select(renderer => renderer.sharedMaterial).ToArray();
        Assert.Equal(new[] { "PoppersGlass", "PoppersLabel", "PoppersCap" }, materials.Select(material => material.name));
        // The hold donor's material has a mask map, so the pill bottle's plain one is the template.
        Assert.All(materials, material => Assert.False(material.IsKeywordEnabled("_MASKMAP")));
        Assert.Equal((pills.itemIcon, pills.grabSFX, pills.dropSFX, pills.pocketSFX), (item.itemIcon, item.grabSFX, item.dropSFX, item.pocketSFX));
        Assert.Equal(pills.spawnPositionTypes, item.spawnPositionTypes);
        // The spawn position list is copied with equal contents, not shared with the pill bottle.
        Assert.NotSame(pills.spawnPositionTypes, item.spawnPositionTypes);
        Assert.Equal((inhalant.restingRotation, inhalant.rotationOffset), (item.restingRotation, item.rotationOffset));
        var audio = prefab.GetComponent<AudioSource>();
        var donorAudio = inhalant.spawnPrefab.GetComponent<AudioSource>();
        Assert.Equal((AudioRolloffMode.Custom, 30f), (audio.rolloffMode, audio.maxDistance));
        // The custom rolloff curve is the donor's own curve object.
        Assert.Same(donorAudio.GetCustomCurve(AudioSourceCurveType.CustomRolloff), audio.GetCustomCurve(AudioSourceCurveType.CustomRolloff));
        var node = Assert.Single(prefab.GetComponentsInChildren<ScanNodeProperties>(true));
        Assert.Equal(("Poppers", 13, new Vector3(0.5f, 0.5f, 0.5f)), (node.headerText, node.maxRange, node.transform.localScale));
        // The label makes the model 0.0662 wide; it is 0.14 tall. The box is 30% larger.
        Assert.Equal(0.0861f, prefab.GetComponent<BoxCollider>().size.x, 3);
        Assert.Equal(0.182f, prefab.GetComponent<BoxCollider>().size.y, 3);
    }

    [Fact]
    public void Graft_WithoutDonors_WarnsAndFallsBack()
    {
        Host.NewRound();
        Host.ForgetGraft();
        // An empty item list leaves no donor, so every lookup warns and the bottle is still
        // finished with fallbacks.
        var log = Host.Capture(() => StandInGame.WakeRound(ScriptableObject.CreateInstance<AllItemsList>()));

        Assert.Contains("'TZP-Inhalant' not found", log);
        Assert.Contains("No small glass item found", log);
        Assert.Contains("No vanilla scan node to copy", log);
        Assert.Contains("Poppers bottle finished", log);
        var body = PoppersRegistry.Prefab.GetComponentInChildren<MeshRenderer>(true).sharedMaterial;
        // The fallback body material is named PoppersGlass and uses the HDRP/Lit shader.
        Assert.Equal(("PoppersGlass", "HDRP/Lit"), (body.name, body.shader.name));
        Host.NewRound();
    }

    [Fact]
    public void Graft_ThatFails_IsRetriedOnTheNextRound()
    {
        Host.NewRound();
        Host.ForgetGraft();
        var flipModel = Plugin.FlipModel;
        // Without its config entry, aligning the model throws halfway through the graft.
        Plugin.FlipModel = null!;
        // The failed attempt must announce a retry and must not report the bottle as finished. The
        // next wake, with the entry restored, completes the graft.
        var failed = Host.Capture(() => StandInGame.WakeRound());
        Plugin.FlipModel = flipModel;
        var retried = Host.Capture(() => StandInGame.WakeRound());

        Assert.Contains("will retry when the next game starts", failed);
        Assert.DoesNotContain("Poppers bottle finished", failed);
        Assert.Contains("Poppers bottle finished", retried);
    }

    [Fact]
    public void Bottle_HasLatheBuiltMeshesAndTheLabelTexture()
    {
        Host.NewRound();
        var parts = PoppersRegistry.Prefab.GetComponentsInChildren<MeshFilter>(true).Select(filter => filter.sharedMesh).ToArray();
        Assert.Equal(new[] { "PoppersBody", "PoppersLabel", "PoppersCap" }, parts.Select(mesh => mesh.name));
        var body = parts[0];
        // Eleven profile points make ten bands, each two rings of 21 vertices and 20 quads.
        Assert.Equal((420, 1200), (body.vertices.Length, body.triangles.Length));
        // The body spans y from −0.07 to 0.052 with a radius of 0.0325. The cap tops out at 0.07,
        // so the bottle is 0.14 tall.
        Assert.Equal(-0.07f, body.bounds.min.y, 4);
        Assert.Equal(0.052f, body.bounds.max.y, 4);
        Assert.Equal(0.0325f, body.bounds.max.x, 4);
        Assert.Equal(0.07f, parts[2].bounds.max.y, 4);
        // The label's v coordinates are only 0 and 1, so one band maps the texture from bottom to
        // top.
        Assert.Equal(new[] { 0f, 1f }, parts[1].uv.Select(uv => uv.y).Distinct());

        // Renderer 1 is the label, following the mesh order checked above.
        var texture = (Texture2D)PoppersRegistry.Prefab.GetComponentsInChildren<MeshRenderer>(true)[1].sharedMaterial.GetTexture("_BaseColorMap");
        // The texture repeats across u, so it can wrap around the bottle.
        Assert.Equal((96, 24, TextureWrapMode.Repeat), (texture.width, texture.height, texture.wrapModeU));
        var pixels = texture.GetPixels32();
        // GetPixels32 starts at the bottom-left, so index y × 96 + x reads row y counted from the
        // bottom. Row 19 of 24 is near the top.
        Assert.Equal(new Color32(200, 24, 24, 255), pixels[0]);
        Assert.Equal(new Color32(255, 212, 0, 255), pixels[12 * 96 + 1]);
        // The P of each "POPPERS" starts at the top-left of its glyph, at x = 3 and x = 51.
        Assert.Equal(new Color32(0x14, 0x10, 0x0c, 255), pixels[19 * 96 + 3]);
        Assert.Equal(new Color32(0x14, 0x10, 0x0c, 255), pixels[19 * 96 + 51]);
    }
}
