// Stand-in for the Unity engine (UnityEngine), which cannot run here: its value types and static
// services, with only the members that the game's scripts call.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>
        /// With the zero direction that a camera ray gives in 2D, the hit is the active box collider
        /// under origin, or none.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            return new RaycastHit2D { collider = EngineLoop.ActiveColliders().FirstOrDefault(c => EngineLoop.Contains(c, origin)) };
        }
    }

    /// <summary>
    /// The one orthographic camera: 100 screen pixels a world unit, the world's origin at screen point
    /// (400, 600).
    /// </summary>
    public class Camera
    {
        public static Camera main { get; } = new Camera();

        public Vector3 WorldToScreenPoint(Vector3 position) => new Vector3(position.x * 100f + 400f, position.y * 100f + 600f, position.z);

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray { origin = new Vector3((position.x - 400f) / 100f, (position.y - 600f) / 100f, 0f), direction = new Vector3(0f, 0f, 1f) };
        }
    }

    public enum TouchPhase { Began, Ended }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>
    /// The host sets the pointer and a press or release, which lasts one step of the frame loop. There
    /// is no touch screen.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool buttonPressed;
        public static bool buttonReleased;

        public static int touchCount => 0;

        public static bool GetMouseButtonDown(int button) => button == 0 && buttonPressed;

        public static bool GetMouseButtonUp(int button) => button == 0 && buttonReleased;

        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index), "no touch screen");
    }

    public enum ScreenOrientation { LandscapeLeft }

    public static class Screen
    {
        public static ScreenOrientation orientation;
        public static bool autorotateToLandscapeLeft;
        public static bool autorotateToLandscapeRight;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Application
    {
        /// <summary>
        /// The folder named by UNITY_PERSISTENT_DATA_PATH when set, else ~/.local/share/candy-game;
        /// made when missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "candy-game");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    /// <summary>
    /// JSON over public fields; text that is not valid JSON throws ArgumentException.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);

        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException(e.Message, e);
            }
        }
    }
}
