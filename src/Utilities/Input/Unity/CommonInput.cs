// The C# class the Input System generates from the CommonInput actions asset, in its plainest form.
using System;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.Utilities.Input.Unity
{
    public partial class @CommonInput : IDisposable
    {
        /// <summary>
        /// Every map and action field below points into this one asset, so Enable and Disable on
        /// the wrapper switch all of them together.
        /// </summary>
        public InputActionAsset asset { get; }

        /// <summary>
        /// Each instance parses its own copy of the JSON, so two wrappers hold separate actions
        /// whose enabled state and subscriptions do not affect each other.
        /// </summary>
        public @CommonInput()
        {
            // Several keys are bound in both maps: Space drives Global Jump and UI Submit, W, A, S
            // and D drive both Move and Navigate, and Escape drives both Pause and Cancel, so with
            // both maps enabled one press acts in each. The WASD and Arrows entries are 2DVector
            // composites whose parts follow them in order; with the composite's default normalized
            // mode, holding W and D reads about (0.71, 0.71) rather than (1, 1). Look reads the
            // raw mouse delta, the movement since the last update, with no scaling here.
            asset = InputActionAsset.FromJson(@"{
    ""name"": ""CommonInput"",
    ""maps"": [
        {
            ""name"": ""Global"",
            ""actions"": [
                { ""name"": ""Pause"", ""type"": ""Button"", ""expectedControlType"": """" },
                { ""name"": ""Move"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" },
                { ""name"": ""Look"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" },
                { ""name"": ""Jump"", ""type"": ""Button"", ""expectedControlType"": """" }
            ],
            ""bindings"": [
                { ""name"": """", ""path"": ""<Keyboard>/escape"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Pause"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": ""WASD"", ""path"": ""2DVector"", ""groups"": """", ""action"": ""Move"", ""isComposite"": true, ""isPartOfComposite"": false },
                { ""name"": ""up"", ""path"": ""<Keyboard>/w"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Move"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""down"", ""path"": ""<Keyboard>/s"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Move"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""left"", ""path"": ""<Keyboard>/a"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Move"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""right"", ""path"": ""<Keyboard>/d"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Move"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": """", ""path"": ""<Mouse>/delta"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Look"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/space"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Jump"", ""isComposite"": false, ""isPartOfComposite"": false }
            ]
        },
        {
            ""name"": ""UI"",
            ""actions"": [
                { ""name"": ""Point"", ""type"": ""PassThrough"", ""expectedControlType"": ""Vector2"" },
                { ""name"": ""Click"", ""type"": ""PassThrough"", ""expectedControlType"": ""Button"" },
                { ""name"": ""ScrollWheel"", ""type"": ""PassThrough"", ""expectedControlType"": ""Vector2"" },
                { ""name"": ""Navigate"", ""type"": ""PassThrough"", ""expectedControlType"": ""Vector2"" },
                { ""name"": ""Submit"", ""type"": ""Button"", ""expectedControlType"": """" },
                { ""name"": ""Cancel"", ""type"": ""Button"", ""expectedControlType"": """" }
            ],
            ""bindings"": [
                { ""name"": """", ""path"": ""<Mouse>/position"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Point"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/leftButton"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Click"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Mouse>/scroll"", ""groups"": ""Keyboard&Mouse"", ""action"": ""ScrollWheel"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": ""WASD"", ""path"": ""2DVector"", ""groups"": """", ""action"": ""Navigate"", ""isComposite"": true, ""isPartOfComposite"": false },
                { ""name"": ""up"", ""path"": ""<Keyboard>/w"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""down"", ""path"": ""<Keyboard>/s"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""left"", ""path"": ""<Keyboard>/a"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""right"", ""path"": ""<Keyboard>/d"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""Arrows"", ""path"": ""2DVector"", ""groups"": """", ""action"": ""Navigate"", ""isComposite"": true, ""isPartOfComposite"": false },
                { ""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Navigate"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": """", ""path"": ""<Keyboard>/enter"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Submit"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/space"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Submit"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""path"": ""<Keyboard>/escape"", ""groups"": ""Keyboard&Mouse"", ""action"": ""Cancel"", ""isComposite"": false, ""isPartOfComposite"": false }
            ]
        }
    ]
}");
            // Global
            m_Global = asset.FindActionMap("Global", throwIfNotFound: true);
            // throwIfNotFound makes a renamed or deleted action fail in this constructor instead
            // of leaving a null field that would only fail when first read.
            m_Global_Pause = m_Global.FindAction("Pause", throwIfNotFound: true);
            m_Global_Move = m_Global.FindAction("Move", throwIfNotFound: true);
            m_Global_Look = m_Global.FindAction("Look", throwIfNotFound: true);
            m_Global_Jump = m_Global.FindAction("Jump", throwIfNotFound: true);
            // UI
            m_UI = asset.FindActionMap("UI", throwIfNotFound: true);
            // The same rule holds for the UI map: a name missing from the JSON stops construction
            // here.
            m_UI_Point = m_UI.FindAction("Point", throwIfNotFound: true);
            m_UI_Click = m_UI.FindAction("Click", throwIfNotFound: true);
            m_UI_ScrollWheel = m_UI.FindAction("ScrollWheel", throwIfNotFound: true);
            m_UI_Navigate = m_UI.FindAction("Navigate", throwIfNotFound: true);
            m_UI_Submit = m_UI.FindAction("Submit", throwIfNotFound: true);
            m_UI_Cancel = m_UI.FindAction("Cancel", throwIfNotFound: true);
        }

        /// <summary>
        /// Object.Destroy takes effect at the end of the frame, and the cached map and action
        /// fields are not cleared, so they keep pointing at the asset's actions after this call.
        /// </summary>
        public void Dispose()
        {
            UnityEngine.Object.Destroy(asset);
        }

        /// <summary>
        /// Searches every map; an unknown name gives null unless throwIfNotFound is true. Each
        /// action name is unique across the two maps, so "Jump" alone finds Global's Jump, and
        /// "Global/Jump" names it by map.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            return asset.FindAction(actionNameOrId, throwIfNotFound);
        }

        /// <summary>
        /// Enables both maps at once; to switch a single map, use Global.Enable or UI.Enable
        /// instead.
        /// </summary>
        public void Enable()
        {
            asset.Enable();
        }

        /// <summary>
        /// Disables every map in the asset, whichever of them were enabled.
        /// </summary>
        public void Disable()
        {
            asset.Disable();
        }

        // Global
        private readonly InputActionMap m_Global;
        /// <summary>
        /// Looked up once in the constructor so the struct accessors below return them without
        /// searching by name on each read.
        /// </summary>
        private readonly InputAction m_Global_Pause;
        private readonly InputAction m_Global_Move;
        private readonly InputAction m_Global_Look;
        private readonly InputAction m_Global_Jump;

        /// <summary>
        /// A view over the wrapper that stores only its reference: copies are cheap, and every copy
        /// reads the same cached actions and the same map, so enabling the map through one copy
        /// shows in all.
        /// </summary>
        public struct GlobalActions
        {
            private @CommonInput m_Wrapper;

            public GlobalActions(@CommonInput wrapper) { m_Wrapper = wrapper; }
            public InputAction @Pause => m_Wrapper.m_Global_Pause;
            public InputAction @Move => m_Wrapper.m_Global_Move;
            public InputAction @Look => m_Wrapper.m_Global_Look;
            public InputAction @Jump => m_Wrapper.m_Global_Jump;
            /// <summary>
            /// Get, Enable, Disable and enabled all act on the single Global map held by the
            /// wrapper.
            /// </summary>
            public InputActionMap Get() { return m_Wrapper.m_Global; }
            public void Enable() { Get().Enable(); }
            public void Disable() { Get().Disable(); }
            public bool enabled => Get().enabled;
            /// <summary>
            /// Lets a GlobalActions value be passed wherever an InputActionMap is expected, without
            /// calling Get.
            /// </summary>
            public static implicit operator InputActionMap(GlobalActions set) { return set.Get(); }
        }

        /// <summary>
        /// Builds a new struct on each access; being a struct that holds one reference, this costs
        /// no heap allocation.
        /// </summary>
        public GlobalActions @Global => new GlobalActions(this);

        // UI
        private readonly InputActionMap m_UI;
        /// <summary>
        /// PassThrough actions skip the conflict resolution that Value actions do between bound
        /// controls and perform on every value change.
        /// </summary>
        private readonly InputAction m_UI_Point;
        private readonly InputAction m_UI_Click;
        private readonly InputAction m_UI_ScrollWheel;
        private readonly InputAction m_UI_Navigate;
        private readonly InputAction m_UI_Submit;
        private readonly InputAction m_UI_Cancel;

        /// <summary>
        /// Works the same way as GlobalActions, over the UI map; Point reads the mouse position in
        /// screen pixels, and Navigate gets the normalized WASD and arrow composites set in the
        /// JSON.
        /// </summary>
        public struct UIActions
        {
            private @CommonInput m_Wrapper;

            public UIActions(@CommonInput wrapper) { m_Wrapper = wrapper; }
            public InputAction @Point => m_Wrapper.m_UI_Point;
            public InputAction @Click => m_Wrapper.m_UI_Click;
            public InputAction @ScrollWheel => m_Wrapper.m_UI_ScrollWheel;
            public InputAction @Navigate => m_Wrapper.m_UI_Navigate;
            public InputAction @Submit => m_Wrapper.m_UI_Submit;
            public InputAction @Cancel => m_Wrapper.m_UI_Cancel;
            public InputActionMap Get() { return m_Wrapper.m_UI; }
            public void Enable() { Get().Enable(); }
            public void Disable() { Get().Disable(); }
            public bool enabled => Get().enabled;
            public static implicit operator InputActionMap(UIActions set) { return set.Get(); }
        }

        /// <summary>
        /// Like Global, returns a fresh view on each access with no heap allocation.
        /// </summary>
        public UIActions @UI => new UIActions(this);
    }
}
