// Stand-in for Unity's player loop, on simulated time: each frame advances Time by k_frameTime and
// runs pending scene loads, callbacks that stand-ins post, Start, Update, coroutines, frame
// handlers (tweens), then the destroys of that frame. Nothing sleeps, so a 10 s wait is 300 frames.
// EngineLoop itself is not Unity's: the host and the tests drive the frames through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal double m_resumeAt = double.MinValue;
		internal Coroutine m_waitFor;
		internal bool m_done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_stack.Push(routine);
		}
	}

	public static class Time
	{
		internal static int s_frame;

		/// <summary>
		/// deltaTime is fixed at k_frameTime in this stub, unlike Unity, where it is the measured
		/// length of the last frame and varies.
		/// </summary>
		public static float deltaTime { get { return EngineLoop.k_frameTime; } }
		public static float time { get { return (float)Now; } }
		internal static double Now { get { return s_frame * (double)EngineLoop.k_frameTime; } }
	}

	public static class EngineLoop
	{
		public const float k_frameTime = 1f / 30f;

		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Action> s_posted = new List<Action>();
		static readonly List<Action> s_frameHandlers = new List<Action>();
		static readonly List<Action> s_resetHandlers = new List<Action>();
		static readonly List<Object> s_toDestroy = new List<Object>();
		static List<MonoBehaviour> s_batch;
		static int s_batchDepth;

		/// <summary>Runs one frame.</summary>
		public static void RunFrame()
		{
			Time.s_frame++;
			SceneManager.ProcessPending();
			RunPosted();
			foreach (MonoBehaviour mb in s_behaviours.ToList())
			{
				if (!mb.m_started && mb.m_awoken && IsLive(mb))
				{
					mb.m_started = true;
					SendMessage(mb, "Start");
				}
			}
			foreach (MonoBehaviour mb in s_behaviours.ToList())
			{
				if (mb.m_started && IsLive(mb))
				{
					SendMessage(mb, "Update");
				}
			}
			foreach (Coroutine co in s_coroutines.ToList())
			{
				if (!co.m_done && (co.m_waitFor == null || co.m_waitFor.m_done) && Time.Now + 1e-6 >= co.m_resumeAt)
				{
					Step(co);
				}
			}
			s_coroutines.RemoveAll(c => c.m_done);
			foreach (Action handler in s_frameHandlers.ToList())
			{
				handler();
			}
			FlushDestroys();
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				RunFrame();
			}
		}

		public static void RunSeconds(float seconds)
		{
			RunFrames((int)Math.Ceiling(seconds / k_frameTime - 1e-4));
		}

		/// <summary>Runs frames until the condition holds or the seconds run out; true when it held.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			int frames = (int)Math.Ceiling(maxSeconds / k_frameTime);
			for (int i = 0; i < frames && !condition(); i++)
			{
				RunFrame();
			}
			return condition();
		}

		/// <summary>Destroys every object, scene and pending call, and resets each stand-in's state.</summary>
		public static void Reset()
		{
			SceneManager.DestroyAll();
			FlushDestroys();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_posted.Clear();
			s_toDestroy.Clear();
			Time.s_frame = 0;
			foreach (Action handler in s_resetHandlers.ToList())
			{
				handler();
			}
		}

		internal static void Post(Action action)
		{
			s_posted.Add(action);
		}

		internal static void AddFrameHandler(Action handler)
		{
			s_frameHandlers.Add(handler);
		}

		internal static void AddResetHandler(Action handler)
		{
			s_resetHandlers.Add(handler);
		}

		static void RunPosted()
		{
			List<Action> posted = s_posted.ToList();
			s_posted.Clear();
			foreach (Action action in posted)
			{
				action();
			}
		}

		static bool IsLive(MonoBehaviour mb)
		{
			return !mb.m_destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		internal static void BeginBatch()
		{
			if (s_batchDepth++ == 0)
			{
				s_batch = new List<MonoBehaviour>();
			}
		}

		internal static void EndBatch()
		{
			if (--s_batchDepth == 0)
			{
				List<MonoBehaviour> batch = s_batch;
				s_batch = null;
				foreach (MonoBehaviour mb in batch)
				{
					Awake(mb);
				}
			}
		}

		internal static void Register(MonoBehaviour mb)
		{
			s_behaviours.Add(mb);
			if (s_batch != null)
			{
				s_batch.Add(mb);
			}
			else
			{
				Awake(mb);
			}
		}

		static void Awake(MonoBehaviour mb)
		{
			if (!mb.m_awoken && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.m_awoken = true;
				SendMessage(mb, "Awake");
				if (mb.enabled && !mb.m_destroyed)
				{
					SendMessage(mb, "OnEnable");
				}
			}
		}

		internal static void OnActiveChanged(GameObject go, bool active)
		{
			foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
			{
				if (active)
				{
					if (!mb.m_awoken)
					{
						Awake(mb);
					}
					else if (mb.enabled && mb.gameObject.activeInHierarchy)
					{
						SendMessage(mb, "OnEnable");
					}
				}
				else if (mb.m_awoken && mb.enabled)
				{
					StopAllCoroutines(mb);
					SendMessage(mb, "OnDisable");
				}
			}
		}

		/// <summary>Calls the message method that the most derived class declares, as Unity does.</summary>
		internal static void SendMessage(MonoBehaviour mb, string message)
		{
			for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null)
				{
					try
					{
						method.Invoke(mb, null);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException);
					}
					return;
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			s_coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutine(Coroutine co)
		{
			if (co != null)
			{
				co.m_done = true;
			}
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_coroutines.Where(c => c.m_owner == (object)owner))
			{
				co.m_done = true;
			}
		}

		static void Step(Coroutine co)
		{
			co.m_waitFor = null;
			co.m_resumeAt = double.MinValue;
			while (!co.m_done)
			{
				IEnumerator top = co.m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					co.m_done = true;
					Debug.LogException(e);
					return;
				}
				if (!more)
				{
					co.m_stack.Pop();
					if (co.m_stack.Count == 0)
					{
						co.m_done = true;
					}
					continue;
				}
				switch (top.Current)
				{
					case WaitForSeconds wait:
						co.m_resumeAt = Time.Now + Math.Max(wait.m_seconds, k_frameTime);
						return;
					case Coroutine other:
						co.m_waitFor = other;
						return;
					case IEnumerator nested:
						co.m_stack.Push(nested);
						continue;
					default:
						co.m_resumeAt = Time.Now + k_frameTime;
						return;
				}
			}
		}

		internal static void Destroy(Object obj, bool immediate)
		{
			if (obj == null)
			{
				return;
			}
			if (immediate)
			{
				DestroyNow(obj);
			}
			else if (!s_toDestroy.Contains(obj))
			{
				s_toDestroy.Add(obj);
			}
		}

		static void FlushDestroys()
		{
			while (s_toDestroy.Count > 0)
			{
				List<Object> batch = s_toDestroy.ToList();
				s_toDestroy.Clear();
				foreach (Object obj in batch)
				{
					DestroyNow(obj);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is GameObject go)
			{
				// The whole hierarchy hears OnDestroy while it is still intact, then it is marked.
				Component[] components = go.GetComponentsInChildren<Component>(true);
				foreach (Component c in components)
				{
					NotifyDestroy(c);
				}
				go.transform.SetParent(null, false);
				SceneManager.RemoveRoot(go);
				foreach (Component c in components)
				{
					c.m_destroyed = true;
					c.gameObject.m_destroyed = true;
				}
			}
			else if (obj is Component c)
			{
				NotifyDestroy(c);
				c.m_destroyed = true;
				c.gameObject.RemoveComponent(c);
			}
			else
			{
				obj.m_destroyed = true;
			}
		}

		static void NotifyDestroy(Component c)
		{
			if (c is MonoBehaviour mb && !mb.m_destroyed && s_behaviours.Remove(mb))
			{
				StopAllCoroutines(mb);
				if (mb.m_awoken)
				{
					if (mb.enabled && mb.gameObject.activeInHierarchy)
					{
						SendMessage(mb, "OnDisable");
					}
					SendMessage(mb, "OnDestroy");
				}
			}
		}
	}
}
