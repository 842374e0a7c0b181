// Stand-in for the Unity engine: objects, components and the scene's GameObjects, with only what
// the plug-in and the host's part (GameObject.Find, SendMessage, SceneManager.LoadScene) use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Keeps the GameObject when SceneManager.LoadScene replaces the scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject) target).keptOnLoad = true;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return Activator.CreateInstance<T>();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class Component : Object
    {
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the coroutine to its end at once, waiting on each AsyncOperation it yields.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is AsyncOperation operation)
                {
                    operation.task.Wait();
                }
            }
        }
    }

    public class AsyncOperation
    {
        internal readonly Task task;

        internal AsyncOperation(Task task)
        {
            this.task = task;
        }
    }

    public class GameObject : Object
    {
        private static readonly List<GameObject> scene = new List<GameObject>();
        private readonly List<Component> _components = new List<Component>();
        internal bool keptOnLoad;

        public GameObject(string name)
        {
            this.name = name;
            lock (scene) scene.Add(this);
        }

        /// <summary>
        /// The newest GameObject of that name, or null.
        /// </summary>
        public static GameObject Find(string name)
        {
            lock (scene) return scene.FindLast(g => g.name == name);
        }

        /// <summary>
        /// Destroys every GameObject but those kept with DontDestroyOnLoad.
        /// </summary>
        internal static void UnloadScene()
        {
            lock (scene) scene.RemoveAll(g => !g.keptOnLoad);
        }

        /// <summary>
        /// As the serializer does, null public fields of a [Serializable] class type get a new
        /// instance.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type type = field.FieldType;
                if (field.GetValue(component) == null && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false)
                    && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    field.SetValue(component, Activator.CreateInstance(type));
                }
            }
            _components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Calls the method of that name on each component, with the value when the method takes
        /// one parameter and without it when it takes none.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in _components)
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                {
                    method.Invoke(component, method.GetParameters().Length == 1 ? new[] { value } : null);
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// The new scene's own objects are not made; the old scene's are destroyed.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            GameObject.UnloadScene();
        }
    }
}
