/*
 * Registers a factory for the gameplay scene that builds the shared base scene first and then adds
 * the modelled geometry, the greybox story objects and the weather, all from code. Geometry comes
 * from Box and Empty, which parent an object and then place it in world coordinates, so every
 * number in the table and the calls is a world centre or a world size. Components are wired
 * through SerializedFields.Set using private field names written as strings. The per-day settings
 * type is non-public, so it is created and filled through reflection.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Stove;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using LorvoTec.Weather;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    /// <summary>
    /// The gameplay scene as its scene file would hold it: the objects of example/Scenes.cs, the
    /// house model's named parts, the inactive greybox with the story spine and prototypes, and the
    /// blizzard with the house's weather-free volume. The house (8 x 8 m) stands at the origin with
    /// its door at -z; the yard's snow, the chopping stump and the last tree are outside.
    /// </summary>
    internal static class StoryScene
    {
        // Modelled house parts: name, centre, size. Only the counter and the stump have colliders.
        private static readonly (string Name, float X, float Y, float Z, float W, float H, float D)[] Parts =
        {
            ("Foundation", 0f, -0.02f, 0f, 8f, 0.1f, 8f), ("Mattress", -2.8f, 0.3f, 3.2f, 2f, 0.25f, 1f),
            ("Entry door", 0f, 1f, -4f, 1f, 2f, 0.06f), ("Entry knob", -0.4f, 1f, -4.06f, 0.06f, 0.06f, 0.06f),
            ("Book", -3.6f, 0.06f, 0f, 0.12f, 0.04f, 0.18f), ("Book.001", -3.6f, 0.06f, 0.2f, 0.12f, 0.04f, 0.18f),
            ("Dresser", -1f, 0.5f, 3.7f, 1f, 1f, 0.5f), ("Shelf", 0.5f, 0.8f, 3.8f, 1f, 1.6f, 0.3f),
            ("Hacksaw blade", -1.5f, 0.05f, -3.5f, 0.3f, 0.02f, 0.02f), ("Hacksaw frame", -1.5f, 0.1f, -3.5f, 0.32f, 0.02f, 0.02f),
            ("Hacksaw grip", -1.72f, 0.07f, -3.5f, 0.08f, 0.05f, 0.03f), ("Bandage hollow roll", -0.8f, 0.08f, -3.5f, 0.1f, 0.1f, 0.1f),
            ("Cradle mattress", 2.5f, 0.5f, 3f, 0.5f, 0.08f, 0.8f), ("Baby blanket", 2.5f, 0.57f, 3.1f, 0.4f, 0.06f, 0.5f),
            ("Fridge body", 3.5f, 0.9f, -1f, 0.7f, 1.8f, 0.7f), ("Fridge door", 3.12f, 0.9f, -1f, 0.05f, 1.7f, 0.68f),
            ("Fridge handle", 3.08f, 1.1f, -0.72f, 0.03f, 0.3f, 0.03f),
            ("Cabinet front", 3.28f, 0.45f, 1.15f, 0.03f, 0.8f, 0.68f), ("Cabinet pull", 3.25f, 0.6f, 0.9f, 0.02f, 0.1f, 0.02f),
            ("Basement hatch", 1f, 0.03f, -1.5f, 0.9f, 0.04f, 0.9f), ("Plane.003", 0f, 0f, 0f, 1.1f, 0.01f, 1.3f),
            ("Axe shaped handle.001", 1.5f, 0.05f, -3f, 0.05f, 0.05f, 0.7f), ("Cube", 1.5f, 0.06f, -2.68f, 0.02f, 0.1f, 0.15f),
            ("Counter", 3.6f, 0.45f, 1.5f, 0.6f, 0.9f, 1.5f), ("Countertop", 3.6f, 0.92f, 1.5f, 0.65f, 0.04f, 1.55f),
            ("Chopping stump", 0f, 0.25f, -7f, 0.5f, 0.5f, 0.5f),
        };

        public static void Define()
        {
            SceneManager.Define(Scenes.Gameplay, () =>
            {
                GameScenes.BuildGameplayScene();

                // The yard's snow lies just above that floor, the house's floor above both.
                Box(null, "Yard", 0f, -0.04f, 0f, 40f, 0.1f, 40f, true).GetComponent<Renderer>().sharedMaterial = Lit("Snow");
                BuildHouse();
                BuildGreybox();
                // The rig is added when the object is created, and the atmosphere controller right
                // after.
                var weather = new GameObject("Blizzard", typeof(BlizzardRig)).AddComponent<BlizzardAtmosphereController>();
                var interior = new GameObject("House Interior").AddComponent<BoxCollider>();
                interior.isTrigger = true;
                interior.center = new Vector3(0f, 1.5f, 0f);
                // Centred at 1.5 m with a height of 3 m, the trigger spans the 8 × 8 m house
                // footprint from the floor up to 3 m.
                interior.size = new Vector3(8f, 3f, 8f);
                // Uses the array form of the exclusion field, not the single field that
                // WeatherTests covers as the legacy case.
                SerializedFields.Set(weather, "_fogExclusionVolumes", new[] { interior });
            });
        }

        private static void BuildHouse()
        {
            Transform house = new GameObject("house_Refined").transform;
            foreach (var (name, x, y, z, w, h, d) in Parts)
            {
                // Counter, Countertop and Chopping stump keep their cube collider; every other
                // part is visual only.
                Box(house, name, x, y, z, w, h, d, name is "Counter" or "Countertop" or "Chopping stump");
            }
            // Eleven boards (indices 0 to 10) are named .000 to .010. Each is 0.02 m thick and
            // raised 0.02 m per index, so they stack without gaps from y 0.05 to 0.25.
            for (int i = 0; i <= 10; i++)
            {
                Box(house, $"Broken furniture board.{i:000}", -3.5f, 0.05f + 0.02f * i, -0.8f, 0.6f, 0.02f, 0.1f);
            }
            // The face shows a cell of a 2048-pixel expression atlas.
            Transform head = Box(house, "Baby head", 2.5f, 0.61f, 2.8f, 0.14f, 0.14f, 0.14f);
            // The face is parented to the head, whose world scale is 0.14. Box therefore gives it
            // a local x scale of 0.12/0.14 ≈ 0.857, which keeps the face 0.12 m wide.
            Transform face = Box(head, "Baby face", 2.5f, 0.61f, 2.72f, 0.12f, 0.12f, 0.01f);
            Material atlas = Lit("Baby");
            // Puts a texture of the atlas size into the URP base-map slot of the face material.
            atlas.SetTexture("_BaseMap", new Texture2D(2048, 2048));
            face.GetComponent<Renderer>().sharedMaterial = atlas;
            face.gameObject.AddComponent<BabyFace>();
        }

        private static void BuildGreybox()
        {
            Transform greybox = new GameObject("LORVOTEC_GREYBOX").transform;
            // Deactivated first, so that components added below do not wake until something
            // activates the root.
            greybox.gameObject.SetActive(false);
            var food = Resources.Load<ItemDefinition>("Configs/Gameplay/Items/BabyFood");

            Transform indoor = Empty(greybox, "DAY1_IndoorFirewood", Vector3.zero);
            for (int i = 0; i < 2; i++)
            {
                // Two pieces of 20 heat each, 0.3 m apart along z at -0.6 and -0.3.
                Fuel(Box(indoor, "Firewood", -2.2f, 0.1f, -0.6f + 0.3f * i, 0.5f, 0.1f, 0.1f, true), 20f);
            }
            Transform outdoor = Empty(greybox, "DAY2_OutdoorBranches", Vector3.zero);
            Box(outdoor, "Branch", 0f, 0f, 0f, 0.6f, 0.08f, 0.08f, true);
            Transform tree = Empty(greybox, "DAY3_LastTree", Vector3.zero);
            // The collider sits on the tree root, where AxeHitTarget is added, and matches the
            // Trunk box below.
            var trunk = tree.gameObject.AddComponent<BoxCollider>();
            trunk.center = new Vector3(0f, 1.5f, 0f);
            trunk.size = new Vector3(0.4f, 3f, 0.4f);
            Box(tree, "Trunk", 0f, 1.5f, 0f, 0.4f, 3f, 0.4f);
            Transform logs = Empty(tree, "Logs", Vector3.zero);
            for (int i = 0; i < 2; i++)
            {
                // Two logs of 15 heat at z -0.3 and 0.3, each given the Firewood definition.
                // Define reads a WorldItem off the object, so it runs after the components are
                // added.
                Define(Fuel(Box(logs, "Log", 0f, 0.12f, -0.3f + 0.6f * i, 0.6f, 0.2f, 0.2f, true), 15f).transform, "Firewood");
            }
            // The hit target gets the Logs parent as its fragments.
            SerializedFields.Set(tree.gameObject.AddComponent<AxeHitTarget>(), "_fragments", logs);

            // Placed over the modelled Axe shaped handle.001 and Cube parts. Its 0.75 m collider
            // along z covers the 0.7 m handle.
            Transform axe = Empty(greybox, "AXE_Pickup", new Vector3(1.5f, 0.06f, -3f));
            axe.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.12f, 0.12f, 0.75f);
            axe.gameObject.AddComponent<SpringAxeController>();
            Define(axe, "Axe");
            Box(axe, "Handle", 1.5f, 0.06f, -3f, 0.04f, 0.04f, 0.7f);
            Box(axe, "Head", 1.5f, 0.06f, -2.68f, 0.03f, 0.1f, 0.14f);
            Box(axe, "Blade_Edge", 1.5f, 0.06f, -2.62f, 0.01f, 0.1f, 0.02f);

            Transform wake = Empty(greybox, "Wake_Near_Bed", Vector3.zero);
            Transform dayFour = Empty(greybox, "PlayerSpawn_Day4", Vector3.zero);
            Transform dayFive = Empty(greybox, "PlayerSpawn_Day5", Vector3.zero);
            // Days 1 to 4 use Baby_Food and day 5 uses Final_Baby_Food (see the loop below).
            GameObject meal = Food(greybox, "Baby_Food"), finalMeal = Food(greybox, "Final_Baby_Food");

            // The story spine: flow and day state on one object, with the stove, the baby's intake,
            // the final destination and the two story steps no code creates.
            Transform spine = Empty(greybox, "Game Flow", Vector3.zero);
            var world = spine.gameObject.AddComponent<DayWorldState>();
            var flow = spine.gameObject.AddComponent<GameFlowController>();
            SerializedFields.Set(flow, "_world", world);
            Transform stoveRoot = Empty(spine, "Stove", new Vector3(-3f, 0f, -2f));
            var stove = stoveRoot.gameObject.AddComponent<StoveController>();
            Box(stoveRoot, "Stove Body", -3.1f, 0.5f, -2f, 0.8f, 1f, 1f, true);
            // The leaf's centre is at z -2 with a depth of 0.6 m, so it runs from -2.3 to -1.7 and
            // the hinge sits on its -2.3 edge.
            Transform hinge = Empty(stoveRoot, "Stove Door", new Vector3(-2.48f, 0.5f, -2.3f));
            Box(hinge, "Stove Door Leaf", -2.48f, 0.5f, -2f, 0.04f, 0.5f, 0.6f, true);
            // The door turns about its own transform, which is the hinge, up to 110 degrees.
            var door = hinge.gameObject.AddComponent<DragDoor>();
            SerializedFields.Set(door, "_hinge", hinge);
            SerializedFields.Set(door, "_openAngle", 110f);
            SerializedFields.Set(door, "_interactionText", "Потянуть дверцу печи");
            // Empty adds no collider, so the BoxCollider read next is expected to come with
            // StoveFuelIntake.
            var intake = Empty(stoveRoot, "Fuel Intake", new Vector3(-2.2f, 0.5f, -2f)).gameObject.AddComponent<StoveFuelIntake>();
            intake.GetComponent<BoxCollider>().isTrigger = true;
            // This trigger spans x -2.45 to -1.95, just outside the door leaf at -2.48 and the
            // stove body, which ends at -2.7.
            intake.GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.7f, 0.9f);
            SerializedFields.Set(intake, "_stove", stove);
            SerializedFields.Set(intake, "_door", door);
            // Fire sits at x -3, inside the stove body, which spans x -3.5 to -2.7.
            SerializedFields.Set(intake, "_fuelDestination", Empty(stoveRoot, "Fire", new Vector3(-3f, 0.4f, -2f)));
            // As with the intake, the trigger read below is expected to come with
            // BabyFeedingIntake.
            var baby = Empty(spine, "Baby", Vector3.zero).gameObject.AddComponent<BabyFeedingIntake>();
            baby.GetComponent<BoxCollider>().isTrigger = true;
            SerializedFields.Set(baby, "_food", food);
            Transform destination = Empty(spine, "Final Stove Destination", new Vector3(-3f, 0.5f, -2f));
            // Faces world -x.
            destination.rotation = Quaternion.LookRotation(Vector3.left);
            StoryStep(spine, "Give Warmth", new Vector3(-3f, 0.45f, -0.9f), new Vector3(0.5f, 0.9f, 0.5f), flow, DayThreeInteractable.StoryAction.GiveWarmth);
            StoryStep(spine, "Enter Stove", new Vector3(-2.6f, 0.5f, -2f), new Vector3(0.16f, 0.5f, 0.5f), flow, DayThreeInteractable.StoryAction.EnterStove);

            // Each day's prototypes come and go; the axe stays from day 2 on.
            Type settingsType = typeof(DayWorldState).GetNestedType("DaySettings", System.Reflection.BindingFlags.NonPublic);
            var days = Array.CreateInstance(settingsType, 5);
            GameObject day1 = indoor.gameObject, day2 = outdoor.gameObject, day3 = tree.gameObject, tool = axe.gameObject;
            // Index 0 is day 1. The axe is off on day 1 and on from day 2. Each disable list
            // includes the previous day's prototype, and day 5 disables nothing.
            var enable = new[] { new[] { day1 }, new[] { day2, tool }, new[] { day3, tool }, new[] { tool }, new[] { tool } };
            var disable = new[] { new[] { day2, day3, tool }, new[] { day1, day3 }, new[] { day2 }, new[] { day3 }, Array.Empty<GameObject>() };
            for (int day = 0; day < 5; day++)
            {
                object settings = Activator.CreateInstance(settingsType);
                // Configs load as Day1 to Day5 from the zero-based loop index.
                settingsType.GetField("Config").SetValue(settings, Resources.Load<DayConfig>($"Configs/Gameplay/Days/Day{day + 1}"));
                // Days 1 to 3 start at Wake_Near_Bed; days 4 and 5 use their own spawns.
                settingsType.GetField("Spawn").SetValue(settings, day < 3 ? wake : day == 3 ? dayFour : dayFive);
                settingsType.GetField("FoodPortion").SetValue(settings, day < 4 ? meal : finalMeal);
                settingsType.GetField("Enable").SetValue(settings, enable[day]);
                settingsType.GetField("Disable").SetValue(settings, disable[day]);
                days.SetValue(settings, day);
            }
            SerializedFields.Set(world, "_days", days);
            SerializedFields.Set(world, "_stove", stove);
            SerializedFields.Set(world, "_baby", baby);
            SerializedFields.Set(world, "_finalStoveDoor", door);
            SerializedFields.Set(world, "_finalStoveDestination", destination);
        }

        /// <summary>
        /// Builds a clickable step: a sized collider, a DayThreeInteractable bound to the flow and
        /// action with the object's name as its prompt, and an AdvanceDayThreeAction on the same
        /// object as its only success action.
        /// </summary>
        private static void StoryStep(Transform parent, string name, Vector3 position, Vector3 size, GameFlowController flow, DayThreeInteractable.StoryAction action)
        {
            Transform step = Empty(parent, name, position);
            step.gameObject.AddComponent<BoxCollider>().size = size;
            var interactable = step.gameObject.AddComponent<DayThreeInteractable>();
            SerializedFields.Set(interactable, "_flow", flow);
            SerializedFields.Set(interactable, "_action", action);
            SerializedFields.Set(interactable, "_interactionText", name);
            SerializedFields.Set(interactable, "_successActions", new MonoBehaviour[] { step.gameObject.AddComponent<AdvanceDayThreeAction>() });
        }

        private static GameObject Food(Transform parent, string name)
        {
            // Keeps its collider, and is made carryable and defined as BabyFood.
            Transform portion = Box(parent, name, 0f, 0f, 0f, 0.1f, 0.12f, 0.1f, true);
            portion.gameObject.AddComponent<Carryable>();
            Define(portion, "BabyFood");
            return portion.gameObject;
        }

        private static FuelItem Fuel(Transform item, float heat)
        {
            var fuel = item.gameObject.AddComponent<FuelItem>();
            SerializedFields.Set(fuel, "_heatValue", heat);
            return fuel;
        }

        /// <summary>
        /// Looks the definition up by file name under Configs/Gameplay/Items. The object must
        /// already hold a WorldItem.
        /// </summary>
        private static void Define(Transform item, string definition) => SerializedFields.Set(item.GetComponent<WorldItem>(),
            "_definition", Resources.Load<ItemDefinition>("Configs/Gameplay/Items/" + definition));

        private static Material Lit(string name) => new(Shader.Find("Universal Render Pipeline/Lit")) { name = name };

        /// <summary>
        /// Parents without keeping world position, then sets the world position, so the given
        /// position is world space whatever the parent's transform is.
        /// </summary>
        private static Transform Empty(Transform parent, string name, Vector3 position)
        {
            Transform empty = new GameObject(name).transform;
            empty.SetParent(parent, false);
            empty.position = position;
            return empty;
        }

        // A modelled box: centre and size in world space, its collider only when the model has one.
        private static Transform Box(Transform parent, string name, float x, float y, float z, float w, float h, float d, bool collider = false)
        {
            // Unity's cube primitive is 1 m on a side, so its scale equals its size in metres.
            GameObject part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.name = name;
            if (!collider)
            {
                // DestroyImmediate removes the collider at once, rather than at the end of the
                // frame.
                Object.DestroyImmediate(part.GetComponent<Collider>());
            }
            part.transform.SetParent(parent, false);
            part.transform.position = new Vector3(x, y, z);
            // Dividing by the parent's world scale keeps the world size at w × h × d. For example,
            // under a parent of scale 0.14 a 0.12 m part gets a local scale of about 0.857.
            Vector3 scale = parent != null ? parent.lossyScale : Vector3.one;
            part.transform.localScale = new Vector3(w / scale.x, h / scale.y, d / scale.z);
            return part.transform;
        }
    }
}
