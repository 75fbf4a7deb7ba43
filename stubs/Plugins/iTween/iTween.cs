// Stand-in for the iTween plugin: each tween is an iTween component on its target, advanced by the engine loop's
// Update ("time", "delay", "easetype", "ignoretimescale"); "onupdate"/"oncomplete" are sent by method name to
// "onupdatetarget"/"oncompletetarget" (the target by default). A new move, scale or rotate replaces the target's
// earlier one of the same kind, as iTween's conflict check does; value tweens run side by side.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { easeInQuad, easeOutCubic, easeOutExpo, linear }

	string kind;
	Hashtable args;
	object from, to;
	float elapsed, delay, duration = 1f;
	bool running, stopped, unscaled;
	EaseType ease = EaseType.easeOutExpo;

	public static Hashtable Hash(params object[] args)
	{
		var hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, "value", args); }
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, "move", args); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, "scale", args); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, "rotate", args); }

	public static void Stop() { foreach (iTween t in FindObjectsOfType<iTween>()) t.Dispose(); }
	public static void Stop(GameObject target) { foreach (iTween t in target.GetComponents<iTween>()) t.Dispose(); }

	public static void Stop(GameObject target, bool includechildren)
	{
		Stop(target);
		if (includechildren) foreach (Transform child in target.transform) Stop(child.gameObject, true);
	}

	static void Launch(GameObject target, string kind, Hashtable args)
	{
		if (kind != "value") foreach (iTween old in target.GetComponents<iTween>()) if (old.kind == kind) old.Dispose();
		iTween t = target.AddComponent<iTween>();
		t.kind = kind;
		t.args = args;
		if (args.Contains("time")) t.duration = Convert.ToSingle(args["time"]);
		if (args.Contains("delay")) t.delay = Convert.ToSingle(args["delay"]);
		if (args.Contains("ignoretimescale")) t.unscaled = (bool)args["ignoretimescale"];
		if (args.Contains("easetype")) t.ease = args["easetype"] is EaseType e ? e : (EaseType)Enum.Parse(typeof(EaseType), args["easetype"].ToString(), true);
		// Only these keys set the end value; iTween's x, y, z, speed, islocal, looptype and path
		// arguments are ignored in this stub.
		t.to = Number(args[kind == "value" ? "to" : kind == "move" ? "position" : kind == "scale" ? "scale" : "rotation"]);
	}

	static object Number(object v) { return v is int i ? (float)i : v is double d ? (float)d : v; }

	void Dispose()
	{
		stopped = true;
		Destroy(this);
	}

	void Update()
	{
		if (stopped) return;
		if (args == null) { Dispose(); return; }
		float dt = unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
		if (delay > 0f) { delay -= dt; return; }
		if (!running)
		{
			running = true;
			from = kind == "value" ? Number(args["from"]) : kind == "move" ? transform.position : kind == "scale" ? transform.localScale : (object)transform.eulerAngles;
		}
		elapsed += dt;
		float p = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
		Apply(Lerp(from, to, Ease(p), kind == "rotate"));
		if (p < 1f || stopped) return;
		Dispose();
		if (args.Contains("oncomplete"))
			Target("oncompletetarget").SendMessage((string)args["oncomplete"], args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
	}

	GameObject Target(string key) { return args[key] as GameObject ?? gameObject; }

	void Apply(object value)
	{
		switch (kind)
		{
			case "move": transform.position = (Vector3)value; break;
			case "scale": transform.localScale = (Vector3)value; break;
			case "rotate": transform.eulerAngles = (Vector3)value; break;
			default:
				// Only value tweens send onupdate here, with the current value; iTween also sends
				// it every frame for move, scale and rotate tweens, with onupdateparams.
				if (args.Contains("onupdate")) Target("onupdatetarget").SendMessage((string)args["onupdate"], value, SendMessageOptions.DontRequireReceiver);
				break;
		}
	}

	static object Lerp(object a, object b, float t, bool angles)
	{
		if (a is float fa) return fa + ((float)b - fa) * t;
		if (a is Vector2 va) return va + ((Vector2)b - va) * t;
		Vector3 v3 = (Vector3)a, d = (Vector3)b - v3;
		if (angles) d = new Vector3(Shortest(d.x), Shortest(d.y), Shortest(d.z));
		return v3 + d * t;
	}

	static float Shortest(float delta) { return ((delta % 360f) + 540f) % 360f - 180f; }

	float Ease(float t)
	{
		switch (ease)
		{
			case EaseType.linear: return t;
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutCubic: t -= 1f; return t * t * t + 1f;
			default: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
		}
	}
}
