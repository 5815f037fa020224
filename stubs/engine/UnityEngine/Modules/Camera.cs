// Stand-in for the Unity engine's Camera, Screen and Cursor (UnityEngine), written for this project's build; not the engine.

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }

        // The first enabled camera tagged MainCamera on a live, active object.
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.objects)
                    if (go.CompareTag("MainCamera") && Engine.Messaging(go))
                    {
                        var cam = go.GetComponent<Camera>();
                        if (cam != null && cam.enabled)
                            return cam;
                    }
                return null;
            }
        }

        // Perspective: a ray from the near plane through the screen point (pixels, origin bottom-left).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Sin(m_FieldOfView * Mathf.Deg2Rad / 2f) / Mathf.Cos(m_FieldOfView * Mathf.Deg2Rad / 2f);
            float aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((2f * pos.x / Screen.width - 1f) * tan * aspect, (2f * pos.y / Screen.height - 1f) * tan, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * m_NearClipPlane, dir);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;

        public static void HostSetSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware,
    }

    public static class Cursor
    {
        // The texture last set, for the host's screen dump; null is the system cursor.
        public static Texture2D HostCurrent { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => HostCurrent = texture;
    }
}
