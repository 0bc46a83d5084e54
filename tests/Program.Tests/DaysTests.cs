/*
 * Plays the story scene end to end through simulated keyboard and mouse input. Each test boots the
 * gameplay scene with StartStory and may jump to a later day. It then moves the hero with the Aim,
 * Use, Drag, PickUp, CarryTo and Crawl helpers, steps the engine loop, and asserts on scene
 * objects, dialogue lines, the stove's heat and the flow's current day. The helpers share nothing
 * but the live scene and the simulated key, mouse and scroll state, so order matters: E is
 * released before the next use, an item is held before CarryTo, and Listen records only lines
 * delivered after it is attached.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Stove;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    /// <summary>The story on <see cref="StoryScene"/>: the hero is stood somewhere, turned with the mouse, uses things with E.</summary>
    public class DaysTests : EngineTest
    {
        /// <summary>
        /// Spot in front of the stove where fuel, the hand and the legs are carried, facing left,
        /// and let go to burn; one test lifts it by 1.3 to drop firewood from above.
        /// </summary>
        private static readonly Vector3 Intake = new(-2.2f, 0.6f, -2f);

        /// <summary>
        /// Checks the house props: doors open fully when dragged from the right side, the rug moves
        /// only once, the hatch refuses with its line until the key is taken, and each fuel item
        /// has its expected heat value.
        /// </summary>
        [Fact]
        public void HouseSetupMakesDoorsDraggableLocksTheHatchUntilTheKeyAndMakesFuel()
        {
            StartStory();
            Assert.NotNull(Named("Foundation").GetComponent<Collider>());
            // Drag returns the door's OpenFraction, so 1 means fully open after ten frames of a
            // 30-unit mouse move from this spot.
            Assert.Equal(1f, Drag("Entry door Pivot", At(0f, -2.8f), new Vector2(30f, 0f)));
            Assert.True(Named("Entry door").transform.position.z < -4f, "the entry door swings into the house");
            Assert.Equal(1f, Drag("Cabinet front Pivot", At(2.2f, 1.2f), new Vector2(-30f, 0f)));

            // The rug slides off the hatch once; the hatch refuses with its line until the key is taken.
            GameObject rug = Named("Ковёр над люком");
            // The rug's start x is kept so the slide is checked as a fixed offset of -1.25 after
            // 0.7 seconds, whatever the start.
            float rugX = rug.transform.position.x;
            Use(rug, HatchSide);
            EngineLoop.Run(0.7f);
            Assert.Equal(rugX - 1.25f, rug.transform.position.x, 2);
            // After sliding, the rug can no longer be focused, which is what keeps the slide to a
            // single time.
            Assert.False(rug.GetComponent<StoryUse>().CanFocus);
            // Waits for running dialogue to end, so the Line label checked next can hold the
            // hatch's refusal.
            Quiet();
            // A drag on the locked hatch leaves OpenFraction at 0 and shows the hatch's locked
            // line.
            Assert.Equal(0f, Drag("Basement hatch Pivot", HatchSide, new Vector2(0f, 30f)));
            Assert.Equal("Люк в подвал заперт. Нужен ключ.", Text("Line"));
            Quiet();
            EngineLoop.Step();
            Use(Named("Ключ от подвала"), At(3.7f, 0.6f));
            EngineLoop.Step();
            // Named no longer finds the key once it is used, and the same hatch drag that failed
            // above now opens it fully.
            Assert.Null(Named("Ключ от подвала"));
            Assert.Equal(1f, Drag("Basement hatch Pivot", HatchSide, new Vector2(0f, 30f)));

            // Books and the indoor firewood are fuel in the boards' shape; furniture holds two boards.
            FuelItem[] books = Named("House Interactions").GetComponentsInChildren<FuelItem>().Where(f => f.name == "Книга").ToArray();
            // Books give 11 heat each; the range at the end allows the stove's heat to move during
            // the frames Burn waits, so one book adds between 8 and 11.
            Assert.Equal(new[] { 11f, 11f }, books.Select(book => book.HeatValue));
            FuelItem[] boards = Named("DAY1_IndoorFirewood").GetComponentsInChildren<FuelItem>();
            Assert.Equal(new[] { 20f, 20f }, boards.Select(board => board.HeatValue));
            // Each board's first child is named like the broken furniture boards, so indoor
            // firewood shares their shape.
            Assert.All(boards, board => Assert.StartsWith("Broken furniture board", board.transform.GetChild(0).name));
            // The true argument includes inactive children, so the dresser's two hidden boards are
            // counted, and their world scale must equal board .003's.
            Assert.Equal(2, Named("Dresser").GetComponentsInChildren<FuelItem>(true).Length);
            Assert.Equal(Named("Broken furniture board.003").transform.lossyScale,
                Named("Dresser").GetComponentsInChildren<FuelItem>(true)[0].transform.GetChild(0).lossyScale);
            OpenStove();
            float heat = Stove.Heat;
            Burn(books[0]);
            Assert.InRange(Stove.Heat - heat, 8f, 11f);
        }

        /// <summary>
        /// Checks that the food appears only while the fridge door is open far enough, and that
        /// food once taken no longer depends on the door.
        /// </summary>
        [Fact]
        public void FridgeFoodShowsOnlyWhileTheDoorIsOpenEnoughUntilTaken()
        {
            StartStory();
            Vector3 front = At(1.9f, -0.9f);
            Assert.Null(Named("Baby_Food"));
            // An 8-unit drag opens the door only to between 0.3 and 0.45, which must not show the
            // food; a full open shows it and a full close hides it.
            Assert.InRange(Drag("Fridge door Pivot", front, new Vector2(8f, 0f)), 0.3f, 0.45f);
            Assert.Null(Named("Baby_Food"));
            Assert.Equal(1f, Drag("Fridge door Pivot", front, new Vector2(30f, 0f)));
            Assert.NotNull(Named("Baby_Food"));
            Assert.Equal(0f, Drag("Fridge door Pivot", front, new Vector2(-30f, 0f)));
            Assert.Null(Named("Baby_Food"));

            // After the food is carried out and dropped beside the fridge, closing the door leaves
            // it in the scene.
            Drag("Fridge door Pivot", front, new Vector2(30f, 0f));
            PickUp(Named("Baby_Food").transform, Vector3.back);
            CarryTo(new Vector3(2.5f, 0.5f, 1f), Vector3.forward);
            Release();
            Drag("Fridge door Pivot", front, new Vector2(-30f, 0f));
            Assert.NotNull(Named("Baby_Food"));
        }

        /// <summary>
        /// Checks each day's start settings by comparing day 1 with a jump to day 5, then checks
        /// day 5's crawling and the axe.
        /// </summary>
        [Fact]
        public void DayStartSetsTheDaysStoveHeroFoodWakeLineAndRaisesDayChanged()
        {
            StartStory();
            var days = new List<int>();
            // Subscribed after day 1 has started, so the list holds only the day jumped to.
            Flow.DayChanged += days.Add;
            Assert.InRange(Stove.Heat, 27f, 30f);
            // Day 1 eyes sit 1.68 above the character position and half a second of W covers about
            // 2 units; day 5 lowers them to 0.63 and stops walking and jumping.
            Assert.Equal(1.68f, EyeHeight, 2);
            Assert.InRange(Walk(), 1.8f, 2.2f);
            Assert.True(Jumped());
            Assert.Equal("Дом занесло снегом по самые окна.", Text("Line"));
            // Foods is sorted and includes inactive items, so it shows how many plain and final
            // foods each day has: one final on day 1, two on day 5.
            Assert.Equal(new[] { "Baby_Food", "Baby_Food", "Final_Baby_Food" }, Foods());

            JumpTo(5);
            Assert.Equal(new[] { 5 }, days);
            Assert.InRange(Stove.Heat, 27f, 30f);
            Assert.Equal(0.63f, EyeHeight, 2);
            Assert.Equal(0f, Walk(), 2);
            Assert.False(Jumped());
            Assert.Equal(new[] { "Baby_Food", "Final_Baby_Food", "Final_Baby_Food" }, Foods());

            // On day 5 a single crawl pull moves the hero between 0.7 and 0.8 units toward the
            // point ahead.
            Vector3 start = Hero.Character.Position;
            Crawl(start + Hero.Character.transform.forward);
            Assert.InRange(Vector3.Distance(start, Hero.Character.Position), 0.7f, 0.8f);
            // Holding E on the axe from a unit to its left must leave the hands empty even though
            // the axe reports it can be picked up.
            Transform axe = Find<SpringAxeController>().transform;
            Aim(axe.position + Vector3.left, axe.position);
            Hold(0.3f);
            Assert.True(axe.GetComponent<Carryable>().CanPickUp);
            Assert.Null(Slot.HeldItem);
        }

        /// <summary>
        /// Checks that days 1 and 2 require feeding, heat and, on day 2, the axe before either bed
        /// allows sleep, and that sleeping shows the next day's card.
        /// </summary>
        [Fact]
        public void DaysOneAndTwoNeedFoodHeatAndTheAxeBeforeSleepShowsTheNextDayCard()
        {
            StartStory();
            // Beside the mattress of the house, a scene-authored cot sleeps through its action.
            var mattress = Named("Mattress").GetComponent<StoryUse>();
            // A cube gets a SleepInteractable and a SleepInteractionAction wired by hand through
            // their serialized fields, so sleeping is tested through a bed other than the mattress
            // too.
            GameObject cot = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cot.transform.position = new Vector3(-3f, 0.2f, 1.2f);
            cot.transform.localScale = new Vector3(1f, 0.4f, 0.6f);
            var sleep = cot.AddComponent<SleepInteractionAction>();
            var bed = cot.AddComponent<SleepInteractable>();
            SerializedFields.Set(sleep, "_flow", Flow);
            SerializedFields.Set(bed, "_flow", Flow);
            SerializedFields.Set(bed, "_successActions", new MonoBehaviour[] { sleep });
            // The action is called directly and its result read synchronously, checking the
            // Unavailable status and refusal line before feeding or heating.
            InteractionResult refused = sleep.ExecuteAsync(new InteractionContext(Hero, bed), CancellationToken.None).Result;
            Assert.Equal((InteractionStatus.Unavailable, "Сначала нужно покормить ребёнка и растопить печь."), (refused.Status, refused.Message));
            OpenFridge();
            OpenStove();
            Feed();
            // Feeding alone keeps both beds unfocusable; they become focusable only after the
            // firewood burns.
            Assert.False(mattress.CanFocus || bed.CanFocus);
            Burn(Item<FuelItem>("DAY1_IndoorFirewood"));
            Assert.True(mattress.CanFocus && bed.CanFocus);

            var days = new List<int>();
            Flow.DayChanged += days.Add;
            Use(mattress.gameObject, At(-2f, 1.8f));
            // Sleeping fades to full black and shows the next day's title; the wait then lasts
            // until the transition object is gone and gameplay has resumed.
            Until(() => Text("Day Title") == "ДЕНЬ 2", 6f, 0.05f);
            Assert.Equal(1f, Named("Black").GetComponent<Image>().color.a);
            Until(() => Named("Day Transition") == null && Playing, 4f, 0.05f);
            Assert.Equal(new[] { 2 }, days);
            // By then DayChanged has reported 2, and the stove is back in the 27 to 30 range of a
            // day start.
            Assert.InRange(Stove.Heat, 27f, 30f);

            // Day two: fed and warm is not enough without the axe, which then breaks the dresser into boards.
            Feed();
            Burn(Item<FuelItem>("House Interactions", "Книга"));
            Assert.False(bed.CanFocus);
            // Fed and warm on day 2, the bed still refuses, and the objective asks for the axe.
            Assert.Equal("Найдите топор", Objective);
            PickUp(Find<SpringAxeController>());
            // Carrying the axe into the dresser breaks it: the dresser leaves the scene and two
            // fuel boards appear under Furniture Fragments.
            CarryTo(Named("Dresser").transform.position + new Vector3(0f, 0.1f, -0.3f), Vector3.forward);
            Assert.Null(Named("Dresser"));
            Assert.Equal(2, Named("Furniture Fragments").GetComponentsInChildren<FuelItem>().Length);
            CarryTo(new Vector3(0f, 0.4f, 1f), Vector3.back);
            Release();
            Assert.Equal("Ложитесь спать", Objective);
            // This time the hand-built cot is used, and the test waits up to 10 seconds for day 3
            // to be playing.
            Use(cot, At(-1.8f, 1.2f));
            Until(() => Flow.CurrentDay == 3 && Playing, 10f, 0.05f);
        }

        /// <summary>
        /// Checks day 3's end: the last tree is cut into logs, the stove runs down, the baby is
        /// rocked at critical heat, and giving warmth yields the hand, which burns into day 4.
        /// </summary>
        [Fact]
        public void DayThreeSacrificeHandBurnsIntoDayFour()
        {
            StartStory(3);
            Feed();
            OpenStove();
            Assert.Equal("Разрубите топором то, что ещё осталось", Objective);
            GameObject tree = Named("DAY3_LastTree");
            PickUp(Find<SpringAxeController>());
            // Carrying the axe to a point above the tree deactivates the tree; the logs burned
            // below are taken from the Logs group.
            CarryTo(tree.transform.position + new Vector3(0f, 1f, 0.25f), Vector3.back);
            Assert.False(tree.activeSelf);
            CarryTo(new Vector3(3f, 0.4f, -8f), Vector3.right);
            Release();
            Burn(Item<FuelItem>("Logs"));
            Burn(Item<FuelItem>("Logs"));
            Assert.Equal("Печь догорает. Дождитесь", Objective);

            // Staying with the baby counts only once the stove is critical.
            RockBaby();
            Assert.Equal("Печь догорает. Дождитесь", Objective);
            // Waits up to 40 simulated seconds, at quarter-second frames, for critical heat; one
            // more step lets the objective change.
            Until(() => Stove.IsCritical, 40f, 0.25f);
            EngineLoop.Step();
            Assert.Equal("Побудьте с ребёнком", Objective);
            RockBaby();
            // Rocking at critical heat moves the objective to giving warmth, and CanStayWithBaby
            // turns false.
            Assert.Equal("Отдайте своё тепло", Objective);
            Assert.False(Flow.CanStayWithBaby);

            // Giving warmth starts a cutscene: an axe is parented to the camera, the top letterbox
            // bar gets height, and the app state is DayTransition until gameplay returns with the
            // hand held.
            Use(Named("Give Warmth"), WarmthSide);
            Until(() => Named("Cutscene Axe") != null, 4f, 0.05f);
            Assert.Same(View.transform, Named("Cutscene Axe").transform.parent);
            Assert.True(Named("Top bar").GetComponent<RectTransform>().sizeDelta.y > 0f);
            Assert.Equal(AppState.DayTransition, Resolve<AppStateService>().Current);
            Until(() => Slot.HeldItem != null && Playing, 8f, 0.05f);
            Assert.Equal("Рука", Slot.HeldItem.Definition.DisplayName);

            // The hand burns only once let go of in the stove; the hero then collapses into day 4 where he stood.
            CarryTo(Intake, Vector3.left);
            // Reaching the intake keeps the hand held; only the E tap that lets go of it burns it.
            Assert.NotNull(Slot.HeldItem);
            Vector3 stood = Hero.Character.Position;
            Tap(Key.E);
            Until(() => Text("Day Title") == "ДЕНЬ 4", 8f, 0.05f);
            Until(() => Flow.CurrentDay == 4 && Playing, 3f, 0.05f);
            // The hero resumes day 4 between 0.5 and 1 unit from where he stood when the hand was
            // dropped.
            Assert.InRange(Vector3.Distance(stood, Hero.Character.Position), 0.5f, 1f);

            Feed();
            Use(Named("Hacksaw"), At(-1.5f, -2.4f));
            Use(Named("Bandage hollow roll"), At(-0.8f, -2.4f));
            // Called directly rather than through Until, so the test goes on even if the stove is
            // not critical within 6 seconds.
            EngineLoop.RunUntil(() => Stove.IsCritical, 6f, 0.1f);
            GiveWarmth();
            Assert.NotNull(Named("Trouser Leg"));
        }

        /// <summary>
        /// Checks day 4: the stove cools toward 10 after feeding, warmth is refused until the saw
        /// and bandage are taken, and the legs burn into day 5.
        /// </summary>
        [Fact]
        public void DayFourCoolsAfterFeedingAsksForSawAndBandageThenTheLegsStartDayFive()
        {
            StartStory(4);
            Feed();
            float fed = Stove.Heat;
            // Two seconds after feeding, heat lies near the midpoint of the fed value and 10. For
            // example, fed at 30 it must read between 18.5 and 20.5, around 20.
            EngineLoop.Run(2f, 0.1f);
            Assert.InRange(Stove.Heat, (fed + 10f) / 2f - 1.5f, (fed + 10f) / 2f + 0.5f);
            Until(() => Stove.IsCritical, 2.5f, 0.1f);
            Assert.Equal("Найдите пилу и бинт", Objective);

            // Attached before the wait, so the line spoken about being fed is captured.
            var heard = Listen();
            Until(() => heard.Contains("Он сыт. А мне уже не до еды."), 8f, 0.1f);
            Quiet();
            // Without the saw and bandage, giving warmth is refused with a line and leaves the
            // hands empty.
            Use(Named("Give Warmth"), WarmthSide);
            EngineLoop.Step();
            Quiet();
            Assert.Contains("Без пилы и бинта мне не справиться.", heard);
            Assert.Null(Slot.HeldItem);
            Use(Named("Hacksaw"), At(-1.5f, -2.4f));
            Assert.Null(Named("Hacksaw"));
            // Taking the saw creates a one-shot audio object in the scene.
            Assert.NotNull(Named("One shot audio"));
            Use(Named("Bandage hollow roll"), At(-0.8f, -2.4f));
            Assert.Null(Named("Bandage hollow roll"));
            EngineLoop.Step();
            Assert.Equal("Отдайте своё тепло", Objective);

            // With both tools, warmth hands over the legs and leaves the stove door fully open, so
            // they can go straight to the intake.
            GiveWarmth();
            Assert.Equal("Ноги", Slot.HeldItem.Definition.DisplayName);
            Assert.Equal(1f, Named("Stove Door").GetComponent<DragDoor>().OpenFraction);
            CarryTo(Intake, Vector3.left);
            Tap(Key.E);
            Until(() => Text("Day Title") == "ДЕНЬ 5", 8f, 0.05f);
            Until(() => Flow.CurrentDay == 5 && Playing, 3f, 0.05f);
        }

        /// <summary>
        /// Checks day 5's end: the stove door must open fully before the hero can climb in, then
        /// the closing line, the story card and the return to the main scene follow.
        /// </summary>
        [Fact]
        public void DayFiveEndsInTheStoveWithTheRadioAndCreditsThenReturnsToTheMenu()
        {
            StartStory(5);
            Feed();
            var enter = Named("Enter Stove").GetComponent<DayThreeInteractable>();
            Assert.Equal("Откройте дверцу печи", Objective);
            Vector3 front = At(-1.3f, -2.6f);
            // A partial drag of 0.3 to 0.5 keeps the door objective, and the enter point stays
            // unfocusable until a full open.
            Assert.InRange(Drag("Stove Door", front, new Vector2(8f, 0f)), 0.3f, 0.5f);
            EngineLoop.Step();
            Assert.Equal("Откройте дверцу печи", Objective);
            Assert.False(enter.CanFocus);
            Drag("Stove Door", front, new Vector2(30f, 0f));
            EngineLoop.Step();
            Assert.Equal("Заберитесь в печь", Objective);

            // Entering moves the camera to within 0.05 of the final destination within 2.5
            // seconds; the closing line then shows in a set colour over full black.
            Use(enter.gameObject, At(-1.5f, -2f));
            EngineLoop.Run(2.5f, 0.05f);
            Assert.True(Vector3.Distance(View.transform.position, Named("Final Stove Destination").transform.position) < 0.05f);
            Until(() => Text("Line") == "Метель стихла. Дороги расчищают.", 3f, 0.05f);
            // The Color32 is cast to Color so the comparison uses the label's float colour.
            Assert.Equal((Color)new Color32(244, 229, 174, 255), Named("Line").GetComponent<TMPro.TMP_Text>().color);
            Assert.Equal(1f, Named("Black").GetComponent<Image>().color.a);
            Until(() => Text("Story Card")?.StartsWith("Дотла") == true, 8f, 0.1f);
            // The test ends only when the main scene's bootstrap is found and the loading screen
            // is hidden.
            Until(() => Find<SceneBootstrap>()?.gameObject.scene.name == Scenes.MainScene && !LoadingScreenShown(), 10f, 0.1f);
        }

        /// <summary>
        /// Checks that story lines are queued one at a time, each plays once a day, and a line
        /// waits while other dialogue runs.
        /// </summary>
        [Fact]
        public void StoryLinesPlayOneAtATimeOnceADayAndWaitWhileTheDialogueIsBusy()
        {
            StartStory();
            var heard = Listen();
            OpenFridge();
            OpenStove();
            Transform food = Named("Baby_Food").transform;
            PickUp(food, Vector3.back);
            Release();
            // Three lines must be heard before the food is picked up again; that second pick-up
            // adds nothing, since each line plays once a day.
            Until(() => heard.Count == 3, 10f, 0.05f);
            PickUp(food);
            Release();
            Use(Named("Ковёр над люком"), HatchSide);
            Quiet();

            // Firewood dropped from high up burns while the locked hatch is speaking.
            PickUp(Item<FuelItem>("DAY1_IndoorFirewood"));
            CarryTo(Intake + Vector3.up * 1.3f, Vector3.left);
            Release();
            // The hatch's first child is used so its locked line runs while the firewood burns,
            // and the stove line follows it instead of interrupting.
            Use(Named("Basement hatch Pivot").transform.GetChild(0).gameObject, HatchSide);
            EngineLoop.Run(4f, 0.05f);
            Assert.Equal(new[]
            {
                "Дом занесло снегом по самые окна.", "Надо растопить печь, пока малыш не замёрз.",
                "Еда есть. Сначала покормлю малыша.", "Люк в подвал заперт. Нужен ключ.", "Печь горит. В доме станет теплее."
            }, heard);
        }

        /// <summary>
        /// Checks that the baby cries while heat is under 40, stops when rocked, stays quiet for a
        /// while back in the cradle, and blinks meanwhile.
        /// </summary>
        [Fact]
        public void BabyCriesBelowFortyIsSoothedByRockingAndStaysQuietInTheCradleForAWhile()
        {
            StartStory();
            var cry = Named("Baby head").GetComponent<AudioSource>();
            // Heat starts under 40, so half a second in, the cry is playing and the face shows its
            // start cell.
            EngineLoop.Run(0.5f);
            Assert.True(cry.isPlaying);
            Assert.Equal(617f, Face().y);
            OpenStove();
            // Burning firewood stops the cry, and the cry returns within 12 seconds as the heat
            // drops back under 40.
            Burn(Item<FuelItem>("DAY1_IndoorFirewood"));
            EngineLoop.Run(0.6f);
            Assert.False(cry.isPlaying);
            Until(() => cry.isPlaying, 12f, 0.1f);
            Assert.True(Stove.Heat < 40f);

            Quiet();
            var heard = Listen();
            Transform bundle = Named("Baby Bundle").transform;
            // Using the cradle lifts the bundle onto the camera and speaks the soothing line once.
            Use(Named("Baby Cradle Interaction"), CradleSide);
            EngineLoop.Run(1f, 0.05f);
            Assert.Same(View.transform, bundle.parent);
            Assert.Equal(new[] { "Тише, маленький, тише. Я здесь." }, heard);
            Assert.Equal(897f, Face().x);
            EngineLoop.Run(3f, 0.05f);
            Assert.False(cry.isPlaying);

            // Putting it back parents the bundle away from the camera; it must then stay quiet for
            // 20 seconds before crying again within 6 more.
            Use(Named("Baby Cradle Interaction"), CradleSide);
            EngineLoop.Run(0.6f, 0.05f);
            Assert.NotSame(View.transform, bundle.parent);
            bool blinked = false;
            for (float time = 0f; time < 20f; time += 0.05f)
            {
                EngineLoop.Step(0.05f);
                // The |= keeps blinked true once any frame shows the face cell at x 1057.
                blinked |= Face().x == 1057f;
                Assert.False(cry.isPlaying);
            }
            Assert.True(blinked);
            Until(() => cry.isPlaying, 6f, 0.1f);
        }

        /// <summary>
        /// Checks the hero's feedback: wind, room and step sounds indoors and out, the blizzard and
        /// home lines, blood on days 4 and 5, and the final crawl line.
        /// </summary>
        [Fact]
        public void HeroFeedbackFollowsInsideOutsideStepsTheBlizzardLinesBloodAndTheFinalLine()
        {
            StartStory();
            AudioSource[] sources = Find<GameplaySceneBootstrap>().GetComponents<AudioSource>();
            // Sources are taken by order, so the bootstrap's first four must stay wind, steps,
            // voice and room.
            AudioSource wind = sources[0], steps = sources[1], voice = sources[2], room = sources[3];
            EngineLoop.Run(1f);
            // Indoors the wind is faint and the room tone plays; standing outside at x 3, z -7
            // turns these to 0.58 and 0.
            Assert.Equal((0.033f, 0.19f), (wind.volume, room.volume));
            Walk();
            Assert.True(steps.isPlaying);
            // Indoors the steps stop within 0.35 seconds of walking, but outside they are still
            // playing after the same wait.
            EngineLoop.Run(0.35f);
            Assert.False(steps.isPlaying);
            Aim(At(3f, -7f), new Vector3(6f, 1.7f, -7f));
            EngineLoop.Run(1f);
            Assert.Equal((0.58f, 0f), (wind.volume, room.volume));
            Walk();
            EngineLoop.Run(0.35f);
            Assert.True(steps.isPlaying);

            JumpTo(2);
            var heard = Listen();
            // Aim moves the hero at once, first out into the blizzard and then back home, which
            // should speak those two lines in that order.
            Aim(At(0f, -6f), new Vector3(0f, 1.7f, -8f));
            Aim(At(0f, -2f), new Vector3(0f, 1.7f, 0f));
            Until(() => heard.Contains("Дома. Здесь хотя бы нет ветра."), 10f, 0.05f);
            Assert.Equal(new[] { "Метель сбивает с ног. Далеко от дома не уйти.", "Дома. Здесь хотя бы нет ветра." },
                heard.SkipWhile(line => !line.StartsWith("Метель")));

            JumpTo(4);
            Walk(1f);
            Assert.NotNull(Named("Blood Drops"));
            JumpTo(5);
            Feed();
            Until(() => heard.Contains("Последний раз покормил его. Держись, малыш."), 8f, 0.1f);
            Quiet();
            heard.Clear();
            // Counts active objects named Blood Smear, since FindObjectsByType skips inactive ones
            // by default.
            int Smears() => Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(t => t.name == "Blood Smear");
            int smears = Smears();
            Crawl(Intake);
            Assert.True(voice.isPlaying);
            Assert.Equal(new[] { "Нужно идти дальше. Ради него." }, heard);
            // A crawl to the intake speaks one voiced line and leaves at least two new smears.
            Assert.True(Smears() >= smears + 2);
        }

        /// <summary>
        /// Checks that the objective panel, flame fill and control hints follow the selected locale
        /// and the day.
        /// </summary>
        [Fact]
        public void ObjectivesShowTheTaskInTheGamesLanguageTheHeatFlameAndControlHints()
        {
            StoryScene.Define();
            StartGame();
            // English is selected before the gameplay scene loads, so objectives and hints come
            // out in English.
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales.First(locale => locale.Identifier.Code == "en");
            Run(Resolve<SceneSwitcherService>().ProcessSwitchTo(Scenes.Gameplay, new GameplayInputArgs(false)));
            var panel = Find<StoryObjectives>().GetComponent<CanvasGroup>();
            EngineLoop.Run(1.5f);
            Assert.Equal(1f, panel.alpha);
            Assert.Equal("Feed the baby: the food is in the fridge", Objective);
            Assert.StartsWith("WASD — walk", Text("Movement Help"));
            Assert.InRange(panel.transform.Find("Flame/Flame Fill").GetComponent<Image>().fillAmount, 0.28f, 0.31f);
            OpenFridge();
            Feed();
            Assert.Equal("Get the stove burning", Objective);
            EngineLoop.Run(10f, 0.1f);
            // After ten seconds of play the movement hint's alpha has faded to 0.
            Assert.Equal(0f, Named("Movement Help").GetComponent<TMP_Text>().alpha);

            // StartJump doesn't wait, so half a second later the panel is seen hidden during the
            // fade.
            StartJump(5);
            EngineLoop.Run(0.5f);
            Assert.Equal(0f, panel.alpha);
            Until(() => Flow.CurrentDay == 5 && Playing, 5f, 0.1f);
            EngineLoop.Run(0.5f);
            Assert.Equal("Feed the baby: the food is in the fridge", Objective);
            Assert.Equal("Look at the floor, hold E and drag the mouse down to crawl", Text("Movement Help"));
        }

        /// <summary>
        /// Expression-bodied, so each access looks the object up again and follows the current hero
        /// and scene after jumps.
        /// </summary>
        private static Hero Hero => Resolve<MainHeroHolderService>().Hero;
        private static Camera View => Hero.Character.GetComponentInChildren<Camera>();
        private static CarrySlot Slot => Hero.Character.GetComponent<CarrySlot>();
        private static GameFlowController Flow => Find<GameFlowController>();
        private static StoveController Stove => Find<StoveController>();
        private static bool Playing => Resolve<AppStateService>().Current == AppState.Gameplay;
        private static string Objective => Text("Current Objective");
        /// <summary>
        /// Camera height above the character position, e.g. 1.68 standing on day 1 and 0.63
        /// crawling on day 5.
        /// </summary>
        private static float EyeHeight => View.transform.position.y - Hero.Character.Position.y;
        /// <summary>
        /// Ground spots to stand on; Aim uses only their x and z.
        /// </summary>
        private static Vector3 CradleSide => At(2.5f, 2f);
        private static Vector3 HatchSide => At(1f, -2.7f);
        private static Vector3 WarmthSide => At(-1.8f, -0.9f);

        /// <summary>
        /// y is left at 0 because Aim keeps the body's own height.
        /// </summary>
        private static Vector3 At(float x, float z) => new(x, 0f, z);

        /// <summary>
        /// Null when no object has that name, which lets waits poll labels that appear or vanish
        /// later.
        /// </summary>
        private static string Text(string name) => Named(name)?.GetComponent<TMP_Text>().text;

        /// <summary>
        /// Later days are reached by a jump after day 1 has loaded.
        /// </summary>
        private static void StartStory(int day = 1)
        {
            StoryScene.Define();
            StartGame();
            Run(Resolve<SceneSwitcherService>().ProcessSwitchTo(Scenes.Gameplay, new GameplayInputArgs(false)));
            if (day > 1)
            {
                JumpTo(day);
            }
        }

        // The flow's editor "start selected day" request: a plain fade into that day.
        private static void StartJump(int day) => typeof(GameFlowController)
            .GetMethod("RequestDayAsync", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(Flow, new object[] { day });

        /// <summary>
        /// Waits up to 5 seconds for the new day number and the Gameplay state together.
        /// </summary>
        private static void JumpTo(int day)
        {
            StartJump(day);
            Until(() => Flow.CurrentDay == day && Playing, 5f, 0.1f);
        }

        // The first active item of that type under the named group.
        private static T Item<T>(string group, string name = null) where T : Component =>
            Named(group).GetComponentsInChildren<T>().First(item => name == null || item.name == name);

        /// <summary>
        /// Waits up to 12 seconds for the dialogue runner to go idle.
        /// </summary>
        private static void Quiet() => Until(() => !Find<DialogueRunner>().IsDialogueRunning, 12f, 0.1f);

        /// <summary>
        /// Frames default to a 60th of a second; long waits pass larger frames to take fewer steps.
        /// </summary>
        private static void Until(System.Func<bool> condition, float seconds, float frame = 1f / 60f) =>
            Assert.True(EngineLoop.RunUntil(condition, seconds, frame));

        /// <summary>
        /// Includes inactive items and sorts by name, so the list is stable from day to day.
        /// </summary>
        private static string[] Foods() => Named("House Interactions").GetComponentsInChildren<Carryable>(true)
            .Select(item => item.name).Where(name => name.EndsWith("Baby_Food")).OrderBy(name => name).ToArray();

        // The expression's atlas cell, in pixels from the top left of the 2048 atlas.
        private static Vector2 Face()
        {
            // Reads the texture's tiling-offset vector, whose z and w are the UV offset, scaled by
            // 2048; e.g. z 0.5 gives x 1024 and w 0.5 gives y 2048 - 161 - 1024 = 863.
            var block = new MaterialPropertyBlock();
            Named("Baby face").GetComponent<Renderer>().GetPropertyBlock(block);
            Vector4 transform = block.GetVector(Shader.PropertyToID("_BaseMap_ST"));
            return new Vector2(Mathf.Round(transform.z * 2048f), Mathf.Round(2048f - 161f - transform.w * 2048f));
        }

        private static List<string> Listen()
        {
            // Adds a presenter that logs each line's text without the speaker name; each call adds
            // another logger, and only later lines are logged.
            var runner = Find<DialogueRunner>();
            var log = runner.gameObject.AddComponent<LineLog>();
            runner.DialoguePresenters = runner.DialoguePresenters.Append(log).ToArray();
            return log.Lines;
        }

        private static void OpenFridge() => Drag("Fridge door Pivot", At(1.9f, -0.9f), new Vector2(30f, 0f));

        private static void OpenStove() => Drag("Stove Door", At(-1.3f, -2.6f), new Vector2(30f, 0f));

        /// <summary>
        /// Opens the fridge only while it is under half open, so it also works after OpenFridge,
        /// then carries the first active food to the baby and asserts it was fed.
        /// </summary>
        private static void Feed()
        {
            if (Named("Fridge door Pivot").GetComponent<DragDoor>().OpenFraction < 0.5f)
            {
                OpenFridge();
            }
            PickUp(Named("House Interactions").GetComponentsInChildren<Carryable>().First(c => c.name.EndsWith("Baby_Food")), Vector3.back);
            CarryTo(Named("Baby").transform.position + new Vector3(0f, 0.25f, -0.2f), Vector3.forward);
            Release();
            Assert.True(Find<BabyFeedingIntake>().IsFed);
        }

        /// <summary>
        /// Waits up to 2 seconds for the fuel to be destroyed; Unity's overloaded == makes a
        /// destroyed component equal null.
        /// </summary>
        private static void Burn(Component fuel)
        {
            PickUp(fuel);
            CarryTo(Intake, Vector3.left);
            Release();
            Until(() => fuel == null, 2f);
        }

        // Picks the baby up (rocking it while it cries) and puts it back.
        private static void RockBaby()
        {
            // Held for 3.6 seconds before being put back, which the tests rely on for soothing.
            Use(Named("Baby Cradle Interaction"), CradleSide);
            EngineLoop.Run(3.6f, 0.05f);
            Use(Named("Baby Cradle Interaction"), CradleSide);
            EngineLoop.Run(0.6f, 0.05f);
        }

        /// <summary>
        /// Waits up to 10 seconds for the cutscene to end with an item in hand and gameplay back.
        /// </summary>
        private static void GiveWarmth()
        {
            Use(Named("Give Warmth"), WarmthSide);
            Until(() => Slot.HeldItem != null && Playing, 10f, 0.05f);
        }

        // W for half a second (or the given time); returns the ground distance walked.
        private static float Walk(float seconds = 0.5f)
        {
            // The extra step after letting go of W lets the release register; only ground distance
            // counts, so height changes don't matter.
            Vector3 start = Hero.Character.Position;
            InputDevicesState.SetKey(Key.W, true);
            EngineLoop.Run(seconds);
            InputDevicesState.SetKey(Key.W, false);
            EngineLoop.Step();
            return Vector3.ProjectOnPlane(Hero.Character.Position - start, Vector3.up).magnitude;
        }

        /// <summary>
        /// Counts a jump as rising more than 0.3 within 0.2 seconds, then waits a second so the
        /// hero lands before later checks.
        /// </summary>
        private static bool Jumped()
        {
            float ground = Hero.Character.Position.y;
            Tap(Key.Space);
            EngineLoop.Run(0.2f);
            bool rose = Hero.Character.Position.y > ground + 0.3f;
            EngineLoop.Run(1f);
            return rose;
        }

        /// <summary>
        /// E stays pressed after this returns, until Release or a Pull lets go.
        /// </summary>
        private static void Hold(float seconds)
        {
            InputDevicesState.SetKey(Key.E, true);
            EngineLoop.Run(seconds);
        }

        /// <summary>
        /// One step after letting go so the release is seen before the next input.
        /// </summary>
        private static void Release()
        {
            InputDevicesState.SetKey(Key.E, false);
            EngineLoop.Step();
        }

        // Looks at the thing from feet and presses E.
        private static void Use(GameObject target, Vector3 feet)
        {
            // Aims at the centre of the first collider's bounds in the target or its children.
            Aim(feet, target.GetComponentInChildren<Collider>().bounds.center);
            Tap(Key.E);
        }

        // Grabs the door with E from feet, drags the mouse and returns how open it is.
        private static float Drag(string door, Vector3 feet, Vector2 mouse)
        {
            // The door's own collider is aimed at, so the grab lands on the moving part.
            var drag = Named(door).GetComponent<DragDoor>();
            Aim(feet, drag.GetComponentInChildren<Collider>().bounds.center);
            Pull(mouse);
            return drag.OpenFraction;
        }

        // Looks down at the floor towards target (from under a metre away), grips it with E and pulls.
        private static void Crawl(Vector3 target)
        {
            // MoveTowards caps the look point at 0.8 units ahead, and target's height is swapped
            // for the hero's so the gaze points down at the floor.
            Vector3 feet = Hero.Character.Position;
            Aim(feet, Vector3.MoveTowards(feet, new Vector3(target.x, feet.y, target.z), 0.8f));
            Pull(new Vector2(0f, -20f), 20);
        }

        // E held for some frames of mouse movement.
        private static void Pull(Vector2 mouse, int frames = 10)
        {
            // One step with E down starts the grab before the mouse moves; each of the frames
            // steps once with the same delta, then E is released.
            InputDevicesState.SetKey(Key.E, true);
            EngineLoop.Step();
            for (int i = 0; i < frames; i++)
            {
                InputDevicesState.MoveMouse(mouse);
                EngineLoop.Step();
            }
            Release();
        }

        // Stands the hero at feet, as a spawn does, and turns the view to target with the mouse.
        private static void Aim(Vector3 feet, Vector3 target)
        {
            // The CharacterController is disabled around the position write, so the teleport isn't
            // undone when it moves.
            Transform body = Hero.Character.transform;
            var controller = body.GetComponent<CharacterController>();
            controller.enabled = false;
            body.position = new Vector3(feet.x, body.position.y, feet.z);
            controller.enabled = true;
            Vector3 look = target - View.transform.position;
            // Pitch is negated because a positive x rotation looks down. Example: a target one
            // unit ahead and one below the eyes gives yaw 0 and pitch 45.
            float yaw = Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
            float pitch = -Mathf.Atan2(look.y, new Vector2(look.x, look.z).magnitude) * Mathf.Rad2Deg;
            // DeltaAngle gives the shortest turn, e.g. from 350 to 10 degrees it is 20, not -340.
            LookBy(Mathf.DeltaAngle(body.eulerAngles.y, yaw), pitch);
        }

        // Turns by yaw and to pitch degrees (0.1 degree a pixel at the default sensitivity).
        private static void LookBy(float yaw, float pitch)
        {
            // Ten mouse units per degree; the current pitch is read through DeltaAngle, so 350
            // counts as -10, and y is negated so a positive pitch moves the mouse down.
            InputDevicesState.MoveMouse(new Vector2(yaw * 10f, -(pitch - Mathf.DeltaAngle(0f, View.transform.localEulerAngles.x)) * 10f));
            // Two steps give the mouse delta time to be applied to the view before anything reads
            // it.
            EngineLoop.Step();
            EngineLoop.Step();
        }

        // Holds E on the item from a step away, coming from the hero's side unless a direction is given.
        private static void PickUp(Component item, Vector3? direction = null)
        {
            // By default the hero approaches along the ground direction from himself to the item,
            // standing 1.1 units back; E stays held, and the item's WorldItem must end up in the
            // slot.
            Vector3 at = item.transform.position;
            Vector3 from = direction ?? Vector3.ProjectOnPlane(at - Hero.Character.Position, Vector3.up).normalized;
            Aim(at - from * 1.1f, at);
            Hold(0.3f);
            Assert.Same(item.GetComponent<WorldItem>(), Slot.HeldItem);
        }

        // Scrolls the held item further out and walks (in hops) so that it reaches target, facing direction.
        private static void CarryTo(Vector3 target, Vector3 direction)
        {
            // Scrolling 3 moves the grip further out before its local position is read.
            InputDevicesState.Scroll(3f);
            EngineLoop.Step();
            Vector3 grip = Hero.Character.CarryGrip.localPosition;
            float above = Hero.Character.Position.y + EyeHeight - target.y;
            // Solves for the pitch that puts the grip at target height. Example: grip (0, 0, 1.5)
            // and target 0.75 below the eyes gives atan2 0 plus asin 0.5, so 30 degrees. If target
            // sits farther below than the grip's length, Asin returns NaN.
            float pitch = Mathf.Atan2(grip.y, grip.z) + (float)System.Math.Asin(above / new Vector2(grip.y, grip.z).magnitude);
            // Feet stand back from target by the grip's horizontal reach at that pitch; in the
            // example 1.5 × cos 30 ≈ 1.3.
            Vector3 feet = Vector3.ProjectOnPlane(target - direction * (grip.z * Mathf.Cos(pitch) + grip.y * Mathf.Sin(pitch)), Vector3.up);
            // At most 20 hops of up to one unit each, stopping once within 0.05 of the feet point.
            for (int hop = 0; hop < 20 && Vector3.ProjectOnPlane(Hero.Character.Position - feet, Vector3.up).magnitude > 0.05f; hop++)
            {
                Vector3 step = Vector3.MoveTowards(Vector3.ProjectOnPlane(Hero.Character.Position, Vector3.up), feet, 1f);
                // Looks ahead at eye level while hopping, so the grip doesn't sweep through things
                // on the way.
                Aim(step, step + direction + Vector3.up * (EyeHeight + Hero.Character.Position.y));
                EngineLoop.Run(0.15f, 1f / 30f);
            }
            // Only now is the view tilted to the solved pitch, with half a second for the item to
            // settle.
            LookBy(0f, pitch * Mathf.Rad2Deg);
            EngineLoop.Run(0.5f, 1f / 30f);
        }

        /// <summary>
        /// Records lines and finishes each at once, so the runner is never held waiting on this
        /// presenter.
        /// </summary>
        private sealed class LineLog : DialoguePresenterBase
        {
            public readonly List<string> Lines = new();

            public override YarnTask OnDialogueStartedAsync() => YarnTask.CompletedTask;

            public override YarnTask OnDialogueCompleteAsync() => YarnTask.CompletedTask;

            public override YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token)
            {
                Lines.Add(line.TextWithoutCharacterName.Text);
                return YarnTask.CompletedTask;
            }
        }
    }
}
