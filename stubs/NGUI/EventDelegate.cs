// Stands in for NGUI's EventDelegate: a target and method name (or a callback) called by reflection, private
// methods included, with arguments from its parameters.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	public class Parameter
	{
		public Object obj;
		object mValue;
		public object value { get => mValue ?? obj; set => mValue = value; }
	}

	public Parameter[] parameters;
	readonly object mTarget;
	readonly string mMethodName;
	readonly MethodInfo mMethod;
	readonly Callback mCallback;

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
		for (System.Type t = target.GetType(); t != null && mMethod == null; t = t.BaseType)
			mMethod = t.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		if (mMethod == null) throw new System.MissingMethodException(target.GetType().Name, methodName);
		parameters = System.Array.ConvertAll(mMethod.GetParameters(), p => new Parameter());
	}

	public EventDelegate(Callback call)
	{
		mCallback = call;
		mTarget = call.Target;
		mMethodName = call.Method.Name;
		parameters = new Parameter[0];
	}

	public void Execute()
	{
		if (mCallback != null) mCallback();
		else mMethod.Invoke(mTarget, BindingFlags.DoNotWrapExceptions, null, System.Array.ConvertAll(parameters, p => p.value), null);
	}

	// As NGUI: a delegate that removes itself from the list does not make the next one be skipped.
	public static void Execute(List<EventDelegate> list)
	{
		for (int i = 0; i < list.Count; )
		{
			EventDelegate d = list[i];
			d.Execute();
			if (i < list.Count && list[i] == d) i++;
		}
	}

	/// <summary>
	/// Returns nothing here, unlike NGUI, whose Set returns the new delegate it adds.
	/// </summary>
	public static void Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		list.Add(new EventDelegate(callback));
	}

	/// <summary>
	/// Gives no result here, unlike NGUI, whose Remove returns whether a delegate was removed.
	/// </summary>
	public static void Remove(List<EventDelegate> list, Callback callback)
	{
		int i = list.FindIndex(d => d.Equals(callback));
		if (i >= 0) list.RemoveAt(i);
	}

	bool Same(object target, string methodName) => ReferenceEquals(mTarget, target) && mMethodName == methodName;

	public override bool Equals(object o) => o is Callback c ? Same(c.Target, c.Method.Name) : o is EventDelegate e && Same(e.mTarget, e.mMethodName);

	public override int GetHashCode() => mMethodName.GetHashCode();
}
