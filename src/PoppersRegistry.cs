/*
 * Builds a scrap item in two stages. RegisterShell makes the Item asset from config values and a
 * network prefab with collider, audio source, a three-part mesh model, PoppersItem and a scan
 * node, then registers the scrap for the chosen moons. Graft later searches a StartOfRound's item
 * list by name and borrows a material template, hold pose, sounds, icon, spawn groups, audio
 * settings and scan node. It then fits the collider, scan node position and vertical offset to the
 * model. Static fields carry the prefab parts between the stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;
using Levels = LethalLib.Modules.Levels;

namespace LethalPoppers
{
    internal static class PoppersRegistry
    {
        internal const string ItemName = "Poppers";
        /// <summary>
        /// Items are matched on their itemName, ignoring case, through FindItem.
        /// </summary>
        private const string HoldDonor = "TZP-Inhalant";
        /// <summary>
        /// Tried in this order. The first one present in the round's list supplies the sounds,
        /// icon, spawn groups and scan node.
        /// </summary>
        private static readonly string[] GlassDonors = { "Pill bottle", "Perfume bottle", "Flask" };

        internal static Item Item;
        internal static GameObject Prefab;
        private static Transform model;
        private static MeshRenderer body;
        private static MeshRenderer label;
        private static MeshRenderer cap;
        private static BoxCollider grabCollider;
        private static Transform scanNode;
        /// <summary>
        /// Set only after every Graft step has succeeded, so a failed attempt is retried on the
        /// next call.
        /// </summary>
        private static bool grafted;

        internal static void RegisterShell()
        {
            Item = ScriptableObject.CreateInstance<Item>();
            Item.name = ItemName;
            Item.itemName = ItemName;
            Item.isScrap = true;
            // Min and Max keep the range valid even when the two settings are entered the wrong
            // way round: 50 and 20 give 20-50.
            Item.minValue = Mathf.Min(Plugin.MinValue.Value, Plugin.MaxValue.Value);
            Item.maxValue = Mathf.Max(Plugin.MinValue.Value, Plugin.MaxValue.Value);
            // Example: a setting of 5 gives 1 + 5/105 ≈ 1.048, and 0 gives exactly 1.
            Item.weight = 1f + Plugin.WeightPounds.Value / 105f;
            Item.twoHanded = false;
            Item.twoHandedAnimation = false;
            Item.requiresBattery = false;
            Item.automaticallySetUsingPower = false;
            Item.holdButtonUse = false;
            Item.syncUseFunction = true;
            Item.canBeGrabbedBeforeGameStart = true;
            Item.isConductiveMetal = false;
            Item.toolTips = new[] { "Sniff : [LMB]" };
            Item.restingRotation = Vector3.zero;
            Item.verticalOffset = 0.03f;
            Item.meshVariants = new Mesh[0];
            Item.materialVariants = new Material[0];
            Item.clinkAudios = new AudioClip[0];
            Item.hideFlags = HideFlags.DontUnloadUnusedAsset;

            // Created through LethalLib's NetworkPrefabs under the item name.
            Prefab = NetworkPrefabs.CreateNetworkPrefab(ItemName);
            Prefab.GetComponent<NetworkObject>().AutoObjectParentSync = false;
            int props = LayerMask.NameToLayer("Props");
            // NameToLayer returns -1 for an unknown name, and then layer 6 is used.
            Prefab.layer = props >= 0 ? props : 6;
            Prefab.tag = "PhysicsProp";

            grabCollider = Prefab.AddComponent<BoxCollider>();
            // A starting size only. FitToModel later recentres and resizes the collider around the
            // real model.
            grabCollider.size = new Vector3(0.09f, 0.18f, 0.09f);

            AudioSource audio = Prefab.AddComponent<AudioSource>();
            audio.playOnAwake = false;
            // These settings give fully 3D sound with linear fall-off from 1 to 20 units. They
            // stay until CopyAudioSettings overwrites them from a donor.
            audio.spatialBlend = 1f;
            audio.rolloffMode = AudioRolloffMode.Linear;
            audio.minDistance = 1f;
            audio.maxDistance = 20f;

            // Must run before PoppersItem is set up below, because body becomes its main renderer.
            BuildModel();

            PoppersItem item = Prefab.AddComponent<PoppersItem>();
            item.itemProperties = Item;
            item.grabbable = true;
            item.grabbableToEnemies = true;
            item.useCooldown = 1.5f;
            item.insertedBattery = new Battery(true, 0f);
            item.mainObjectRenderer = body;
            // Built after the item so it sits under the finished prefab. Graft may later replace
            // it with a copy of a donor's node.
            scanNode = BuildScanNode().transform;

            Item.spawnPrefab = Prefab;
            // A value that cannot be read falls back to all moons inside ParseMoons.
            Levels.LevelTypes levels = ParseMoons(Plugin.Moons.Value);
            Items.RegisterScrap(Item, Plugin.SpawnRarity.Value, levels);
            Plugin.Log.LogInfo($"Registered scrap '{ItemName}': value {Item.minValue}-{Item.maxValue} "
                + $"(before the game's multiplier), rarity {Plugin.SpawnRarity.Value}, moons {levels}.");
        }

        internal static void Graft(StartOfRound round)
        {
            if (grafted || Prefab == null || round == null)
            {
                return;
            }
            try
            {
                // A missing item list is passed on as null, and FindItem then returns null for
                // every name.
                List<Item> items = round.allItemsList != null ? round.allItemsList.itemsList : null;
                Item donor = FindItem(items, HoldDonor);
                // Takes the first name in GlassDonors that is found, in array order.
                Item glass = GlassDonors.Select(name => FindItem(items, name)).FirstOrDefault(found => found != null);
                if (donor == null)
                {
                    Plugin.Log.LogWarning($"'{HoldDonor}' not found; holding the bottle in a generic upright pose.");
                }
                if (glass == null)
                {
                    Plugin.Log.LogWarning("No small glass item found to borrow sounds from; the bottle may be silent when dropped.");
                }

                // PickTemplate searches the hold donor's renderers before the glass donor's.
                ApplyMaterials(donor, glass);
                AlignToHoldDonor(donor);
                CopySoundsAndIcon(glass != null ? glass : donor);
                CopyAudioSettings(donor != null ? donor : glass);
                AdoptVanillaScanNode(glass != null ? glass : donor);
                // Runs last because it measures the aligned model and reads the restingRotation
                // that AlignToHoldDonor copied. It also positions the scan node that
                // AdoptVanillaScanNode may just have replaced.
                FitToModel();
                grafted = true;
                Plugin.Log.LogInfo($"Poppers bottle finished: sounds and icon from '{(glass != null ? glass.itemName : "none")}', "
                    + $"collider {grabCollider.size}, verticalOffset {Item.verticalOffset:0.000}, "
                    + $"{Item.spawnPositionTypes.Count} spawn group(s).");
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Finishing the Poppers bottle failed; will retry when the next game starts: {exception}");
            }
        }

        private static void BuildModel()
        {
            model = new GameObject("Model").transform;
            model.gameObject.layer = Prefab.layer;
            model.SetParent(Prefab.transform, false);
            // The Model child is scaled rather than the root. TryGetBounds leaves out the root's
            // own scale but includes this one.
            model.localScale = Vector3.one * Plugin.ModelScale.Value;
            body = AddPart("Body", BottleModel.Body());
            label = AddPart("Label", BottleModel.Label());
            cap = AddPart("Cap", BottleModel.Cap());
        }

        private static MeshRenderer AddPart(string name, Mesh mesh)
        {
            GameObject part = new GameObject(name) { layer = Prefab.layer };
            part.transform.SetParent(model, false);
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            return part.AddComponent<MeshRenderer>();
        }

        private static GameObject BuildScanNode()
        {
            GameObject node;
            // LethalLib's scan node prefab is used when it exists. Otherwise a bare object with a
            // box collider is built on the ScanNode layer, or on layer 22 if that name is unknown.
            if (Items.scanNodePrefab != null)
            {
                node = UnityEngine.Object.Instantiate(Items.scanNodePrefab, Prefab.transform);
            }
            else
            {
                node = new GameObject();
                int scanLayer = LayerMask.NameToLayer("ScanNode");
                node.layer = scanLayer >= 0 ? scanLayer : 22;
                node.transform.SetParent(Prefab.transform, false);
                node.AddComponent<BoxCollider>();
            }
            node.name = "ScanNode";
            node.transform.localPosition = Vector3.zero;
            // The instantiated prefab may already carry ScanNodeProperties, so one is added only
            // when it is missing.
            ScanNodeProperties properties = node.GetComponent<ScanNodeProperties>();
            if (properties == null)
            {
                properties = node.AddComponent<ScanNodeProperties>();
            }
            ConfigureScanNode(properties);
            // ConfigureScanNode does not touch range or line of sight, so this node gets them
            // here. A copied donor node keeps the donor's values.
            properties.minRange = 1;
            properties.maxRange = 13;
            properties.requiresLineOfSight = true;
            return node;
        }

        private static void AdoptVanillaScanNode(Item donor)
        {
            // Passing true also finds a scan node on an inactive child.
            ScanNodeProperties vanilla = donor != null ? donor.spawnPrefab.GetComponentInChildren<ScanNodeProperties>(true) : null;
            if (vanilla == null)
            {
                Plugin.Log.LogWarning($"No vanilla scan node to copy; keeping LethalLib's ({Describe(scanNode.gameObject)}).");
                return;
            }
            Plugin.Log.LogInfo($"Scan node: replacing LethalLib's ({Describe(scanNode.gameObject)}) "
                + $"with {donor.itemName}'s ({Describe(vanilla.gameObject)}, range {vanilla.minRange}-{vanilla.maxRange}, "
                + $"line of sight {vanilla.requiresLineOfSight}; donor root Rigidbody: "
                + $"{(donor.spawnPrefab.GetComponent<Rigidbody>() != null ? "yes" : "no")}).");
            GameObject copy = UnityEngine.Object.Instantiate(vanilla.gameObject, Prefab.transform);
            copy.name = "ScanNode";
            copy.transform.localRotation = Quaternion.identity;
            // The donor's world scale becomes the copy's local scale, so the node keeps the
            // donor's size as long as the prefab root has unit scale.
            copy.transform.localScale = vanilla.transform.lossyScale;
            ConfigureScanNode(copy.GetComponent<ScanNodeProperties>());
            // DestroyImmediate removes the old node at once, so FitToModel and later lookups find
            // only the copy.
            UnityEngine.Object.DestroyImmediate(scanNode.gameObject);
            scanNode = copy.transform;
        }

        /// <summary>
        /// Shared by BuildScanNode and AdoptVanillaScanNode, so either node shows the same header,
        /// sub-text and type.
        /// </summary>
        private static void ConfigureScanNode(ScanNodeProperties properties)
        {
            properties.headerText = ItemName;
            properties.subText = "Value: ";
            properties.scrapValue = 0;
            properties.nodeType = 2;
            properties.creatureScanID = -1;
        }

        /// <summary>
        /// Used only in log messages, to compare LethalLib's node with the donor's.
        /// </summary>
        private static string Describe(GameObject node)
        {
            Collider collider = node.GetComponent<Collider>();
            string shape = collider == null ? "no collider"
                : $"{collider.GetType().Name} enabled={collider.enabled} trigger={collider.isTrigger}"
                + (collider is BoxCollider box ? $" size={box.size}" : "");
            return $"layer {node.layer} '{LayerMask.LayerToName(node.layer)}', tag '{node.tag}', "
                + $"active={node.activeSelf}, {shape}, scale {node.transform.lossyScale}";
        }

        private static Item FindItem(List<Item> items, string name)
        {
            if (items == null)
            {
                return null;
            }
            foreach (Item candidate in items)
            {
                // Entries without a spawn prefab are skipped, because later steps read components
                // from spawnPrefab. The first match in list order wins.
                if (candidate != null && candidate.spawnPrefab != null && string.Equals(candidate.itemName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// params lets Graft pass the donors in priority order, and any of them may be null.
        /// </summary>
        private static void ApplyMaterials(params Item[] donors)
        {
            Material template = PickTemplate(donors);
            if (template == null)
            {
                Plugin.Log.LogError("No HDRP/Lit material found to build the bottle from; it will render untextured.");
                return;
            }
            Plugin.Log.LogInfo($"Bottle materials cloned from '{template.name}' (shader {template.shader.name}, keywords: {string.Join(" ", template.shaderKeywords)}).");
            body.sharedMaterial = MakeMaterial(template, "PoppersGlass", new Color(0.30f, 0.13f, 0.03f), Texture2D.whiteTexture, 0.9f);
            cap.sharedMaterial = MakeMaterial(template, "PoppersCap", new Color(0.06f, 0.06f, 0.06f), Texture2D.whiteTexture, 0.45f);
            label.sharedMaterial = MakeMaterial(template, "PoppersLabel", Color.white, BottleModel.LabelTexture(), 0.25f);
        }

        /// <summary>
        /// Looks for an opaque HDRP/Lit material, including on inactive renderers. It returns the
        /// first one with neither the mask-map nor the normal-map keyword. Otherwise it keeps the
        /// first opaque one seen as a fallback. If there is none, it builds a new material from the
        /// HDRP/Lit shader, and returns null only when that shader cannot be found.
        /// </summary>
        private static Material PickTemplate(Item[] donors)
        {
            Material fallback = null;
            foreach (Item donor in donors)
            {
                if (donor == null || donor.spawnPrefab == null)
                {
                    continue;
                }
                foreach (Renderer renderer in donor.spawnPrefab.GetComponentsInChildren<Renderer>(true))
                {
                    foreach (Material material in renderer.sharedMaterials)
                    {
                        if (material == null || material.shader == null || material.shader.name != "HDRP/Lit")
                        {
                            continue;
                        }
                        // In HDRP, _SurfaceType 0 is opaque, so transparent materials are skipped.
                        // A material without the property is still accepted.
                        if (material.HasProperty("_SurfaceType") && material.GetFloat("_SurfaceType") != 0f)
                        {
                            continue;
                        }
                        if (!material.IsKeywordEnabled("_MASKMAP") && !material.IsKeywordEnabled("_NORMALMAP"))
                        {
                            return material;
                        }
                        fallback = fallback != null ? fallback : material;
                    }
                }
            }
            if (fallback != null)
            {
                return fallback;
            }
            Shader shader = Shader.Find("HDRP/Lit");
            return shader != null ? new Material(shader) : null;
        }

        private static Material MakeMaterial(Material template, string name, Color color, Texture texture, float smoothness)
        {
            // The copy keeps the template's shader, keywords and render settings. The steps below
            // overwrite the colour, textures, smoothness and metallic values.
            Material material = new Material(template);
            material.name = name;
            material.hideFlags = HideFlags.DontUnloadUnusedAsset;
            SetColor(material, "_BaseColor", color);
            SetTexture(material, "_BaseColorMap", texture);
            if (material.HasProperty("_BaseColorMap"))
            {
                material.SetTextureScale("_BaseColorMap", Vector2.one);
                material.SetTextureOffset("_BaseColorMap", Vector2.zero);
            }
            // Clearing the template's other maps leaves only the base colour and texture to shape
            // the look.
            SetTexture(material, "_NormalMap", null);
            SetTexture(material, "_MaskMap", null);
            SetTexture(material, "_DetailMap", null);
            SetTexture(material, "_EmissiveColorMap", null);
            SetColor(material, "_EmissiveColor", Color.black);
            SetFloat(material, "_Smoothness", smoothness);
            // Setting both remap ends to the same value fixes smoothness at that value, whatever a
            // mask map would supply.
            SetFloat(material, "_SmoothnessRemapMin", smoothness);
            SetFloat(material, "_SmoothnessRemapMax", smoothness);
            SetFloat(material, "_Metallic", 0f);
            SetFloat(material, "_MetallicRemapMin", 0f);
            SetFloat(material, "_MetallicRemapMax", 0f);
            return material;
        }

        /// <summary>
        /// These helpers write a property only when the material's shader has it.
        /// </summary>
        private static void SetColor(Material material, string property, Color value)
        {
            if (material.HasProperty(property))
            {
                material.SetColor(property, value);
            }
        }

        private static void SetTexture(Material material, string property, Texture value)
        {
            if (material.HasProperty(property))
            {
                material.SetTexture(property, value);
            }
        }

        private static void SetFloat(Material material, string property, float value)
        {
            if (material.HasProperty(property))
            {
                material.SetFloat(property, value);
            }
        }

        private static void AlignToHoldDonor(Item donor)
        {
            Vector3 axis = Vector3.up;
            Vector3 center = Vector3.zero;
            if (donor != null && TryGetBounds(donor.spawnPrefab.transform, out Bounds donorBounds))
            {
                Vector3 size = donorBounds.size;
                // Ties go to x before y, and y before z. A size of (0.1, 0.3, 0.1) gives Vector3.up.
                axis = size.x >= size.y && size.x >= size.z ? Vector3.right : size.y >= size.z ? Vector3.up : Vector3.forward;
                // Undoing the donor's resting x and z tilt on world up gives the prefab-local
                // direction that points up at rest. Example: restingRotation x = 180 gives (0, -1,
                // 0), so an up axis has a dot product of -1 and is flipped to down.
                Vector3 unrested = Quaternion.Inverse(Quaternion.Euler(donor.restingRotation.x, 0f, donor.restingRotation.z)) * Vector3.up;
                if (Vector3.Dot(unrested, axis) < -0.5f)
                {
                    axis = -axis;
                }
                center = donorBounds.center;
                // The hold offsets, resting rotation and grab animation come from the donor only
                // when its bounds could be measured. Otherwise Item keeps its values from
                // RegisterShell.
                Item.rotationOffset = donor.rotationOffset;
                Item.positionOffset = donor.positionOffset;
                Item.restingRotation = donor.restingRotation;
                Item.floorYOffset = donor.floorYOffset;
                Item.grabAnim = donor.grabAnim;
                Item.grabAnimationTime = donor.grabAnimationTime;
            }
            // Applied after the donor-based choice, and also when there is no donor.
            if (Plugin.FlipModel.Value)
            {
                axis = -axis;
            }
            // Turns the model's local up onto the chosen axis and moves the model to the donor's
            // bounds centre.
            model.localRotation = Quaternion.FromToRotation(Vector3.up, axis);
            model.localPosition = center;
            Plugin.Log.LogInfo($"Bottle aligned along {axis} at {center}, hold pose from "
                + $"'{(donor != null ? donor.itemName : "defaults")}' (rotationOffset {Item.rotationOffset}, restingRotation {Item.restingRotation}).");
        }

        private static void CopySoundsAndIcon(Item donor)
        {
            if (donor == null)
            {
                return;
            }
            Item.itemIcon = donor.itemIcon;
            Item.grabSFX = donor.grabSFX;
            Item.dropSFX = donor.dropSFX;
            Item.pocketSFX = donor.pocketSFX;
            Item.throwSFX = donor.throwSFX;
            if (donor.spawnPositionTypes != null && donor.spawnPositionTypes.Count > 0)
            {
                // A new list is made, so later changes to one item's spawn groups do not change
                // the other's. A null or empty donor list leaves Item's own.
                Item.spawnPositionTypes = new List<ItemGroup>(donor.spawnPositionTypes);
            }
        }

        private static void CopyAudioSettings(Item donor)
        {
            // Graft passes the hold donor first here, the reverse of the order used for sounds and
            // icon.
            AudioSource source = donor != null ? donor.spawnPrefab.GetComponent<AudioSource>() : null;
            if (source == null)
            {
                return;
            }
            AudioSource prefab = Prefab.GetComponent<AudioSource>();
            prefab.outputAudioMixerGroup = source.outputAudioMixerGroup;
            prefab.spatialBlend = source.spatialBlend;
            prefab.rolloffMode = source.rolloffMode;
            prefab.minDistance = source.minDistance;
            prefab.maxDistance = source.maxDistance;
            prefab.spread = source.spread;
            prefab.dopplerLevel = source.dopplerLevel;
            prefab.priority = source.priority;
            prefab.reverbZoneMix = source.reverbZoneMix;
            if (source.rolloffMode == AudioRolloffMode.Custom)
            {
                // A custom rolloff curve is copied separately, because copying rolloffMode does
                // not carry the curve with it.
                prefab.SetCustomCurve(AudioSourceCurveType.CustomRolloff, source.GetCustomCurve(AudioSourceCurveType.CustomRolloff));
            }
        }

        private static void FitToModel()
        {
            // With no measurable mesh, the collider, scan node and vertical offset keep their
            // earlier values.
            if (!TryGetBounds(Prefab.transform, out Bounds bounds))
            {
                return;
            }
            grabCollider.center = bounds.center;
            // Example: bounds of (0.04, 0.12, 0.04) scale to (0.052, 0.156, 0.052), and the 0.06
            // floor on each axis gives (0.06, 0.156, 0.06).
            grabCollider.size = Vector3.Max(bounds.size * 1.3f, Vector3.one * 0.06f);

            Quaternion resting = Quaternion.Euler(Item.restingRotation.x, 0f, Item.restingRotation.z);
            // This is the same un-rested up as in AlignToHoldDonor, so the scan node sits 0.08
            // from the centre on the side that faces up at rest.
            Vector3 axis = Quaternion.Inverse(resting) * Vector3.up;
            scanNode.localPosition = bounds.center + axis * 0.08f;

            float lowestCorner = float.MaxValue;
            foreach (Vector3 corner in Corners(bounds))
            {
                // Each corner is turned into its resting pose and the lowest y is kept. Example: a
                // lowest y of -0.09 gives a verticalOffset of 0.09 - 0.04 = 0.05.
                lowestCorner = Mathf.Min(lowestCorner, (resting * corner).y);
            }
            Item.verticalOffset = -lowestCorner - 0.04f;
        }

        private static bool TryGetBounds(Transform root, out Bounds bounds)
        {
            bounds = default;
            bool any = false;
            int scanLayer = LayerMask.NameToLayer("ScanNode");
            // Built from only the root's position and rotation, so bounds are in the root's frame
            // without its scale. Child scales such as ModelScale still apply.
            Matrix4x4 worldToRoot = Matrix4x4.TRS(root.position, root.rotation, Vector3.one).inverse;
            foreach (MeshFilter mesh in root.GetComponentsInChildren<MeshFilter>(true))
            {
                MeshRenderer renderer = mesh.GetComponent<MeshRenderer>();
                // Meshes on the ScanNode layer, disabled renderers and filters without a mesh are
                // left out. If the layer name is unknown, NameToLayer returns -1 and no mesh is
                // skipped for its layer.
                if (mesh.sharedMesh == null || renderer == null || !renderer.enabled || mesh.gameObject.layer == scanLayer)
                {
                    continue;
                }
                // Transforming all eight corners of each mesh's local bounds gives a box that
                // still encloses the mesh after rotation and scaling.
                Matrix4x4 meshToRoot = worldToRoot * mesh.transform.localToWorldMatrix;
                foreach (Vector3 corner in Corners(mesh.sharedMesh.bounds))
                {
                    Vector3 point = meshToRoot.MultiplyPoint3x4(corner);
                    if (any)
                    {
                        bounds.Encapsulate(point);
                    }
                    else
                    {
                        // The first point starts a zero-size box, so the result does not stretch
                        // to the origin as a default Bounds would.
                        bounds = new Bounds(point, Vector3.zero);
                        any = true;
                    }
                }
            }
            return any;
        }

        /// <summary>
        /// Yields the eight corners lazily, one combination of min and max per axis.
        /// </summary>
        private static IEnumerable<Vector3> Corners(Bounds bounds)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            yield return new Vector3(min.x, min.y, min.z);
            yield return new Vector3(max.x, min.y, min.z);
            yield return new Vector3(min.x, max.y, min.z);
            yield return new Vector3(max.x, max.y, min.z);
            yield return new Vector3(min.x, min.y, max.z);
            yield return new Vector3(max.x, min.y, max.z);
            yield return new Vector3(min.x, max.y, max.z);
            yield return new Vector3(max.x, max.y, max.z);
        }

        private static Levels.LevelTypes ParseMoons(string value)
        {
            // Blank input and "All" in any letter case both mean every moon.
            if (string.IsNullOrWhiteSpace(value) || value.Trim().Equals("All", StringComparison.OrdinalIgnoreCase))
            {
                return Levels.LevelTypes.All;
            }
            // With ignoreCase true, Enum.TryParse also accepts comma-separated names and numeric
            // strings.
            if (Enum.TryParse(value, true, out Levels.LevelTypes result))
            {
                return result;
            }
            Plugin.Log.LogWarning($"Could not read Moons value '{value}'; spawning on all moons.");
            return Levels.LevelTypes.All;
        }
    }
}
