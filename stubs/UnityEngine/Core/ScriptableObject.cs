// Stand-in for UnityEngine.ScriptableObject (engine): data assets; Awake and OnEnable run on creation.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.RunCreationMessages();
            return instance;
        }

        internal void RunCreationMessages()
        {
            EngineLoop.Send(this, "Awake");
            EngineLoop.Send(this, "OnEnable");
        }
    }
}
