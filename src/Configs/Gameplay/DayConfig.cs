/*
 * Holds per-day tuning in one asset. It covers stove heat and cooling, limits on how the character
 * moves, jumps and uses the axe, crawl grip and stroke values, and settings tied to particular
 * days: sleep heat, cooling time after the branch, and the finale door. Each property returns its
 * serialized field unchanged, so the Range and Min attributes, which apply only while editing in
 * the Inspector, are the only limits on these values.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay
{
    [CreateAssetMenu(fileName = "DayConfig", menuName = "Configs/Gameplay/Day")]
    public sealed class DayConfig : ScriptableObject
    {
        // ── Tunable ───────────────────────────────────────────────

        [Header("Stove")]
        [SerializeField, Range(0f, 100f)] private float _startingHeat = 30f;
        [SerializeField, Min(0f)] private float _coolingPerSecond = 1f;
        /// <summary>
        /// This shares the 0–100 scale with _startingHeat. With the defaults of 30 and 1 per
        /// second, heat would reach 10 after 20 seconds if cooling stayed constant and nothing
        /// added heat.
        /// </summary>
        [SerializeField, Range(0f, 100f)] private float _criticalHeat = 10f;

        [Header("Character")]
        [SerializeField, Range(0.05f, 1f)] private float _moveMultiplier = 1f;
        [SerializeField, Range(0.05f, 1f)] private float _eyesHeightMultiplier = 1f;
        [SerializeField] private bool _canJump = true;
        [SerializeField] private bool _canUseAxe = true;

        [SerializeField] private bool _crawl;
        /// <summary>
        /// This Header is attached to _crawlReach, so in the Inspector the Crawl heading appears
        /// below the _crawl toggle, which sits under Character.
        /// </summary>
        [Header("Crawl")]
        [Tooltip("Maximum distance from the camera to the floor grip, in metres.")]
        [SerializeField, Min(0.1f)] private float _crawlReach = 2.5f;
        [Tooltip("Maximum travel in each direction per grip, in metres.")]
        [SerializeField, Min(0.01f)] private float _crawlStrokeLength = 0.78f;
        [Tooltip("Travel per pixel of vertical mouse movement, in metres.")]
        [SerializeField, Min(0.001f)] private float _crawlMetresPerPixel = 0.009f;
        [Tooltip("Maximum crawl speed, in metres per second.")]
        [SerializeField, Min(0.1f)] private float _crawlPullSpeed = 2.55f;
        [Tooltip("Highest grabbable surface above the character's feet, in metres.")]
        [SerializeField, Min(0f)] private float _crawlMaximumFloorStep = 0.2f;
        [Tooltip("Steepest surface the hand can grip, in degrees from horizontal.")]
        [SerializeField, Range(0f, 80f)] private float _crawlMaximumFloorSlope = 60f;

        [Header("Days 1–2 · Sleep")]
        [SerializeField, Range(0f, 100f)] private float _sleepHeat = 25f;

        [Header("Day 4 · After the branch")]
        [SerializeField, Min(0f)] private float _branchCoolingSeconds = 4f;

        [Header("Day 5 · Finale")]
        [SerializeField, Range(0f, 1f)] private float _finalDoorOpenFraction = 0.65f;
        [SerializeField] private bool _requireAxe;

        // ── Derived ───────────────────────────────────────────────

        public float StartingHeat => _startingHeat;
        public float CoolingPerSecond => _coolingPerSecond;
        public float CriticalHeat => _criticalHeat;
        public float MoveMultiplier => _moveMultiplier;
        public float EyesHeightMultiplier => _eyesHeightMultiplier;
        public bool CanJump => _canJump;
        public bool CanUseAxe => _canUseAxe;
        public bool Crawl => _crawl;
        public float CrawlReach => _crawlReach;
        public float CrawlStrokeLength => _crawlStrokeLength;
        public float CrawlMetresPerPixel => _crawlMetresPerPixel;
        public float CrawlPullSpeed => _crawlPullSpeed;
        public float CrawlMaximumFloorStep => _crawlMaximumFloorStep;
        public float CrawlMaximumFloorSlope => _crawlMaximumFloorSlope;
        public float SleepHeat => _sleepHeat;
        public bool RequireAxe => _requireAxe;
        public float BranchCoolingSeconds => _branchCoolingSeconds;
        public float FinalDoorOpenFraction => _finalDoorOpenFraction;
    }
}
