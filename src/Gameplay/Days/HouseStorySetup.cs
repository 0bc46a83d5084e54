/*
 * Builds the interactive story layer of a house scene at runtime. It finds the house model root
 * and an inactive prototype root among the scene roots, indexes every house transform by name, and
 * turns house meshes into gameplay objects: doors, fuel items, breakable furniture, supplies, the
 * basement hatch and key, the baby cradle and the axe. Created or moved objects are parented under
 * one inactive container, which is switched on only at the end of Build, after props are placed
 * and physics is synced. Install is the entry point and returns the prototypes'
 * GameFlowController, or null when setup cannot proceed.
 */
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Stove;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    internal sealed class HouseStorySetup
    {
        /// <summary>
        /// Name index over the house hierarchy, matched case-insensitively; Part reads it and
        /// returns null for unknown names.
        /// </summary>
        private readonly Dictionary<string, Transform> _parts = new(StringComparer.OrdinalIgnoreCase);
        private readonly Transform _house;
        private readonly Transform _prototypes;
        private readonly IDialogueService _dialogues;
        private readonly Transform _runtime;
        /// <summary>
        /// Set only when the key is taken; the hatch lock predicate and the key's availability both
        /// read it.
        /// </summary>
        private bool _hasKey;

        private HouseStorySetup(Transform house, Transform prototypes, IDialogueService dialogues)
        {
            _house = house;
            _prototypes = prototypes;
            _dialogues = dialogues;
            foreach (Transform part in _house.GetComponentsInChildren<Transform>(true))
            {
                // GetComponentsInChildren includes the root and inactive children; TryAdd keeps
                // the first transform found, so a later transform with the same name, ignoring
                // case, cannot be reached through Part.
                _parts.TryAdd(part.name, part);
            }

            // Everything parented here stays inactive in the hierarchy until Build activates the
            // container, even when an object's own active flag is true.
            _runtime = new GameObject("House Interactions").transform;
            _runtime.gameObject.SetActive(false);
        }

        internal static GameFlowController Install(
            GameObject[] roots,
            IDialogueService dialogues,
            out DragDoor frontDoor,
            out BabyCare babyCare)
        {
            frontDoor = null;
            babyCare = null;
            // Roots are matched by exact name; the first match wins.
            GameObject housePrefab = Array.Find(roots, root => root.name == "house_Refined");
            GameObject prototypes = Array.Find(roots, root => root.name == "LORVOTEC_GREYBOX");
            // The prototype root must be inactive; otherwise nothing is built and both out
            // parameters stay null.
            if (housePrefab == null || prototypes == null || prototypes.activeSelf) return null;
            HouseStorySetup setup = new(housePrefab.transform, prototypes.transform, dialogues);
            return setup.Build(out frontDoor, out babyCare);
        }

        private GameFlowController Build(out DragDoor frontDoor, out BabyCare babyCare)
        {
            // The controller is searched among inactive children too, and its DayWorldState must
            // sit on the same GameObject.
            var flow = _prototypes.GetComponentInChildren<GameFlowController>(true);
            var world = flow != null ? flow.GetComponent<DayWorldState>() : null;
            frontDoor = null;
            babyCare = null;
            if (world == null)
            {
                // Without a world state the unused container is destroyed, and no house part has
                // been changed yet.
                UnityEngine.Object.Destroy(_runtime.gameObject);
                return null;
            }

            // Activating the controller's own object does not start it yet, because it now sits
            // under the inactive container until the end of Build.
            Move(flow.transform);
            flow.gameObject.SetActive(true);
            // These named surfaces get colliders so they can be walked on or stood on; missing
            // names are skipped.
            foreach (string id in new[] { "Foundation", "Annex floor", "Porch", "Shaft floor", "Tunnel floor", "Cellar floor" })
            {
                Transform platform = Part(id);
                if (platform != null) EnsureCollider(platform);
            }
            // An existing focusable door named MainDoor is preferred; otherwise a hinged door is
            // built from the entry door mesh.
            frontDoor = SceneDoor("MainDoor");
            if (frontDoor != null)
            {
                UseSceneDoor(frontDoor, Part("Entry door"));
            }
            else
            {
                frontDoor = AddDoor("Entry door", "Entry knob", _house.position, "Потянуть входную дверь");
            }

            // With no door or no renderer, the bounds stay default with zero size, which
            // PlaceStoryProps reads as having no entrance.
            Bounds entrance = frontDoor != null && frontDoor.GetComponentInChildren<Renderer>() is Renderer entranceRenderer
                ? entranceRenderer.bounds
                : default;
            SetupKitchen(world);
            SetupBasement();
            Transform mattress = Part("Mattress");
            if (mattress != null)
            {
                // The bed offers sleep only while the controller allows it; the use runs the
                // controller's SleepAsync.
                AddUse(mattress, "Лечь спать", () => flow.CanSleep, flow.SleepAsync);
            }
            babyCare = SetupBaby(flow, world);

            // The story prototypes are moved into the container before they are configured;
            // Prototype also searches the container, so later lookups still find them.
            foreach (string id in new[] { "DAY1_IndoorFirewood", "DAY2_OutdoorBranches", "DAY3_LastTree", "Day4_Stuck_Branch", "CHAIR_Breakable_01", "AXE_Pickup" })
            {
                Transform prototype = Prototype(id);
                if (prototype != null) Move(prototype);
            }
            SetupAxe();
            SetupStoryProps(flow, world);
            // Pushes the transform changes above into physics so the downward raycasts in
            // SetOnGround see current collider positions.
            Physics.SyncTransforms();
            PlaceStoryProps(entrance, mattress);
            // The last tree counts as a day-three fuel source only when its prototype carries an
            // AxeHitTarget.
            if (Prototype("DAY3_LastTree") is Transform lastTree && lastTree.TryGetComponent(out AxeHitTarget lastTreeTarget))
            {
                world.AddDayThreeFuelSource(lastTreeTarget);
            }
            // Activation happens after placement, so the new components start with their final
            // positions; the second sync covers the newly active colliders.
            _runtime.gameObject.SetActive(true);
            Physics.SyncTransforms();
            return flow;
        }

        private void SetupStoryProps(GameFlowController flow, DayWorldState world)
        {
            SetupMedicalSupplies(flow);
            // When the firewood asset is missing, a runtime definition is created so wood fuel
            // still has an id and a display name.
            ItemDefinition woodDefinition = Resources.Load<ItemDefinition>("Configs/Gameplay/Items/Firewood");
            if (woodDefinition == null)
            {
                woodDefinition = ScriptableObject.CreateInstance<ItemDefinition>();
                woodDefinition.InitializeRuntime("story.wood-fuel", "Доска");
            }
            ItemDefinition bookDefinition = ScriptableObject.CreateInstance<ItemDefinition>();
            bookDefinition.InitializeRuntime("story.book-fuel", "Книга");
            // Looks up "Book" and then "Book.001" to "Book.004"; for example, id 3 gives the
            // suffix ".003". Books already under a FuelItem are left as they are.
            foreach (int id in new[] { 0, 1, 2, 3, 4 })
            {
                string suffix = id == 0 ? string.Empty : $".00{id}";
                Transform book = Part("Book" + suffix);
                if (book != null && book.GetComponentInParent<FuelItem>() == null)
                {
                    MakeFuel(book, _runtime, bookDefinition, 11f);
                }
            }

            Transform board = Part("Broken furniture board.010");
            Transform indoor = Prototype("DAY1_IndoorFirewood");
            if (indoor != null && board != null)
            {
                // Each placeholder fuel item is replaced by a cloned board mesh that keeps the
                // placeholder's heat value.
                FuelItem[] placeholders = indoor.GetComponentsInChildren<FuelItem>(true);
                for (int index = 0; index < placeholders.Length; index++)
                {
                    // Cycles through boards .010, .009 and .008: index 0 gives 10, index 1 gives
                    // 9, index 3 gives 10 again. A missing board falls back to .010.
                    Transform source = Part($"Broken furniture board.{10 - (index % 3):000}") ?? board;
                    Transform visual = CloneVisual(source, indoor);
                    // Shifts the clone so its renderer bounds center matches the placeholder's,
                    // whatever the mesh pivot.
                    visual.position += BoundsOf(placeholders[index].transform).center - BoundsOf(visual).center;
                    MakeFuel(visual, indoor, woodDefinition, placeholders[index].HeatValue);
                    placeholders[index].gameObject.SetActive(false);
                }
            }

            Transform outdoor = Prototype("DAY2_OutdoorBranches");
            if (outdoor != null && board != null)
            {
                // The prototype's own children are hidden and replaced by four board clones, each
                // worth 31 heat.
                for (int index = 0; index < outdoor.childCount; index++)
                    outdoor.GetChild(index).gameObject.SetActive(false);
                for (int index = 0; index < 4; index++)
                {
                    Transform visual = CloneVisual(Part($"Broken furniture board.00{index}") ?? board, outdoor);
                    // Lays the boards out as two layers of two: index 0 is offset by (0, .07, 0),
                    // index 1 by (.28, .07, .36), index 2 by (0, .17, 0) and index 3 by (.28, .17,
                    // .36), relative to the prototype origin.
                    visual.position += outdoor.position + new Vector3(0.28f * (index % 2), 0.07f + 0.1f * (index / 2), 0.36f * (index % 2)) - BoundsOf(visual).center;
                    MakeFuel(visual, outdoor, woodDefinition, 31f);
                }
            }

            // Breakable furniture clones its fragments from boards, so without the base board the
            // rest of this method is skipped.
            if (board == null) return;
            string[] breakable = { "Dresser", "Shelf", "Shelf.001", "Shelf.002", "Bed headboard", "Bed top" };
            for (int option = 0; option < breakable.Length; option++)
            {
                Transform furniture = Part(breakable[option]);
                if (furniture == null || !furniture.TryGetComponent(out Renderer renderer)) continue;
                EnsureCollider(furniture);
                Transform sockets = new GameObject("Furniture Fragments").transform;
                // Kept at unit world scale, so the furniture's scale is not applied to the planks again.
                sockets.SetParent(furniture, true);
                // The fragment holder sits at the furniture's render center with no rotation and
                // starts hidden; the hit target receives it through ConfigureFragments.
                sockets.SetPositionAndRotation(renderer.bounds.center, Quaternion.identity);
                sockets.gameObject.SetActive(false);
                for (int plank = 0; plank < 2; plank++)
                {
                    // Each piece of furniture gets two boards: option 0 uses .003 and .004, and
                    // option 5 uses .008 and .009.
                    Transform source = Part($"Broken furniture board.{3 + option + plank:000}") ?? board;
                    Transform visual = CloneVisual(source, sockets);
                    // The two planks sit .18 to either side of the furniture center, and the
                    // second one is .1 higher.
                    visual.position += renderer.bounds.center + new Vector3(plank == 0 ? -0.18f : 0.18f, 0.1f * plank, 0f) - BoundsOf(visual).center;
                    MakeFuel(visual, sockets, woodDefinition, 13f);
                }
                // An AxeHitTarget already on the furniture is reused instead of adding a second
                // one.
                AxeHitTarget target = furniture.TryGetComponent(out AxeHitTarget existing) ? existing : furniture.gameObject.AddComponent<AxeHitTarget>();
                bool canBreakEarlier = option < 2;
                // All pieces can be broken on day 3, and the first two (Dresser and Shelf) can
                // also be broken on day 2.
                target.ConfigureFragments(sockets, renderer, () => flow.CurrentDay == 3 || (canBreakEarlier && flow.CurrentDay == 2));
                world.AddDayThreeFuelSource(target);
            }
        }

        private void SetupMedicalSupplies(GameFlowController flow)
        {
            if (Part("Hacksaw blade") is Transform hacksawPart)
            {
                // The saw root is placed at the blade's render center, and each saw part is
                // reparented with its world pose kept, so the assembled saw looks unchanged.
                Bounds sawBounds = BoundsOf(hacksawPart);
                Transform saw = new GameObject("Hacksaw").transform;
                saw.SetParent(_house, false);
                saw.position = sawBounds.center;
                foreach (string sawPart in new[] { "Hacksaw blade", "Hacksaw frame", "Hacksaw frame.001", "Hacksaw frame.002", "Hacksaw grip" })
                    if (Part(sawPart) is Transform component) component.SetParent(saw, true);
                // A single fixed-size box on the root is the saw's only added collider.
                saw.gameObject.AddComponent<BoxCollider>().size = new Vector3(.82f, .16f, .42f);
                flow.BindSaw(saw);
                // The saw can be taken while the controller still needs it; taking it hides the
                // saw and reports the collection result through an already completed task.
                AddUse(saw, "Взять пилу", () => flow.NeedsSaw, _ =>
                {
                    PlayPropSound(saw, "Pickup");
                    saw.gameObject.SetActive(false);
                    return Task.FromResult(flow.CollectSupplies(true));
                });
                // After each day change the saw is visible, except on day 4, when it stays visible
                // only while it is still needed.
                flow.DayChanged += day => saw.gameObject.SetActive(day != 4 || flow.NeedsSaw);
            }
            // Without a bandage the method ends here, after the saw is already set up.
            if (Part("Bandage hollow roll") is not Transform bandage) return;
            AddUse(bandage, "Взять бинт", () => flow.NeedsBandage, _ =>
            {
                PlayPropSound(bandage, "Pickup");
                bandage.gameObject.SetActive(false);
                return Task.FromResult(flow.CollectSupplies(false));
            });
            Carryable portableBandage = bandage.GetComponent<Carryable>();
            // Only a Carryable that was enabled at setup is toggled later; it is disabled on day 4
            // and enabled on other days.
            bool canCarryBandage = portableBandage != null && portableBandage.enabled;
            flow.DayChanged += day =>
            {
                bandage.gameObject.SetActive(day != 4 || flow.NeedsBandage);
                if (canCarryBandage) portableBandage.enabled = day != 4;
            };
        }

        /// <summary>
        /// Copies only the mesh and materials, not colliders or scripts. The source must have both
        /// a MeshFilter and a Renderer.
        /// </summary>
        private static Transform CloneVisual(Transform source, Transform parent)
        {
            Transform clone = new GameObject(source.name).transform;
            clone.SetParent(parent, false);
            clone.SetPositionAndRotation(source.position, source.rotation);
            // The source's world scale becomes the clone's local scale, so the size matches only
            // under a parent with unit world scale.
            clone.localScale = source.lossyScale;
            clone.gameObject.AddComponent<MeshFilter>().sharedMesh = source.GetComponent<MeshFilter>().sharedMesh;
            clone.gameObject.AddComponent<MeshRenderer>().sharedMaterials = source.GetComponent<Renderer>().sharedMaterials;
            return clone;
        }

        /// <summary>
        /// Wraps the model in a new item object centered on the model's bounds, so the item's box
        /// collider and the fuel logic live on the wrapper.
        /// </summary>
        private static void MakeFuel(Transform model, Transform parent, ItemDefinition wood, float heat)
        {
            Bounds bounds = BoundsOf(model);
            Transform item = new GameObject(wood.DisplayName).transform;
            item.SetParent(parent, false);
            item.position = bounds.center;
            // Disables the model's own colliders so that only the wrapper box is used for physics
            // and interaction.
            foreach (Collider modelCollider in model.GetComponentsInChildren<Collider>(true)) modelCollider.enabled = false;
            model.SetParent(item, true);
            // Each box side is at least .055, so very thin meshes still get a box that can be hit.
            item.gameObject.AddComponent<BoxCollider>().size = Vector3.Max(Vector3.one * 0.055f, bounds.size);
            item.gameObject.AddComponent<FuelItem>().SetHeatValue(heat);
            // WorldItem and Rigidbody are fetched, not added, so both must be on the item once
            // FuelItem has been added.
            item.GetComponent<WorldItem>().SetDefinition(wood);
            item.GetComponent<Rigidbody>().mass = 0.45f;
        }

        private static void PlayPropSound(Transform item, string name)
        {
            // The clip is loaded on each call; a missing clip plays nothing.
            AudioClip clip = Resources.Load<AudioClip>("Story/Audio/" + name);
            if (clip != null) AudioSource.PlayClipAtPoint(clip, item.position, .24f);
        }

        private void PlaceStoryProps(Bounds entrance, Transform mattress)
        {
            if (mattress != null)
            {
                Bounds bed = BoundsOf(mattress);
                // A horizontal direction from the bed center toward the house origin; the wake
                // point sits that far out past the bed's X half-size plus .55.
                Vector3 outward = Vector3.ProjectOnPlane(_house.position - bed.center, Vector3.up).normalized;
                Vector3 bedside = bed.center + outward * (bed.extents.x + .55f);
                SetOnGround(Prototype("Wake_Near_Bed"), bedside, .075f);
                // The day 4 spawn is offset a further .25 along world Z from the bedside point.
                SetOnGround(Prototype("PlayerSpawn_Day4"), bedside + Vector3.forward * .25f, .075f);
                // Rotation is skipped when the house origin lies almost straight above the bed
                // center, because the direction is then near zero and cannot give a facing.
                if (outward.sqrMagnitude > .01f)
                {
                    if (Prototype("Wake_Near_Bed") is Transform day1) day1.rotation = Quaternion.LookRotation(outward);
                    if (Prototype("PlayerSpawn_Day4") is Transform day4) day4.rotation = Quaternion.LookRotation(outward);
                }
            }
            if (Part("Cradle mattress") is Transform cradle)
            {
                Vector3 c = BoundsOf(cradle).center;
                Vector3 outward = Vector3.ProjectOnPlane(_house.position - c, Vector3.up).normalized;
                // The day 5 spawn is placed 1.1 from the cradle, toward the house origin.
                SetOnGround(Prototype("PlayerSpawn_Day5"), c + outward * 1.1f, .075f);
            }
            // A default entrance has zero size, so the stuck branch is left where it is.
            if (entrance.size.sqrMagnitude > .01f)
            {
                Vector3 door = FacingAway(entrance, _house.position);
                Vector3 side = Vector3.Cross(Vector3.up, door);
                // The branch goes 2.15 out from the door's center, away from the house origin, and
                // .9 to the side.
                SetOnGround(Prototype("Day4_Stuck_Branch"), entrance.center + door * 2.15f + side * .9f, .02f);
            }
            if (Part("Chopping stump") is Transform stump)
            {
                Bounds bounds = BoundsOf(stump);
                // Here the direction points away from the house origin, so both props land
                // outside, beyond the stump.
                Vector3 outward = Vector3.ProjectOnPlane(bounds.center - _house.position, Vector3.up).normalized;
                Vector3 side = Vector3.Cross(Vector3.up, outward);
                SetOnGround(Prototype("DAY2_OutdoorBranches"), bounds.center + outward * 1.05f + side * .8f, .015f);
                // The branches go 1.05 out and .8 to one side, and the last tree goes 2.9 out and
                // 2.1 to the other side.
                SetOnGround(Prototype("DAY3_LastTree"), bounds.center + outward * 2.9f - side * 2.1f, .015f);
            }
        }

        private void SetOnGround(Transform target, Vector3 position, float height)
        {
            if (target == null) return;
            // The search starts at the house floor height and casts down from .45 above it for 3
            // units on every layer, ignoring triggers. On a miss the house height is kept. For
            // example, a floor hit at .1 with height .075 gives y .175.
            position.y = _house.position.y;
            if (Physics.Raycast(position + Vector3.up * .45f, Vector3.down, out RaycastHit hit, 3f, ~0, QueryTriggerInteraction.Ignore))
                position.y = hit.point.y;
            target.position = position + Vector3.up * height;
        }

        private void SetupKitchen(DayWorldState world)
        {
            var restoredHinge = SceneDoor("Fridge_Hinge");
            Transform fridgeDoor = Part("Fridge door");
            // A restored hinge's first mesh renderer serves as the door leaf; otherwise the plain
            // fridge door part is used.
            Transform restoredLeaf = restoredHinge != null && restoredHinge.GetComponentInChildren<MeshRenderer>() is MeshRenderer hingeRenderer
                ? hingeRenderer.transform
                : fridgeDoor;
            if (Part("Fridge body") is Transform fridgeBody && restoredLeaf != null)
            {
                Bounds leafBounds = BoundsOf(restoredLeaf), body = BoundsOf(fridgeBody);
                EnsureCollider(fridgeBody);
                var fridgeCollider = fridgeBody.GetComponent<Collider>();
                var door = restoredHinge;
                // A restored hinge hides the old door part unless the two share a branch of the
                // hierarchy; otherwise a new hinged door is built from the leaf, with the body
                // center as the inside.
                if (door != null) UseSceneDoor(door, fridgeDoor);
                else door = AddDoor(restoredLeaf.name, "Fridge handle", body.center, "Потянуть дверцу холодильника");
                world.BindFridgeDoor(door);

                // The axis is normal to the leaf's thinner horizontal side and points from the
                // body center toward the leaf.
                Vector3 inward = FacingAway(leafBounds, body.center);
                foreach (string foodName in new[] { "Baby_Food", "Final_Baby_Food" })
                {
                    Transform food = Prototype(foodName);
                    if (food == null) continue;
                    // Food is hidden once moved; this method does not activate it again.
                    Move(food);
                    food.gameObject.SetActive(false);

                    // The final food sits lower: .72 of the leaf's half-height below the leaf
                    // center, against .18 for the other food. With a half-height of .8 that is
                    // .576 versus .144.
                    float height = foodName == "Final_Baby_Food" ? .72f : .18f;
                    Vector3 interior = leafBounds.center - Vector3.up * leafBounds.extents.y * height;

                    var probe = new Ray(interior + inward * .2f + Vector3.up * .12f, -inward);
                    // When a probe from just in front of the leaf hits the fridge collider within
                    // .43, the shelf depth is the body's reach along the axis plus .16, and at
                    // least .15. Without a hit, a fixed -.17 is used.
                    float backDepth = fridgeCollider != null && fridgeCollider.Raycast(probe, out RaycastHit backHit, .43f)
                        ? Mathf.Max(.15f, Vector3.Dot(fridgeCollider.bounds.center - leafBounds.center, inward)
                            + Vector3.Dot(fridgeCollider.bounds.extents, Abs(inward)) + .16f)
                        : -.17f;

                    // The shelf collider is parented to the container, so it becomes active
                    // together with the rest of the setup.
                    var shelf = new GameObject("Food Shelf Collider", typeof(BoxCollider)).transform;
                    shelf.SetParent(_runtime, false);
                    shelf.SetPositionAndRotation(interior + inward * backDepth, Quaternion.LookRotation(inward));
                    // The shelf is 83% of the leaf's wider horizontal size, at least .32 wide,
                    // .045 thick and .21 deep.
                    shelf.GetComponent<BoxCollider>().size = new Vector3(Mathf.Max(.32f, Mathf.Max(leafBounds.size.x, leafBounds.size.z) * .83f), .045f, .21f);
                    food.position = shelf.position + Vector3.up * .14f + inward * .02f;
                }
            }

            if (Part("Counter") is not Transform counter) return;
            // Handles "Cabinet front", "Cabinet front.001" and "Cabinet front.002", each with the
            // matching pull.
            for (int i = 0; i < 3; i++)
            {
                string suffix = i == 0 ? string.Empty : $".00{i}";
                Transform cabinetDoor = Part("Cabinet front" + suffix);
                if (cabinetDoor == null) continue;
                var restored = cabinetDoor.GetComponentInParent<DragDoor>();
                // A focusable door already above the front is kept as it is; otherwise a hinge is
                // built on one vertical edge of the front.
                if (restored != null && restored.CanFocus) UseSceneDoor(restored, null);
                else
                {
                    Bounds leaf = BoundsOf(cabinetDoor), cabinet = BoundsOf(counter);
                    Vector3 open = FacingAway(leaf, cabinet.center);
                    Vector3 right = Vector3.Cross(Vector3.up, -open);
                    // Moves from the leaf center to its edge by the half-size along the right
                    // axis, which places the hinge there.
                    Vector3 pivot = leaf.center - right * Vector3.Dot(leaf.extents, Abs(right));
                    Transform hinge = Pivot(cabinetDoor, Part("Cabinet pull" + suffix), pivot);
                    DragDoor drag = hinge.gameObject.AddComponent<DragDoor>();
                    float angle = Vector3.Dot(Vector3.Cross(Vector3.up, right), open) >= 0f ? 100f : -100f;
                    drag.Configure(hinge, Vector3.up, Vector2.left, angle, "Открыть шкафчик", 0f, null, null);
                }
            }
        }

        /// <summary>
        /// Used as Dot(extents, Abs(axis)) to get a bounds half-size along a world axis; for
        /// example, extents (.05, 1, .4) and axis (0, 0, -1) give .4.
        /// </summary>
        private static Vector3 Abs(Vector3 value) => new Vector3(Mathf.Abs(value.x), Mathf.Abs(value.y), Mathf.Abs(value.z));

        private void SetupBasement()
        {
            Transform hatch = Part("Basement hatch");
            if (hatch == null) return;
            Bounds panel = BoundsOf(hatch);
            // The hinge lies on the hatch's +Z edge, and the hatch swings 105 degrees about world
            // X.
            Vector3 pivot = panel.center + Vector3.forward * panel.extents.z;
            Transform hinge = Pivot(hatch, null, pivot);
            // The hatch gets a predicate that is true until the key is taken, and a callback that
            // plays the timed BasementLocked dialogue for 2.4 seconds.
            hinge.gameObject.AddComponent<DragDoor>().Configure(hinge, Vector3.right, Vector2.up, 105f,
                "Потянуть люк", 0f, () => !_hasKey, async token =>
                    await _dialogues.PlayAsync("BasementLocked", DialogueAdvanceMode.Timed, 2.4f, token));

            Transform rugPart = Part("Plane.003");
            // A rug mesh in the scene is reused; otherwise a cube is sized to the hatch plus
            // margins of .18 and .23 and given a loaded texture.
            GameObject rug = rugPart != null ? rugPart.gameObject : GameObject.CreatePrimitive(PrimitiveType.Cube);
            rug.name = "Ковёр над люком";
            if (rugPart == null)
            {
                rug.transform.SetParent(_runtime, false);
                rug.transform.localScale = new Vector3(panel.size.x + .18f, .032f, panel.size.z + .23f);
                rug.GetComponent<Renderer>().material.mainTexture = Resources.Load<Texture2D>("Story/Textures/Rug");
            }

            Vector3 rugCenter = BoundsOf(rug.transform).center;
            // Centers the rug over the hatch, .025 above the hatch top, whatever the rug's pivot.
            rug.transform.position += new Vector3(panel.center.x, panel.max.y + .025f, panel.center.z) - rugCenter;
            EnsureCollider(rug.transform);
            StoryUse rugUse = rug.AddComponent<StoryUse>();
            // The slide can always be started. It moves the rug along -X by the hatch width plus
            // .35 over .55 seconds with smoothstep easing, checks cancellation each frame, snaps
            // to the end and then disables its own use.
            rugUse.Configure("Отодвинуть ковёр", () => true, async token =>
            {
                Vector3 start = rug.transform.position;
                Vector3 end = start - Vector3.right * (panel.size.x + .35f);
                for (float time = 0f; time < .55f; time += Time.deltaTime)
                {
                    token.ThrowIfCancellationRequested();
                    rug.transform.position = Vector3.Lerp(start, end, Mathf.SmoothStep(0f, 1f, time / .55f));
                    await Awaitable.NextFrameAsync(token);
                }
                rug.transform.position = end;
                rug.GetComponent<StoryUse>().SetInteractionEnabled(false);
                return InteractionResult.Success();
            });

            // The fridge body is tried first and then the countertop; without either, no key is
            // created.
            Transform surfacePart = Part("Fridge body") ?? Part("Countertop");
            if (surfacePart == null)
            {
                Debug.LogWarning("The basement needs a dresser or countertop for its key.");
                return;
            }
            Bounds surface = BoundsOf(surfacePart);
            GameObject key = GameObject.CreatePrimitive(PrimitiveType.Cube);
            key.name = "Ключ от подвала";
            key.transform.SetParent(_runtime, false);
            Vector3 facing;
            Transform fridgeDoor = Part("Fridge door");
            facing = fridgeDoor != null ? FacingAway(BoundsOf(fridgeDoor), surface.center) : Vector3.forward;
            // Offsets the key sideways by the smaller horizontal half-size plus .12, pulls it back
            // .2 from the fridge front, and raises it .6 above the surface bottom.
            Vector3 side = Vector3.Cross(Vector3.up, facing) * (Mathf.Min(surface.extents.x, surface.extents.z) + .12f) - facing * .2f;
            key.transform.position = new Vector3(surface.center.x, surface.min.y + .6f, surface.center.z) + side;
            key.transform.localScale = new Vector3(.15f, .028f, .048f);
            key.GetComponent<Renderer>().material.color = new Color(.7f, .46f, .15f);
            // The box size is in local units, so with the key's scale it measures about .255 by
            // .098 by .115 in the world, which is larger than the visible key and easier to pick
            // up.
            key.GetComponent<BoxCollider>().size = new Vector3(1.7f, 3.5f, 2.4f);
            // Decorative parts share the key's material and lose their colliders, so only the
            // key's own box can be hit.
            void AddKeyPart(PrimitiveType type, Vector3 position, Vector3 scale)
            {
                GameObject part = GameObject.CreatePrimitive(type);
                part.transform.SetParent(key.transform, false);
                part.transform.localPosition = position;
                part.transform.localScale = scale;
                part.GetComponent<Renderer>().sharedMaterial = key.GetComponent<Renderer>().sharedMaterial;
                // Disabling takes effect at once, while Destroy only removes the collider at the
                // end of the frame.
                part.GetComponent<Collider>().enabled = false;
                UnityEngine.Object.Destroy(part.GetComponent<Collider>());
            }
            AddKeyPart(PrimitiveType.Cylinder, new Vector3(-.45f, 0, 0), new Vector3(.45f, .5f, 1.45f));
            AddKeyPart(PrimitiveType.Cube, new Vector3(.42f, 0, .62f), new Vector3(.27f, 1f, .75f));
            AddUse(key.transform, "Взять ключ", () => !_hasKey, _ =>
            {
                // Taking the key releases the hatch lock and removes the key for good.
                _hasKey = true;
                UnityEngine.Object.Destroy(key);
                return Task.FromResult(InteractionResult.Success());
            });
        }

        private BabyCare SetupBaby(GameFlowController flow, DayWorldState world)
        {
            var preparedFace = _house.GetComponentInChildren<BabyFace>();
            // The parent of an existing BabyFace is preferred as the head; otherwise the named
            // head part is used.
            Transform head = preparedFace != null && preparedFace.transform.parent != null
                ? preparedFace.transform.parent
                : Part("Baby head");
            if (head == null || world.Baby == null) return null;
            Bounds cradle = BoundsOf(head);
            Move(world.Baby.transform);
            // The baby is placed .12 above the head's render center, and its BoxCollider, which
            // must already exist, is resized.
            world.Baby.transform.position = cradle.center + Vector3.up * .12f;
            world.Baby.GetComponent<BoxCollider>().size = new Vector3(.66f, .64f, .66f);
            var care = head.gameObject.AddComponent<BabyCare>();
            EnsureCollider(head);
            care.Configure(world.Baby, world.Stove, flow, Part("Baby blanket"), Part("Cradle mattress"), _dialogues, cradle);
            return care;
        }

        /// <summary>
        /// Fits the axe prototype onto the house's handle and blade meshes, then hides the
        /// prototype's own placeholder renderers.
        /// </summary>
        private void SetupAxe()
        {
            Transform prototype = Prototype("AXE_Pickup");
            if (prototype == null) return;
            Transform handle = Part("Axe shaped handle.001");
            if (handle == null) return;
            Transform restoredHandle = prototype.Find("Handle");
            if (restoredHandle != null)
            {
                Bounds legacy = BoundsOf(handle);
                // The handle's longer horizontal side decides the axe's forward axis.
                Vector3 axis = legacy.size.x > legacy.size.z ? Vector3.right : Vector3.forward;
                Vector3 center = legacy.center + Vector3.up * .025f;
                // The handle center is taken in local space before the move; subtracting its
                // transformed offset puts the restored handle's center exactly .025 above the old
                // handle's center.
                Vector3 blockLocalCenter = prototype.InverseTransformPoint(BoundsOf(restoredHandle).center);
                prototype.SetPositionAndRotation(center, Quaternion.LookRotation(axis));
                prototype.position -= prototype.TransformVector(blockLocalCenter);
                restoredHandle.GetComponent<Renderer>().enabled = false;
            }
            // House parts lose their colliders and move into the prototype with world pose kept.
            // Without a restored handle they are attached but not aligned.
            foreach (Collider collider in handle.GetComponentsInChildren<Collider>(true)) collider.enabled = false;
            handle.SetParent(prototype, true);
            if (Part("Cube") is Transform blade)
            {
                foreach (Collider collider in blade.GetComponentsInChildren<Collider>(true)) collider.enabled = false;
                blade.SetParent(prototype, true);
                foreach (string obsolete in new[] { "Head", "Blade_Edge" })
                    if (prototype.Find(obsolete) is Transform part && part.TryGetComponent(out Renderer renderer))
                        renderer.enabled = false;
            }
        }

        private DragDoor AddDoor(string leafName, string handleName, Vector3 interior, string prompt)
        {
            Transform leaf = Part(leafName);
            // An entry door that is missing or inactive is replaced by "Entry door (1)" when that
            // part exists.
            if (leafName == "Entry door" && (leaf == null || !leaf.gameObject.activeInHierarchy))
                leaf = Part("Entry door (1)") ?? leaf;
            if (leaf == null) return null;
            leaf.gameObject.SetActive(true);
            Bounds part = BoundsOf(leaf);
            Vector3 open = FacingAway(part, interior);
            Vector3 right = Vector3.Cross(Vector3.up, open);
            // Puts the hinge on the leaf's edge along the right axis, half the leaf's extent from
            // its center.
            Vector3 pivot = part.center - right * Vector3.Dot(part.extents, Abs(right));
            Transform hinge = Pivot(leaf, handleName != null ? Part(handleName) : null, pivot);
            hinge.name = leafName + " Pivot";
            float angle = Vector3.Dot(Vector3.Cross(Vector3.up, right), open) >= 0f ? 105f : -105f;
            var drag = hinge.gameObject.AddComponent<DragDoor>();
            drag.Configure(hinge, Vector3.up, Vector2.right, angle, prompt, 0f, null, null);
            return drag;
        }

        private DragDoor SceneDoor(string name)
        {
            // Only active doors are searched, and only a focusable one with an exact name match is
            // returned.
            foreach (DragDoor door in _house.GetComponentsInChildren<DragDoor>())
                if (door.name == name && door.CanFocus) return door;
            return null;
        }

        private static void UseSceneDoor(DragDoor door, Transform previousLeaf)
        {
            // The old leaf is hidden only when it is neither inside nor above the door, so hiding
            // it cannot hide the door itself.
            if (previousLeaf != null && !previousLeaf.IsChildOf(door.transform) && !door.transform.IsChildOf(previousLeaf))
                previousLeaf.gameObject.SetActive(false);
            // Door bodies become kinematic and ignore gravity, and every mesh gets a collider so
            // the door can be hit.
            foreach (Rigidbody rigidbody in door.GetComponentsInChildren<Rigidbody>())
            {
                rigidbody.useGravity = false;
                rigidbody.isKinematic = true;
            }
            foreach (MeshFilter filter in door.GetComponentsInChildren<MeshFilter>())
                EnsureCollider(filter.transform);
        }

        /// <summary>
        /// The new hinge is placed at the given position with no rotation under the house; the
        /// leaf, and a handle kept separate from it, are reparented with world pose kept, so
        /// turning the hinge swings them together.
        /// </summary>
        private Transform Pivot(Transform leaf, Transform handle, Vector3 position)
        {
            Transform hinge = new GameObject(leaf.name + " Pivot").transform;
            hinge.SetParent(_house, false);
            hinge.SetPositionAndRotation(position, Quaternion.identity);
            DisableOldDrag(leaf);
            EnsureCollider(leaf);
            leaf.SetParent(hinge, true);
            if (handle != null && !handle.IsChildOf(leaf))
            {
                DisableOldDrag(handle);
                EnsureCollider(handle);
                handle.SetParent(hinge, true);
            }
            return hinge;
        }

        private static void DisableOldDrag(Transform part)
        {
            // Inactive children are included, so hidden doors and bodies left inside the part are
            // disabled as well.
            foreach (DragDoor old in part.GetComponentsInChildren<DragDoor>(true)) old.enabled = false;
            foreach (Rigidbody rigidbody in part.GetComponentsInChildren<Rigidbody>(true))
            {
                rigidbody.useGravity = false;
                rigidbody.isKinematic = true;
            }
        }

        private static Vector3 FacingAway(Bounds surface, Vector3 interior)
        {
            // Picks the normal of the thinner horizontal side and points it from the interior
            // toward the surface. For example, size (.05, 2, .9) with the interior 1 unit to +X
            // gives -right. Equal sizes pick forward.
            Vector3 outward = surface.size.x < surface.size.z ? Vector3.right : Vector3.forward;
            return Vector3.Dot(surface.center - interior, outward) >= 0f ? outward : -outward;
        }

        private static void AddUse(Transform target, string prompt, Func<bool> available, Func<CancellationToken, Task<InteractionResult>> use)
        {
            EnsureCollider(target);
            target.gameObject.AddComponent<StoryUse>().Configure(prompt, available, use);
        }

        private static Bounds BoundsOf(Transform part)
        {
            // Only a renderer on the transform itself counts; otherwise the bounds are a .2 cube
            // at the pivot.
            if (!part.TryGetComponent(out Renderer renderer)) return new Bounds(part.position, Vector3.one * .2f);
            return renderer.bounds;
        }

        private static void EnsureCollider(Transform part)
        {
            // The first collider found is re-enabled; a part with no collider and no mesh is left
            // as it is.
            if (part.TryGetComponent(out Collider collider)) { collider.enabled = true; return; }
            if (part.TryGetComponent(out MeshFilter filter) && filter.sharedMesh != null)
            {
                // A non-convex mesh collider is not valid on a moving Rigidbody; use its combined box.
                Rigidbody rigidbody = part.GetComponentInParent<Rigidbody>();
                if (rigidbody != null && !rigidbody.isKinematic)
                {
                    var box = part.gameObject.AddComponent<BoxCollider>();
                    box.center = filter.sharedMesh.bounds.center;
                    // The box uses the mesh's local bounds and is at least .02 on each side.
                    box.size = Vector3.Max(Vector3.one * .02f, filter.sharedMesh.bounds.size);
                }
                else part.gameObject.AddComponent<MeshCollider>().sharedMesh = filter.sharedMesh;
            }
        }

        private Transform Part(string name) => _parts.GetValueOrDefault(name);

        /// <summary>
        /// Searches the prototypes first, inactive ones included, and then the container, so a
        /// prototype is still found after Move; each call walks the whole hierarchy.
        /// </summary>
        private Transform Prototype(string name) =>
            Array.Find(_prototypes.GetComponentsInChildren<Transform>(true), transform => transform.name == name)
            ?? Array.Find(_runtime.GetComponentsInChildren<Transform>(true), transform => transform.name == name);

        /// <summary>
        /// World pose is kept, so moved items stay where they were in the scene.
        /// </summary>
        private void Move(Transform item) => item.SetParent(_runtime, true);
    }
}
