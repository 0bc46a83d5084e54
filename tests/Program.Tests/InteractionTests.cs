/*
 * Exercises the hero's look-and-use interaction loop from input to result. Each test calls
 * StartHero to build the gameplay container and a controllable hero standing on a floor at the
 * origin. It then places primitive cubes about 1.2 units ahead (+z) or to the right (+x) and
 * attaches components through Add, so their serialized fields are set before Awake. Finally it
 * drives simulated keys and mouse while advancing the engine loop, and checks the hint UI,
 * transforms, physics, stove heat or feeding. StartHero fills _container, _hero and _ui, which the
 * helpers read, so it must run first in every test.
 */
using System;
using System.Reflection;
using _Project.Develop.Runtime.Configs.Gameplay.Hero;
using _Project.Develop.Runtime.Configs.UI.Interaction;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Gameplay.Interaction.Requirements;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Stove;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    public class InteractionTests : EngineTest
    {
        /// <summary>
        /// Gameplay container built by StartHero; tests resolve configs and services such as
        /// ConfigsProviderService through it.
        /// </summary>
        private DIContainer _container;
        private Hero _hero;
        /// <summary>
        /// Root of the interaction hint, hold bar and crosshair; Label and every UI assertion
        /// depend on StartHero having set it.
        /// </summary>
        private GameplayUIRoot _ui;

        [Fact]
        public void LookingAtAnInteractableShowsItsPromptKeyAndOutlineUntilTheHeroLooksAway()
        {
            StartHero();
            // The box sits straight ahead of the hero and the stove 1.2 units to its right, so
            // only the box is in view until the hero turns.
            GameObject box = Cube("Box", new Vector3(0f, 1.5f, 1.2f));
            Add<InteractableObject>(box, ("_interactionText", "Open"));
            var stove = Add<InteractableObject>(Cube("Stove", new Vector3(1.2f, 1.5f, 0f)), ("_promptMode", InteractionPromptMode.World));
            EngineLoop.Step();

            Assert.True(_ui.InteractionHint.gameObject.activeSelf);
            Assert.Equal("Open", Label("InteractRow/Label"));
            // The icon is looked up by the Input System binding path of the E key, and the hint
            // must show that very sprite instance.
            Sprite keyIcon = _container.Resolve<ConfigsProviderService>().GetConfig<InputHintIconsConfig>().Find("<Keyboard>/e");
            Assert.NotNull(keyIcon);
            Assert.Same(keyIcon, _ui.InteractionHint.transform.Find("InteractRow/Key/Icon").GetComponent<Image>().sprite);
            // A focused object carries an outline width of 2 in its renderer's property block, and
            // an unfocused one reads 0.
            Assert.Equal(2f, OutlineWidth(box));

            // Turned to the stove, whose prompt hangs over it in the world.
            Look(new Vector2(900f, 0f));
            // The door test shows 100 units of look turning the hero 10 degrees, so 900 units face
            // the stove; in World prompt mode the screen hint hides and a WorldInteractionPrompt
            // is placed at the stove's GetPromptPosition.
            Assert.False(_ui.InteractionHint.gameObject.activeSelf);
            Assert.Equal(0f, OutlineWidth(box));
            var prompt = Object.FindAnyObjectByType<WorldInteractionPrompt>();
            Assert.True(prompt.gameObject.activeSelf);
            Assert.Equal(stove.GetPromptPosition(), prompt.transform.position);
            Assert.Equal(2f, OutlineWidth(stove.gameObject));
        }

        [Fact]
        public void EUsesTheTargetHoldFillsTheBarFirstAndALockedDoorShowsItsMessage()
        {
            StartHero();
            GameObject box = Cube("Box", new Vector3(0f, 1.5f, 1.2f));
            // The lid comes from Lift, so each completed use raises it by exactly 1.
            var use = Add<InteractableObject>(box, ("_successActions", new MonoBehaviour[] { Lift(box, out Transform lid) }));
            EngineLoop.Step();

            // Without hold mode a tap uses the box at once, taking the lid from 0 to 1.
            Tap(Key.E);
            Assert.Equal(1f, lid.position.y, 3);

            // Hold mode is switched on after Awake, and the next use of the same object already
            // requires E to be held.
            SerializedFields.Set(use, "_holdToInteract", true);
            InputDevicesState.SetKey(Key.E, true);
            EngineLoop.Run(0.5f);
            Assert.True(_ui.HoldProgress.gameObject.activeSelf);
            // Half a second in, the bar sits near half, which fits a hold of about one second, and
            // the lid has not moved yet.
            Assert.InRange(_ui.HoldProgress.GetComponent<Slider>().value, 0.4f, 0.6f);
            Assert.Equal(1f, lid.position.y, 3);
            // Another 0.6 s brings the hold to about 1.1 s, past a full bar, so the use fires
            // once: the lid reaches 2 and the bar hides.
            EngineLoop.Run(0.6f);
            InputDevicesState.SetKey(Key.E, false);
            EngineLoop.Step();
            Assert.Equal(2f, lid.position.y, 3);
            Assert.False(_ui.HoldProgress.gameObject.activeSelf);

            // Object.Destroy takes effect at the end of the frame, so the door becomes the target
            // only on the following steps.
            Object.Destroy(box);
            // The hinge at (-0.3, 1.5, 1.2) puts the panel centre at (0, 1.5, 1.2), where the box
            // was; locked makes Door give it a lock check that always returns true.
            Door(new Vector3(-0.3f, 1.5f, 1.2f), locked: true);
            Tap(Key.E);
            EngineLoop.Step();
            // Using a locked door keeps the hint visible and replaces its label with the door's
            // refusal message.
            Assert.Equal("Без ключа не открыть.", Label("InteractRow/Label"));
            Assert.True(_ui.InteractionHint.gameObject.activeSelf);
        }

        [Fact]
        public void RequirementRefusesWithItsMessageThenActionListsRunAndAFlipFlopSwitchesOnASecondPress()
        {
            StartHero();
            GameObject chest = Cube("Chest", new Vector3(0f, 1.5f, 1.2f));
            var key = new GameObject("Key");
            // The key starts inactive, so the ObjectActiveRequirement watching it refuses and no
            // success action runs.
            key.SetActive(false);
            var lid = new GameObject("Lid").transform;
            var hinge = new GameObject("Hinge").transform;
            var drawer = new GameObject("Drawer").transform;
            var clip = Resources.Load<AudioClip>("Story/Audio/MenuHover");
            // The parallel group starts a 0.2 s lift, a 0.2 s 90-degree hinge turn, a sound and a
            // log line together; the toggle listed after it moves the drawer one unit forward with
            // no duration.
            var parallel = Add<ParallelInteractionAction>(chest, ("_actions", new System.Collections.Generic.List<MonoBehaviour>
            {
                Add<MoveInteractionAction>(chest, ("_target", lid), ("_offset", Vector3.up), ("_duration", 0.2f)),
                Add<RotateObjectInteractionAction>(chest, ("_target", hinge), ("_rotationOffset", new Vector3(0f, 90f, 0f)), ("_duration", 0.2f)),
                Add<PlaySoundInteractionAction>(chest, ("_clip", clip)),
                Add<DebugLogInteractionAction>(chest, ("_message", "chest opened")),
            }));
            var toggle = Add<ToggleMoveInteractionAction>(chest, ("_target", drawer), ("_offset", Vector3.forward), ("_duration", 0f));
            Add<InteractableObject>(chest,
                ("_requirements", new MonoBehaviour[] { Add<ObjectActiveRequirement>(chest, ("_target", key), ("_failureReason", "Need the key")) }),
                ("_successActions", new MonoBehaviour[] { parallel, toggle }));
            EngineLoop.Step();

            Tap(Key.E);
            // The requirement's failure reason becomes the hint label, and the lid stays at the
            // origin.
            Assert.Equal("Need the key", Label("InteractRow/Label"));
            Assert.Equal(Vector3.zero, lid.position);

            key.SetActive(true);
            // Console output is captured to check the debug action's message, and the finally
            // block restores the writer even when an assertion throws.
            var log = new System.IO.StringWriter();
            System.IO.TextWriter output = Console.Out;
            Console.SetOut(log);
            try
            {
                Tap(Key.E);
                // The sound action plays through an AudioSource on the chest.
                Assert.True(chest.GetComponent<AudioSource>().isPlaying);
                // 0.3 s outlasts both 0.2 s animations, so the lid ends 1 up, the hinge at 90
                // degrees and the drawer 1 forward.
                EngineLoop.Run(0.3f);
            }
            finally
            {
                Console.SetOut(output);
            }
            Assert.Contains("chest opened", log.ToString());
            Assert.Equal(1f, lid.position.y, 3);
            Assert.Equal(90f, hinge.eulerAngles.y, 1);
            Assert.Equal(1f, drawer.position.z, 3);
            // A second use toggles the drawer back to z = 0.
            Tap(Key.E);
            EngineLoop.Run(0.3f);
            Assert.Equal(0f, drawer.position.z, 3);

            Object.Destroy(chest);
            GameObject lamp = Cube("Lamp", new Vector3(0f, 1.5f, 1.2f));
            var shade = new GameObject("Shade").transform;
            // Branch A raises the shade by 1 over 1 s, and branch B moves it right by 1 over 0.2
            // s; with interrupt allowed, a second press starts B while A is still running.
            Add<InteractableObject>(lamp, ("_successActions", new MonoBehaviour[]
            {
                Add<FlipFlopInteractionAction>(lamp, ("_allowInterrupt", true),
                    ("_branchA", new MonoBehaviour[] { Add<MoveInteractionAction>(lamp, ("_target", shade), ("_offset", Vector3.up), ("_duration", 1f)) }),
                    ("_branchB", new MonoBehaviour[] { Add<MoveInteractionAction>(lamp, ("_target", shade), ("_offset", Vector3.right), ("_duration", 0.2f)) }))
            }));
            EngineLoop.Step();
            Tap(Key.E);
            EngineLoop.Run(0.3f);
            // 0.3 s into the 1 s lift the shade is only part way up, so the check is loose,
            // between 0.2 and 0.6.
            float raised = shade.position.y;
            Assert.InRange(raised, 0.2f, 0.6f);
            Tap(Key.E);
            EngineLoop.Run(0.5f);
            // B completed its full move to x = 1 while y kept the raised value, so A stopped at
            // the second press and did not resume.
            Assert.Equal(new Vector3(1f, raised, 0f), shade.position);
        }

        [Fact]
        public void ADoorTurnsWithTheMouseWhileEIsHeldAndStopsAtItsLimits()
        {
            StartHero();
            // The panel centre lands straight ahead, so holding E grabs the door.
            DragDoor door = Door(new Vector3(-0.3f, 1.5f, 1.2f));
            Transform hinge = door.transform.parent;
            InputDevicesState.SetKey(Key.E, true);
            EngineLoop.Step();

            Look(new Vector2(100f, 0f));
            // 100 units of mouse turn the hinge 50 degrees, and the hero's body does not turn
            // while the door is held.
            Assert.Equal(50f, hinge.localEulerAngles.y, 1);
            Assert.Equal(0f, _hero.Character.transform.eulerAngles.y, 3);
            Look(new Vector2(400f, 0f));
            // 400 more units would reach 250 degrees, but the door stops at its 90-degree open
            // angle, an open fraction of 1.
            Assert.Equal((90f, 1f), (hinge.localEulerAngles.y, door.OpenFraction));
            Look(new Vector2(-1000f, 30f));
            // -1000 units swing it past closed, so it clamps at 0.
            Assert.Equal((0f, 0f), (hinge.localEulerAngles.y, door.OpenFraction));

            InputDevicesState.SetKey(Key.E, false);
            Look(new Vector2(100f, 0f));
            Assert.Equal(0f, door.OpenFraction);
            // Once E is released, the same 100 units turn the hero 10 degrees and leave the door
            // shut.
            Assert.Equal(10f, _hero.Character.transform.eulerAngles.y, 1);
        }

        [Fact]
        public void HoldingEOnACarryableCarriesItOnASpringScrollMovesItRotateTurnsItAndReleaseDropsIt()
        {
            StartHero();
            Rigidbody log = Item("Log", new Vector3(0f, 0.15f, 1.2f));
            EngineLoop.Run(0.2f);
            // Looking down at the log on the floor brings up the pick-up row of the hint.
            Look(new Vector2(0f, -450f));
            Assert.True(_ui.InteractionHint.transform.Find("PickUpRow").gameObject.activeSelf);
            var slot = _hero.Character.GetComponent<CarrySlot>();
            Transform grip = _hero.Character.CarryGrip;

            InputDevicesState.SetKey(Key.E, true);
            // After 1 s of holding E, the CarrySlot holds the log, and its spring keeps the log
            // within 0.05 of the carry grip.
            EngineLoop.Run(1f);
            Assert.Same(log.GetComponent<WorldItem>(), slot.HeldItem);
            Assert.True(Vector3.Distance(log.position, grip.position) < 0.05f);

            // Scrolling moves the grip: its local z is expected at 1.01, with the log still
            // following within 0.05.
            InputDevicesState.Scroll(2f);
            EngineLoop.Run(1f);
            Assert.Equal(1.01f, grip.localPosition.z, 3);
            Assert.True(Vector3.Distance(log.position, grip.position) < 0.05f);

            Quaternion before = log.rotation;
            // With the right button held, the mouse turns the carried log (about 40 degrees for
            // 100 units) instead of the hero, whose yaw stays 0.
            InputDevicesState.SetMouseButton(1, true);
            Look(new Vector2(100f, 0f));
            InputDevicesState.SetMouseButton(1, false);
            EngineLoop.Run(1f);
            Assert.InRange(Quaternion.Angle(before, log.rotation), 38f, 42f);
            Assert.Equal(0f, _hero.Character.transform.eulerAngles.y, 3);

            // Letting go of E drops the log, which falls below 0.3 within half a second.
            InputDevicesState.SetKey(Key.E, false);
            EngineLoop.Run(0.5f);
            Assert.Null(slot.HeldItem);
            Assert.True(log.position.y < 0.3f);

            // A scripted grip stays without E and is thrown forward on the next press.
            Assert.True((bool)typeof(CarrySlot).GetMethod("PlaceInHand", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(slot, new object[] { log.GetComponent<Carryable>() }));
            // Reflection reaches the non-public PlaceInHand, which must return true for the log to
            // count as taken.
            EngineLoop.Run(0.5f);
            Assert.NotNull(slot.HeldItem);
            InputDevicesState.SetKey(Key.E, true);
            EngineLoop.Step();
            Assert.Null(slot.HeldItem);
            // The expected 1.8 × √0.5 ≈ 1.27 on z is what a speed of 1.8 gives along a view 45
            // degrees below level, the view kept since looking down at the log.
            Assert.Equal(1.8f * Mathf.Sqrt(0.5f), log.linearVelocity.z, 2);
        }

        [Fact]
        public void ASwungAxeFlashesAPlainTargetAndBreaksOneWithFragmentsIntoFuel()
        {
            StartHero();
            GameObject axe = Cube("Axe", new Vector3(0f, 0.35f, 1.2f));
            axe.transform.localScale = new Vector3(0.08f, 0.7f, 0.08f);
            // The axe is an ordinary cube given SpringAxeController and a definition whose type id
            // is axe.
            axe.AddComponent<SpringAxeController>();
            var definition = ScriptableObject.CreateInstance<ItemDefinition>();
            SerializedFields.Set(definition, "_typeId", "axe");
            SerializedFields.Set(axe.GetComponent<WorldItem>(), "_definition", definition);
            PickUp();
            // Looks back up to level after PickUp's look down, so the carried axe points at the
            // targets ahead.
            Look(new Vector2(0f, 450f));
            EngineLoop.Run(1f);
            Assert.NotNull(_hero.Character.GetComponent<CarrySlot>().HeldItem);

            // The box sits ahead at head height and within the swing; it has only a hit renderer
            // and no fragments.
            GameObject box = Cube("Box", new Vector3(0f, 1.3f, 1.05f), 0.3f);
            var renderer = box.GetComponent<Renderer>();
            Add<AxeHitTarget>(box, ("_hitRenderer", renderer));
            EngineLoop.Step();
            // The right button plus a downward mouse move swings the axe, and the check waits up
            // to 0.5 s for the hit colour to appear in the renderer's property block.
            InputDevicesState.SetMouseButton(1, true);
            InputDevicesState.MoveMouse(new Vector2(0f, -25f));
            var block = new MaterialPropertyBlock();
            int baseColor = Shader.PropertyToID("_BaseColor");
            Assert.True(EngineLoop.RunUntil(() =>
            {
                renderer.GetPropertyBlock(block);
                return block.GetColor(baseColor) == new Color(1f, 0.62f, 0.24f);
            }, 0.5f));
            // A target without fragments only flashes and stays active.
            Assert.True(box.activeSelf);
            InputDevicesState.SetMouseButton(1, false);
            EngineLoop.Run(1f);
            renderer.GetPropertyBlock(block);
            // A second after release, the block's base colour reads (0, 0, 0, 0), so the flash
            // colour is no longer set.
            Assert.Equal(new Color(0f, 0f, 0f, 0f), block.GetColor(baseColor));

            Object.Destroy(box);
            GameObject chair = Cube("Chair", new Vector3(0f, 1.3f, 1.05f), 0.3f);
            var fragments = new GameObject("Fragments").transform;
            fragments.SetParent(chair.transform, false);
            for (int i = 0; i < 2; i++)
                Cube("Plank", chair.transform.position + new Vector3(0.2f * i, 0f, 0.3f), 0.1f).transform.SetParent(fragments, true);
            foreach (Transform plank in fragments)
                plank.gameObject.AddComponent<FuelItem>();
            Add<AxeHitTarget>(chair, ("_fragments", fragments));
            // Adding AxeHitTarget with fragments hides them at once.
            Assert.False(fragments.gameObject.activeInHierarchy);
            InputDevicesState.SetMouseButton(1, true);
            InputDevicesState.MoveMouse(new Vector2(0f, -25f));
            Assert.True(EngineLoop.RunUntil(() => !chair.activeSelf, 0.5f));
            // The chair is now inactive, yet the fragments are active in the hierarchy, so the
            // break moved them out from under the chair; both planks keep their FuelItem.
            Assert.True(fragments.gameObject.activeInHierarchy);
            Assert.Equal(2, fragments.GetComponentsInChildren<FuelItem>().Length);
        }

        [Fact]
        public void FuelDroppedIntoTheStoveBurnsOnlyWithItsDoorOpenAndTheHeatCoolsToCritical()
        {
            StartHero();
            // Heat starts at 60 and falls by 5 per second; the stove turns critical at 10.
            var stove = Add<StoveController>(new GameObject("Stove"),
                ("_startingHeat", 60f), ("_coolingPerSecond", 5f), ("_criticalHeat", 10f));
            // Door turns this hinge -90 degrees because its x is positive, putting the panel at
            // (1.2, 1.5, 0) on the hero's right, already half open.
            DragDoor door = Door(new Vector3(1.2f, 1.5f, -0.3f), 0.5f);
            // The intake is a 0.8-unit trigger box ahead at floor level, tied by StoveFuelIntake
            // to this stove and door.
            GameObject intake = new GameObject("Intake");
            intake.transform.position = new Vector3(0f, 0.3f, 0.5f);
            intake.transform.localScale = Vector3.one * 0.8f;
            intake.AddComponent<BoxCollider>().isTrigger = true;
            Add<StoveFuelIntake>(intake, ("_stove", stove), ("_door", door));
            Rigidbody fuel = Item("Firewood", new Vector3(0f, 0.15f, 1.2f));
            SerializedFields.Set(fuel.gameObject.AddComponent<FuelItem>(), "_heatValue", 30f);

            // Carried through the intake and dropped into it while the door is half open.
            PickUp();
            // Releasing E drops the firewood inside the intake as a non-kinematic body; with the
            // door only half open it does not burn yet.
            InputDevicesState.SetKey(Key.E, false);
            EngineLoop.Run(0.5f);
            Assert.True(intake.GetComponent<Collider>().bounds.Contains(fuel.position));
            Assert.False(fuel.isKinematic);

            // The stove door is on the hero's right.
            Look(new Vector2(900f, 450f));
            // Turning right 90 degrees and back up to level puts the door ahead, and holding E
            // grabs it so the 100-unit drag can open it further.
            InputDevicesState.SetKey(Key.E, true);
            EngineLoop.Step();
            // jump keeps the largest one-frame rise in heat, so the firewood's 30 must arrive in a
            // single step when it burns and is destroyed.
            float heat = stove.Heat, jump = 0f;
            InputDevicesState.MoveMouse(new Vector2(100f, 0f));
            Assert.True(EngineLoop.RunUntil(() =>
            {
                jump = Mathf.Max(jump, stove.Heat - heat);
                heat = stove.Heat;
                return fuel == null;
            }, 1f));
            Assert.Equal(30f, jump, 0.1f);
            // The burn happened only after the door reached an open fraction of at least 0.65.
            Assert.True(door.OpenFraction >= 0.65f);

            Assert.False(stove.IsCritical);
            heat = stove.Heat;
            EngineLoop.Run(1f);
            // With no fuel left, one second cools the stove by its 5 per second.
            Assert.Equal(heat - 5f, stove.Heat, 0.05f);
            Assert.True(EngineLoop.RunUntil(() => stove.IsCritical, 20f, 0.1f));
            // Critical is reached at 10, and the range allows about 0.5 below it: one 0.1 s of
            // cooling at 5 per second past the threshold.
            Assert.InRange(stove.Heat, 9.4f, 10f);
        }

        [Fact]
        public void TheRightFoodCarriedIntoTheBabysIntakeFeedsItOnce()
        {
            StartHero();
            var milk = ScriptableObject.CreateInstance<ItemDefinition>();
            // Only items whose definition is this milk asset count as the baby's food.
            SerializedFields.Set(milk, "_typeId", "baby.milk");
            var intake = new GameObject("Baby");
            intake.transform.position = new Vector3(0f, 1.3f, 0.9f);
            intake.transform.localScale = Vector3.one * 0.5f;
            intake.AddComponent<BoxCollider>().isTrigger = true;
            var baby = Add<BabyFeedingIntake>(intake, ("_food", milk));
            int meals = 0;
            ((UnityEngine.Events.UnityEvent)typeof(BabyFeedingIntake).GetField("_onFed", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(baby)).AddListener(() => meals++);
            var slot = _hero.Character.GetComponent<CarrySlot>();

            // Firewood is the wrong food: carried into the intake it stays held, and the baby
            // stays unfed.
            Rigidbody wood = Item("Firewood", new Vector3(0f, 0.15f, 1.2f));
            PickUp();
            Look(new Vector2(0f, 450f));
            EngineLoop.Run(0.5f);
            Assert.NotNull(slot.HeldItem);
            Assert.False(baby.IsFed);
            InputDevicesState.SetKey(Key.E, false);
            EngineLoop.Run(0.5f);

            // The first bottle is fed and destroyed, so bottle == null holds through Unity's
            // destroyed-object equality; the second survives because the baby is already fed.
            for (int i = 0; i < 2; i++)
            {
                Rigidbody bottle = Item("Bottle", new Vector3(0f, 0.15f, 1.2f));
                SerializedFields.Set(bottle.GetComponent<WorldItem>(), "_definition", milk);
                PickUp();
            Look(new Vector2(0f, 450f));
            EngineLoop.Run(0.5f);
                Assert.Equal(i == 0, bottle == null);
                InputDevicesState.SetKey(Key.E, false);
                EngineLoop.Run(0.5f);
            }
            Assert.True(baby.IsFed);
            // Two bottles raised _onFed exactly once.
            Assert.Equal(1, meals);
        }

        // Looks down at what lies in front on the floor and holds E on it.
        private static void PickUp()
        {
            EngineLoop.Run(0.2f);
            Look(new Vector2(0f, -450f));
            InputDevicesState.SetKey(Key.E, true);
            // E is still held when PickUp returns, so callers release it to drop what was picked
            // up.
            EngineLoop.Run(0.5f);
        }

        /// <summary>
        /// A zero-duration move of a fresh lid one unit up, so each run raises the lid by 1 at
        /// once.
        /// </summary>
        private static MoveInteractionAction Lift(GameObject owner, out Transform lid)
        {
            lid = new GameObject("Lid").transform;
            return Add<MoveInteractionAction>(owner, ("_target", lid), ("_offset", Vector3.up), ("_duration", 0f));
        }

        [Fact]
        public void AHoldIsCancelledByLettingGoOrLookingAwayAndNothingIsShownOrUsedOutsideGameplay()
        {
            StartHero();
            GameObject box = Cube("Box", new Vector3(0f, 1.5f, 1.2f));
            Add<InteractableObject>(box, ("_holdToInteract", true), ("_successActions", new MonoBehaviour[] { Lift(box, out Transform lid) }));
            InputDevicesState.SetKey(Key.E, true);
            // 0.6 s is short of the roughly one-second hold, so letting go cancels it and hides
            // the bar.
            EngineLoop.Run(0.6f);
            InputDevicesState.SetKey(Key.E, false);
            EngineLoop.Step();
            Assert.False(_ui.HoldProgress.gameObject.activeSelf);
            InputDevicesState.SetKey(Key.E, true);
            EngineLoop.Run(0.6f);
            // The second hold is broken by turning 90 degrees away, and the lid never moves.
            Look(new Vector2(900f, 0f));
            EngineLoop.Run(0.6f);
            Assert.False(_ui.HoldProgress.gameObject.activeSelf);
            Assert.Equal(0f, lid.position.y);

            InputDevicesState.SetKey(Key.E, false);
            Look(new Vector2(-900f, 0f));
            Assert.True(_ui.InteractionHint.gameObject.activeSelf);
            // Pausing hides both the hint and the crosshair.
            Resolve<AppStateService>().SetState(AppState.Paused);
            Assert.False(_ui.InteractionHint.gameObject.activeSelf || _ui.Crosshair.activeSelf);
            InputDevicesState.SetKey(Key.E, true);
            // E held through the pause and 0.6 s back into gameplay does not use the box, while
            // the hint and crosshair return.
            EngineLoop.Run(0.6f);
            Resolve<AppStateService>().SetState(AppState.Gameplay);
            EngineLoop.Run(0.6f);
            Assert.Equal(0f, lid.position.y);
            Assert.True(_ui.InteractionHint.gameObject.activeSelf && _ui.Crosshair.activeSelf);
        }

        [Fact]
        public void BrokenActionListsReportTheirFaultACycleBeforeAnyActionRunsAndItemsWithoutTypeAreNotPickedUp()
        {
            StartHero();
            GameObject box = Cube("Box", new Vector3(0f, 1.5f, 1.2f));
            var move = Lift(box, out Transform lid);
            var group = Add<ParallelInteractionAction>(box);
            // move runs first and the group second, so the lid height shows whether anything ran
            // before the group failed.
            Add<InteractableObject>(box, ("_successActions", new MonoBehaviour[] { move, group }));
            // A cycle is found before anything runs; a faulty action fails when its turn comes.
            var cases = new (MonoBehaviour[] Group, string Message, float Lid)[]
            {
                (new MonoBehaviour[] { group }, "Группы действий содержат циклическую ссылку.", 0f),
                (new MonoBehaviour[] { Add<MoveInteractionAction>(box) }, "MoveInteractionAction requires a target.", 1f),
            };
            // Each case puts its list into the group: a group listing itself is a cycle, reported
            // before move runs (lid 0); a MoveInteractionAction without a target fails only on its
            // turn, after move has lifted the lid to 1.
            foreach ((MonoBehaviour[] actions, string message, float height) in cases)
            {
                SerializedFields.Set(group, "_actions", new System.Collections.Generic.List<MonoBehaviour>(actions));
                Tap(Key.E);
                Assert.Equal((message, height), (Label("InteractRow/Label"), lid.position.y));
                EngineLoop.Run(3f);
            }

            Object.Destroy(box);
            Rigidbody stone = Item("Stone", new Vector3(0f, 0.15f, 1.2f));
            // A WorldItem with a null definition has no type, so it gets no hint and is not picked
            // up.
            SerializedFields.Set(stone.GetComponent<WorldItem>(), "_definition", null);
            PickUp();
            Assert.False(_ui.InteractionHint.gameObject.activeSelf);
            Assert.Null(_hero.Character.GetComponent<CarrySlot>().HeldItem);
        }

        // Builds the hero as the gameplay scene does and ticks its controllers every frame.
        private void StartHero()
        {
            StartGame();
            _container = new DIContainer(SceneContainer());
            // The container is built on top of SceneContainer(), and registrations are processed
            // before Initialize.
            GameplayContextRegistrations.Process(_container);
            _container.Initialize();
            // A 60 by 60 slab with its top face at y 0, just under the hero spawned at y 0.05.
            GameObject floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
            floor.transform.localScale = new Vector3(60f, 1f, 60f);
            var config = _container.Resolve<ConfigsProviderService>().GetConfig<HeroConfig>();
            _hero = _container.Resolve<HeroFactory>().Create(config, new Vector3(0f, 0.05f, 0f));
            _hero.EnableControl();
            _ui = _container.Resolve<GameplayUIRoot>();
            // Gameplay state is set so the hint and crosshair show; the pause test switches away
            // from it and back.
            Resolve<AppStateService>().SetState(AppState.Gameplay);
            new GameObject("Ticker").AddComponent<Ticker>().Service = _container.Resolve<ControllersUpdateService>();
            EngineLoop.Run(0.1f);
        }

        private static GameObject Cube(string name, Vector3 position, float size = 0.4f)
        {
            // A primitive cube comes with a collider and a renderer, which focus and OutlineWidth
            // need.
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = name;
            cube.transform.position = position;
            cube.transform.localScale = Vector3.one * size;
            return cube;
        }

        // Adds a component with its serialized fields set before Awake, as a scene would.
        private static T Add<T>(GameObject target, params (string Name, object Value)[] fields) where T : Component
        {
            // The earlier active state is restored, so on an inactive target Awake still waits
            // until it is activated.
            bool active = target.activeSelf;
            // Deactivating first defers Awake and OnEnable of the new component until its fields
            // are set.
            target.SetActive(false);
            T component = target.AddComponent<T>();
            foreach ((string name, object value) in fields)
                SerializedFields.Set(component, name, value);
            target.SetActive(active);
            return component;
        }

        // A door panel on a hinge in front of the hero, turned by dragging the mouse to the right.
        private DragDoor Door(Vector3 hingePosition, float startOpen = 0f, bool locked = false)
        {
            var hinge = new GameObject("Hinge").transform;
            hinge.position = hingePosition;
            // For hinges right of the hero, the -90-degree turn makes the panel's local +x run
            // along world +z; for example, a hinge at (1.2, 1.5, -0.3) puts the panel centre at
            // (1.2, 1.5, 0).
            if (hingePosition.x > 0f)
                hinge.rotation = Quaternion.Euler(0f, -90f, 0f);
            GameObject panel = Cube("Panel", Vector3.zero);
            panel.transform.SetParent(hinge, false);
            panel.transform.localPosition = new Vector3(0.3f, 0f, 0f);
            panel.transform.localScale = new Vector3(0.6f, 0.6f, 0.05f);
            var door = Add<DragDoor>(panel, ("_hinge", hinge), ("_openAngle", 90f), ("_startOpenFraction", startOpen));
            if (locked)
            {
                Func<bool> isLocked = () => true;
                // A locked door is reconfigured through the non-public Configure with a lock check
                // that always returns true.
                typeof(DragDoor).GetMethod("Configure", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(door,
                    new object[] { hinge, Vector3.up, Vector2.right, 90f, "Door", 0f, isLocked, null });
            }
            EngineLoop.Step();
            return door;
        }

        // A carryable piece of firewood, as the story props are made.
        private static Rigidbody Item(string name, Vector3 position, float size = 0.3f)
        {
            GameObject item = Cube(name, position, size);
            // Adding Carryable is expected to leave a WorldItem and a Rigidbody on the cube, since
            // both are read right after; the definition is the Firewood item asset.
            item.AddComponent<Carryable>();
            SerializedFields.Set(item.GetComponent<WorldItem>(), "_definition", Resources.Load<ItemDefinition>("Configs/Gameplay/Items/Firewood"));
            return item.GetComponent<Rigidbody>();
        }

        private static float OutlineWidth(GameObject target)
        {
            var block = new MaterialPropertyBlock();
            target.GetComponent<Renderer>().GetPropertyBlock(block);
            // Reads _OutlineWidth from the renderer's property block, 0 while the outline is off.
            return block.GetFloat(Shader.PropertyToID("_OutlineWidth"));
        }

        /// <summary>
        /// Paths are relative to the hint, for example InteractRow/Label for the prompt text.
        /// </summary>
        private string Label(string path) => _ui.InteractionHint.transform.Find(path).GetComponent<TMP_Text>().text;
    }
}
