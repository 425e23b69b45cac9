// Stand-in for the Unity engine's frame loop, which in Unity is the engine's own and has no script
// API: the host (the example, and the tests) calls Step once a step.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float fixedDeltaTime = 0.02f;

        /// <summary>
        /// The objects in the scene; a prefab is an asset, so its builder takes it out of this list.
        /// </summary>
        public static readonly List<GameObject> scene = new List<GameObject>();

        static readonly List<(IEnumerator routine, double resumeAt)> coroutines = new List<(IEnumerator, double)>();
        static HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();
        static double time;

        public static int runningCoroutines => coroutines.Count;

        /// <summary>
        /// One fixed step: Start where not yet run, FixedUpdate, pending MovePositions, OnTriggerEnter2D on
        /// both objects of each pair of colliders that begin to overlap, then the coroutines that are due.
        /// A press or release of the host's lasts this one step.
        /// </summary>
        public static void Step()
        {
            foreach (MonoBehaviour behaviour in ActiveBehaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
            {
                behaviour.Send("FixedUpdate");
            }
            foreach (Rigidbody2D body in scene.Where(go => go.activeSelf).Select(go => go.GetComponent<Rigidbody2D>()).Where(b => b != null && b.nextPosition.HasValue).ToList())
            {
                body.transform.position = body.nextPosition.Value;
                body.nextPosition = null;
            }
            List<BoxCollider2D> colliders = ActiveColliders().ToList();
            HashSet<(BoxCollider2D, BoxCollider2D)> now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    (BoxCollider2D a, BoxCollider2D b) pair = (colliders[i], colliders[j]);
                    if (!Overlap(pair.a, pair.b))
                    {
                        continue;
                    }
                    now.Add(pair);
                    if (!touching.Contains(pair))
                    {
                        Enter(pair.a, pair.b);
                        Enter(pair.b, pair.a);
                    }
                }
            }
            touching = now;
            time += fixedDeltaTime;
            List<(IEnumerator routine, double resumeAt)> due = coroutines.Where(c => time >= c.resumeAt - 1e-6).ToList();
            coroutines.RemoveAll(c => time >= c.resumeAt - 1e-6);
            due.ForEach(c => Run(c.routine));
            Input.buttonPressed = false;
            Input.buttonReleased = false;
        }

        /// <summary>
        /// Runs a coroutine to its next yield; a WaitForSeconds resumes it once the loop's time has passed
        /// that long, anything else at the next step.
        /// </summary>
        internal static void Run(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add((routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0f)));
            }
        }

        internal static IEnumerable<BoxCollider2D> ActiveColliders()
        {
            return scene.Where(go => go.activeSelf).Select(go => go.GetComponent<BoxCollider2D>()).Where(c => c != null);
        }

        internal static bool Contains(BoxCollider2D collider, Vector2 point)
        {
            Vector3 center = collider.transform.position;
            return System.Math.Abs(point.x - center.x) <= collider.size.x / 2 && System.Math.Abs(point.y - center.y) <= collider.size.y / 2;
        }

        static bool Overlap(BoxCollider2D a, BoxCollider2D b)
        {
            Vector3 pa = a.transform.position;
            Vector3 pb = b.transform.position;
            return System.Math.Abs(pa.x - pb.x) < (a.size.x + b.size.x) / 2 && System.Math.Abs(pa.y - pb.y) < (a.size.y + b.size.y) / 2;
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            return scene.Where(go => go.activeSelf).SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b).ToList();
        }

        static void Enter(BoxCollider2D self, BoxCollider2D other)
        {
            foreach (MonoBehaviour behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                if (behaviour && self.gameObject.activeSelf)
                {
                    behaviour.Send("OnTriggerEnter2D", other);
                }
            }
        }
    }
}
