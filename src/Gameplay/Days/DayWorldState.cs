/*
 * Sets up the scene for each numbered day from a per-day settings array. Apply toggles object
 * lists, restarts the baby's meal, sets stove heat, prepares the hero's movement and eye height,
 * and spawns a fresh copy of the day's food. Call IsConfigured before GetConfig or Apply, since
 * both index the array as day minus one without bounds checks. If a fridge door is bound before
 * Apply, the spawned food is shown only while that door is at least 0.48 open. LateUpdate tracks
 * this until the food is held or moved.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Stove;
using UnityEngine;
using UnityEngine.Events;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    [DisallowMultipleComponent]
    public sealed class DayWorldState : MonoBehaviour
    {
        /// <summary>
        /// One entry per day. The inline defaults slow days four and five, stop jumping, and lower
        /// day five's eyes; they matter only where Config is left empty.
        /// </summary>
        [SerializeField] private DaySettings[] _days = new DaySettings[5]
        {
            new(),
            new(),
            new(),
            new() { MoveMultiplier = 0.75f, CanJump = false },
            new() { MoveMultiplier = 0.35f, EyesHeightMultiplier = 0.32f, CanJump = false }
        };
        [SerializeField] private StoveController _stove;
        [SerializeField] private BabyFeedingIntake _baby;
        [SerializeField] private AxeHitTarget[] _dayThreeFuelSources = Array.Empty<AxeHitTarget>();
        [SerializeField] private GameObject _dayFourBranch;
        [SerializeField] private DragDoor _finalStoveDoor;
        [SerializeField] private Transform _finalStoveDestination;
        private GameObject _spawnedFood;
        private DragDoor _fridgeDoor;
        private bool _foodInFridge;
        private Vector3 _foodStart;
        internal StoveController Stove => _stove;
        internal BabyFeedingIntake Baby => _baby;
        internal AxeHitTarget[] DayThreeFuelSources => _dayThreeFuelSources;

        internal DragDoor FinalStoveDoor
        {
            get
            {
                // With no door assigned, falls back to the first DragDoor under the stove, so
                // _stove must then be set.
                return _finalStoveDoor != null
                    ? _finalStoveDoor
                    : _stove.GetComponentInChildren<DragDoor>();
            }
        }

        internal Transform FinalStoveDestination => _finalStoveDestination;

        internal void AddDayThreeFuelSource(AxeHitTarget target)
        {
            // Targets already present are ignored; each new one grows the array by one, copying
            // it.
            if (Array.IndexOf(_dayThreeFuelSources, target) >= 0) return;
            Array.Resize(ref _dayThreeFuelSources, _dayThreeFuelSources.Length + 1);
            _dayThreeFuelSources[^1] = target;
        }

        internal void BindFridgeDoor(DragDoor door) => _fridgeDoor = door;

        void LateUpdate()
        {
            // Visibility tracking runs only while the food is still considered to be in the
            // fridge.
            if (!_foodInFridge || _spawnedFood == null || _fridgeDoor == null) return;
            // Once the food is picked up, tracking stops until the next Apply, so closing the door
            // no longer hides it.
            if (_spawnedFood.TryGetComponent(out Carryable carryable) && carryable.IsHeld)
            {
                _foodInFridge = false;
                return;
            }

            // Moving more than 0.22 units from the spawn point also ends tracking; the squared
            // distance is compared with 0.0484 to avoid a square root.
            if ((_spawnedFood.transform.position - _foodStart).sqrMagnitude > 0.22f * 0.22f)
            {
                _foodInFridge = false;
                return;
            }

            _spawnedFood.SetActive(_fridgeDoor.OpenFraction >= 0.48f);
        }

        internal void ShowDayFourBranch(bool visible)
        {
            if (_dayFourBranch != null)
                _dayFourBranch.SetActive(visible);
        }

        /// <summary>
        /// Valid days run from 1 to the array length; with five entries, day 0 or day 6 returns
        /// false.
        /// </summary>
        internal bool IsConfigured(int day) => _stove != null && _baby != null
            && day >= 1 && day <= _days.Length && _days[day - 1] != null;

        internal DayConfig GetConfig(int day) => _days[day - 1].Config;

        internal void Apply(int day, Hero.Hero hero, Transform fallbackSpawn, bool stayInPlace = false)
        {
            var settings = _days[day - 1];
            var config = settings.Config;
            ShowDayFourBranch(false);
            // The previous copy is hidden first because Destroy only takes effect at the end of
            // the frame.
            if (_spawnedFood != null)
            {
                _spawnedFood.SetActive(false);
                Destroy(_spawnedFood);
            }

            // Disable runs before Enable, so an object in both lists ends up active.
            foreach (var item in settings.Disable)
                if (item != null) item.SetActive(false);
            foreach (var item in settings.Enable)
                if (item != null) item.SetActive(true);

            _baby.BeginMeal();
            // The third argument is 40 on day three and 100 on every other day.
            _stove.ApplyDayHeat(config, settings.StartingHeat, day == 3 ? 40f : 100f);
            // A Config overrides the fields; without one, only day five crawls and the axe is
            // usable only before day four.
            var crawl = config != null ? config.Crawl : day == 5;
            var canJump = config != null ? config.CanJump : settings.CanJump;
            // stayInPlace passes a null spawn. Crawling raises the eye multiplier to at least 0.42
            // (day five's 0.32 becomes 0.42) and turns jumping off.
            hero.Character.PrepareDay(stayInPlace ? null : settings.Spawn != null ? settings.Spawn : fallbackSpawn,
                config != null ? config.MoveMultiplier : settings.MoveMultiplier,
                crawl ? Mathf.Max(0.42f, config != null ? config.EyesHeightMultiplier : settings.EyesHeightMultiplier)
                    : config != null ? config.EyesHeightMultiplier : settings.EyesHeightMultiplier,
                canJump && !crawl, config != null ? config.CanUseAxe : day < 4, crawl, config);

            if (settings.FoodPortion != null)
            {
                var carryPoint = settings.FoodPortion.transform;
                // The authored object serves as a hidden template, so the clone also starts
                // inactive until the line below sets it.
                settings.FoodPortion.SetActive(false);
                _spawnedFood = Instantiate(settings.FoodPortion, carryPoint.parent);
                // Copies the template's name so the clone does not carry a "(Clone)" suffix.
                _spawnedFood.name = settings.FoodPortion.name;
                _foodInFridge = _fridgeDoor != null;
                _foodStart = _spawnedFood.transform.position;
                // Without a bound fridge door the food is visible at once.
                _spawnedFood.SetActive(!_foodInFridge || _fridgeDoor.OpenFraction >= 0.48f);
            }

            settings.OnWake.Invoke();
        }

        void Awake()
        {
            // Hides every template at startup, so only the copies spawned by Apply appear in the
            // scene.
            foreach (var item in _days)
                if (item?.FoodPortion != null) item.FoodPortion.SetActive(false);
        }

        [Serializable]
        private sealed class DaySettings
        {
            public DayConfig Config;
            public Transform Spawn;
            public GameObject FoodPortion;
            [HideInInspector] public float StartingHeat = 30f;
            [HideInInspector] public float MoveMultiplier = 1f;
            [HideInInspector] public float EyesHeightMultiplier = 1f;
            [HideInInspector] public bool CanJump = true;
            public GameObject[] Enable = Array.Empty<GameObject>();
            public GameObject[] Disable = Array.Empty<GameObject>();
            public UnityEvent OnWake = new();
        }
    }
}
