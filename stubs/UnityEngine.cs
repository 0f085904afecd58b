// Stand-in for the Unity engine, which cannot be had here: not the engine, only the members that the game's
// scripts call, run as the engine runs them. Nothing is rendered and no physics runs. A host (the tests, the
// example) builds the objects, activates them and runs the frames with Engine.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    public static class Engine {

        internal static List<GameObject> sObjects = new List<GameObject>();
        internal static List<Coroutine> sCoroutines = new List<Coroutine>();
        internal static List<Action> sNextFrame = new List<Action>();
        internal static float sTime;
        internal static int sFrame;

        public static void RunFrame(float inSeconds) {

            ++sFrame;
            sTime += inSeconds * Time.timeScale;

            List<Action> tAnswers = sNextFrame;
            sNextFrame = new List<Action>();
            tAnswers.ForEach(tAnswer => tAnswer());

            List<Component> tLive = new List<Component>();
            sObjects.ForEach(tObject => tLive.AddRange(tObject.mComponents));

            foreach (Component tComponent in tLive) {

                if (tComponent.IsRunning && !tComponent.mIsStarted) {

                    tComponent.mIsStarted = true;
                    tComponent.Send("Start");
                }
            }

            foreach (Component tComponent in tLive) {

                if (tComponent.IsRunning) {

                    tComponent.Send("Update");
                }
            }

            foreach (Coroutine tCoroutine in sCoroutines.ToArray()) {

                tCoroutine.Resume();
            }
        }

        public static void Reset() {

            sObjects.Clear();
            sCoroutines.Clear();
            sNextFrame.Clear();
            sTime = 0;
            sFrame = 0;
            Time.timeScale = 1;
            Application.loadedLevelName = null;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Application.isEditor = false;
            Prime31.GoogleIAB.Reset();
        }
    }

    public class Object {

        public string name;
        internal bool mIsDestroyed;

        /// <summary>
        /// Accepts only a GameObject here, unlike Unity. Each component is copied shallowly with
        /// MemberwiseClone, so a list field stays shared with the original, whereas Unity copies
        /// serialized data.
        /// </summary>
        public static Object Instantiate(Object inOriginal) {

            GameObject tOriginal = (GameObject)inOriginal;
            GameObject tClone = new GameObject(tOriginal.name + "(Clone)");

            tClone.mIsActive = false;
            tClone.transform.position = tOriginal.transform.position;
            tClone.transform.rotation = tOriginal.transform.rotation;

            foreach (Component tComponent in tOriginal.mComponents) {

                Component tCopy = (Component)tComponent.MemberwiseClone();
                tCopy.mGameObject = tClone;
                tCopy.mIsAwake = false;
                tCopy.mIsStarted = false;
                tClone.mComponents.Add(tCopy);
            }

            foreach (Transform tChild in tOriginal.transform.mChildren) {

                GameObject tChildClone = (GameObject)Instantiate(tChild.gameObject);
                tChildClone.name = tChild.gameObject.name;
                tChildClone.transform.parent = tClone.transform;
            }

            tClone.SetActive(tOriginal.activeSelf);
            return tClone;
        }

        /// <summary>
        /// Destroys at once here, whereas Unity waits until the end of the current frame.
        /// </summary>
        public static void Destroy(Object inObject) {

            DestroyImmediate(inObject);
        }

        /// <summary>
        /// A component passed in is only flagged as destroyed and stays on its object here, whereas
        /// Unity removes it.
        /// </summary>
        public static void DestroyImmediate(Object inObject) {

            GameObject tObject = inObject as GameObject;

            if (inObject.mIsDestroyed || tObject == null) {

                inObject.mIsDestroyed = true;
                return;
            }

            for (int i = tObject.transform.childCount - 1; i >= 0; --i) {

                DestroyImmediate(tObject.transform.GetChild(i).gameObject);
            }

            foreach (Component tComponent in tObject.mComponents) {

                if (tComponent.IsRunning) {

                    tComponent.Send("OnDisable");
                }

                if (tComponent.mIsAwake) {

                    tComponent.Send("OnDestroy");
                }

                tComponent.mIsDestroyed = true;
            }

            tObject.mIsDestroyed = true;
            tObject.transform.parent = null;
            Engine.sObjects.Remove(tObject);
        }

        /// <summary>
        /// Empty here, because the stub's LoadLevel destroys no objects.
        /// </summary>
        public static void DontDestroyOnLoad(Object inObject) {

        }

        public static Object FindObjectOfType(Type inType) {

            foreach (GameObject tObject in Engine.sObjects) {

                Component tComponent = tObject.activeSelf ? tObject.GetComponent(inType) : null;

                if (tComponent != null) {

                    return tComponent;
                }
            }

            return null;
        }
    }

    public class GameObject : Object {

        internal List<Component> mComponents = new List<Component>();
        internal bool mIsActive = true;
        private Transform mTransform = new Transform();

        /// <summary>
        /// The transform is not put in the component list, so GetComponent&lt;Transform&gt;() gives
        /// null here, unlike Unity.
        /// </summary>
        public GameObject(string inName) {

            name = inName;
            mTransform.mGameObject = this;
            Engine.sObjects.Add(this);
        }

        public Transform transform { get { return mTransform; } }

        public bool activeSelf { get { return mIsActive; } }

        public T GetComponent<T>() where T : Component {

            return (T)GetComponent(typeof(T));
        }

        internal Component GetComponent(Type inType) {

            return mComponents.Find(inType.IsInstanceOfType);
        }

        public T AddComponent<T>() where T : Component {

            return (T)AddComponent(typeof(T));
        }

        private Component AddComponent(Type inType) {

            foreach (RequireComponent tRequired in inType.GetCustomAttributes(typeof(RequireComponent), true)) {

                if (GetComponent(tRequired.mType) == null) {

                    AddComponent(tRequired.mType);
                }
            }

            Component tComponent = (Component)Activator.CreateInstance(inType);
            tComponent.mGameObject = this;
            mComponents.Add(tComponent);

            if (mIsActive) {

                tComponent.Wake();
            }

            return tComponent;
        }

        /// <summary>
        /// Changes only this object here. Children keep running when a parent is deactivated,
        /// whereas in Unity they stop with it.
        /// </summary>
        public void SetActive(bool inIsActive) {

            if (inIsActive == mIsActive || mIsDestroyed) {

                return;
            }

            mIsActive = true;

            foreach (Component tComponent in mComponents.ToArray()) {

                if (inIsActive) {

                    tComponent.Wake();
                }
                else if (tComponent.IsRunning) {

                    tComponent.Send("OnDisable");
                }
            }

            mIsActive = inIsActive;
        }

        /// <summary>
        /// Reaches inactive objects too and stays silent when nothing has the method. Unity sends
        /// nothing to inactive objects and by default logs an error for an unreceived message.
        /// </summary>
        public void SendMessage(string inMessage) {

            foreach (Component tComponent in mComponents.ToArray()) {

                tComponent.Send(inMessage);
            }
        }
    }

    public class Component : Object {

        internal GameObject mGameObject;
        internal bool mIsAwake;
        internal bool mIsStarted;

        public GameObject gameObject { get { return mGameObject; } }

        public Transform transform { get { return mGameObject.transform; } }

        public T GetComponent<T>() where T : Component {

            return mGameObject.GetComponent<T>();
        }

        internal bool IsRunning {

            get {

                Behaviour tBehaviour = this as Behaviour;
                return !mIsDestroyed && mGameObject.activeSelf && (tBehaviour == null || tBehaviour.enabled);
            }
        }

        internal void Wake() {

            if (!mIsAwake) {

                mIsAwake = true;
                Send("Awake");
            }

            if (IsRunning) {

                Send("OnEnable");
            }
        }

        internal void Send(string inMessage) {

            MethodInfo tMethod = GetType().GetMethod(inMessage, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);

            if (mIsDestroyed || tMethod == null) {

                return;
            }

            IEnumerator tRoutine = tMethod.Invoke(this, null) as IEnumerator;

            if (tRoutine != null) {

                ((MonoBehaviour)this).StartCoroutine(tRoutine);
            }
        }
    }

    public class Behaviour : Component {

        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {

        public Coroutine StartCoroutine(IEnumerator inRoutine) {

            return new Coroutine(this, inRoutine);
        }
    }

    public class Coroutine {

        private MonoBehaviour mOwner;
        private IEnumerator mRoutine;
        private int mFrame;
        private float mUntil;

        internal Coroutine(MonoBehaviour inOwner, IEnumerator inRoutine) {

            mOwner = inOwner;
            mRoutine = inRoutine;
            Step();
        }

        internal void Resume() {

            if (mOwner.mIsDestroyed || !mOwner.gameObject.activeSelf) {

                Engine.sCoroutines.Remove(this);
            }
            else if (Engine.sFrame > mFrame && Engine.sTime >= mUntil) {

                Step();
            }
        }

        private void Step() {

            Engine.sCoroutines.Remove(this);

            if (mRoutine.MoveNext()) {

                WaitForSeconds tWait = mRoutine.Current as WaitForSeconds;
                mFrame = Engine.sFrame;
                mUntil = tWait == null ? 0 : Engine.sTime + tWait.mSeconds;
                Engine.sCoroutines.Add(this);
            }
        }
    }

    public class WaitForSeconds {

        internal float mSeconds;

        public WaitForSeconds(float inSeconds) {

            mSeconds = inSeconds;
        }
    }

    public class Transform : Component {

        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        internal List<Transform> mChildren = new List<Transform>();
        private Transform mParent;

        /// <summary>
        /// Parenting moves nothing here: positions are world values kept as set, and a child does
        /// not follow its parent as in Unity.
        /// </summary>
        public Transform parent {

            get { return mParent; }

            set {

                if (mParent != null) {

                    mParent.mChildren.Remove(this);
                }

                mParent = value;

                if (value != null) {

                    value.mChildren.Add(this);
                }
            }
        }

        public int childCount { get { return mChildren.Count; } }

        public Transform GetChild(int inIndex) {

            return mChildren[inIndex];
        }

        /// <summary>
        /// Adds to the world position and ignores rotation, whereas Unity's default Translate moves
        /// along the object's own axes.
        /// </summary>
        public void Translate(float inX, float inY, float inZ) {

            position = new Vector3(position.x + inX, position.y + inY, position.z + inZ);
        }
    }

    public class Camera : Behaviour {

        public float orthographicSize = 5;
        public float aspect = 1;
    }

    public class MeshCollider : Component {

        public Mesh sharedMesh;
        public PhysicMaterial sharedMaterial;
        public bool enabled = true;

        public PhysicMaterial material {

            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }
    }

    public class Mesh : Object {

        public Vector3[] vertices;
        public int[] triangles;
        public Vector3[] normals;

        /// <summary>
        /// These three do nothing here; Unity recalculates the bounds and normals from the
        /// vertices.
        /// </summary>
        public void RecalculateBounds() {

        }

        public void RecalculateNormals() {

        }

        public void Optimize() {

        }
    }

    public class PhysicMaterial : Object {

    }

    public struct Vector2 {

        public float x;
        public float y;

        public Vector2(float inX, float inY) {

            x = inX;
            y = inY;
        }
    }

    public struct Vector3 {

        public static readonly Vector3 one = new Vector3(1, 1, 1);

        public float x;
        public float y;
        public float z;

        public Vector3(float inX, float inY, float inZ) {

            x = inX;
            y = inY;
            z = inZ;
        }
    }

    public struct Quaternion {

        public static readonly Quaternion identity = new Quaternion { w = 1 };

        public float x;
        public float y;
        public float z;
        public float w;
    }

    public struct Matrix4x4 {

        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        public void SetTRS(Vector3 inPosition, Quaternion inRotation, Vector3 inScale) {

            float x = inRotation.x, y = inRotation.y, z = inRotation.z, w = inRotation.w;

            m00 = (1 - 2 * (y * y + z * z)) * inScale.x;
            m01 = 2 * (x * y - z * w) * inScale.y;
            m02 = 2 * (x * z + y * w) * inScale.z;
            m10 = 2 * (x * y + z * w) * inScale.x;
            m11 = (1 - 2 * (x * x + z * z)) * inScale.y;
            m12 = 2 * (y * z - x * w) * inScale.z;
            m20 = 2 * (x * z - y * w) * inScale.x;
            m21 = 2 * (y * z + x * w) * inScale.y;
            m22 = (1 - 2 * (x * x + y * y)) * inScale.z;
            m03 = inPosition.x;
            m13 = inPosition.y;
            m23 = inPosition.z;
            m30 = m31 = m32 = 0;
            m33 = 1;
        }
    }

    public struct Color {

        public static readonly Color white = new Color(1, 1, 1, 1);

        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float inR, float inG, float inB, float inA) {

            r = inR;
            g = inG;
            b = inB;
            a = inA;
        }
    }

    public static class Debug {

        public static void Log(object inMessage) {

            Console.WriteLine(inMessage);
        }

        public static void LogWarning(object inMessage) {

            Console.WriteLine("Warning: " + inMessage);
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application {

        public static string loadedLevelName;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool isEditor;

        /// <summary>
        /// Only records the name here; Unity also replaces the scene and destroys its objects.
        /// </summary>
        public static void LoadLevel(string inName) {

            loadedLevelName = inName;
        }
    }

    public static class Time {

        public static float timeScale = 1;
    }

    public class RequireComponent : Attribute {

        internal Type mType;

        public RequireComponent(Type inType) {

            mType = inType;
        }
    }

    public class AddComponentMenu : Attribute {

        public AddComponentMenu(string inMenuName) {

        }
    }

    public class HideInInspector : Attribute {

    }

    public class SerializeField : Attribute {

    }
}
