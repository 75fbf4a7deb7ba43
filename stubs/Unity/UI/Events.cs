// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners and the serialized (persistent) listeners that a
// scene holds, called by method name on their target. Instantiate copies the persistent ones (their targets remapped).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public class PersistentCall
	{
		[SerializeField] internal Object m_Target;
		[SerializeField] internal string m_MethodName;
		[SerializeField] internal object m_Argument;
		[SerializeField] internal bool m_HasArgument;

		// Unity's rules: a fixed argument if one was set, else the event's own arguments (dynamic), else none.
		internal void Invoke(object[] args)
		{
			if (m_Target == null || string.IsNullOrEmpty(m_MethodName)) return;
			foreach (MethodInfo m in m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(x => x.Name == m_MethodName))
			{
				ParameterInfo[] ps = m.GetParameters();
				object[] call = null;
				if (m_HasArgument && ps.Length == 1 && Fits(ps[0].ParameterType, m_Argument)) call = new[] { m_Argument };
				else if (!m_HasArgument && ps.Length == args.Length && ps.Select((p, i) => Fits(p.ParameterType, args[i])).All(b => b)) call = args;
				else if (!m_HasArgument && ps.Length == 0) call = new object[0];
				if (call == null) continue;
				try { m.Invoke(m_Target, call); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
				return;
			}
			Debug.LogError("Persistent listener " + m_MethodName + " was not found on " + m_Target.name);
		}

		static bool Fits(Type t, object value) { return value == null ? !t.IsValueType : t.IsInstanceOfType(value); }
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		/// <summary>Host: a listener as the inspector sets it in a scene: a method of target called by name,
		/// with a fixed argument when one is given (else with the event's arguments, or none).</summary>
		public void AddPersistentListener(Object target, string methodName, object argument = null)
		{
			m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_Argument = argument, m_HasArgument = argument != null });
		}

		public void RemoveAllListeners() { Runtime().Clear(); }
		internal abstract System.Collections.IList Runtime();

		// Persistent listeners first, then runtime ones, as Unity; a listener's exception reaches the caller.
		protected void InvokePersistent(params object[] args)
		{
			foreach (PersistentCall p in m_PersistentCalls.ToList()) p.Invoke(args);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		internal override System.Collections.IList Runtime() { return calls; }
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.Remove(call); }
		public void Invoke() { InvokePersistent(); foreach (var c in calls.ToList()) c(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		internal override System.Collections.IList Runtime() { return calls; }
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
		public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (var c in calls.ToList()) c(arg0); }
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		readonly List<UnityAction<T0, T1>> calls = new List<UnityAction<T0, T1>>();
		internal override System.Collections.IList Runtime() { return calls; }
		public void AddListener(UnityAction<T0, T1> call) { calls.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { calls.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(arg0, arg1); foreach (var c in calls.ToList()) c(arg0, arg1); }
	}
}
