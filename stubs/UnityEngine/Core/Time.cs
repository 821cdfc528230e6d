// Stand-in for Unity's Time: advanced by EngineHost one fixed-length frame at a time, so runs repeat exactly.
namespace UnityEngine
{
	public static class Time
	{
		static float s_deltaTime, s_unscaledDeltaTime;

		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime { get { return inFixedTimeStep ? fixedDeltaTime : s_deltaTime; } }
		public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		/// <summary>
		/// Unlike Unity, no check keeps this within 0 to 100.
		/// </summary>
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		internal static bool inFixedTimeStep;

		internal static void Reset()
		{
			time = unscaledTime = s_deltaTime = s_unscaledDeltaTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}

		internal static void BeginFrame(float dt)
		{
			frameCount++;
			s_unscaledDeltaTime = dt;
			s_deltaTime = dt * timeScale;
			unscaledTime += dt;
			time += s_deltaTime;
		}
	}
}
