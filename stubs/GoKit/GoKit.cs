// GoKit: a small working replacement for the GoKit tween library. Tweens fields, properties and
// transform/material values over time, advanced each frame by Time.deltaTime from a hidden runner.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Only these ease types exist here; GoKit offers more, such as the Expo and Circ families.
/// </summary>
public enum GoEaseType
{
	Linear,
	SineIn,
	SineOut,
	SineInOut,
	QuadIn,
	QuadOut,
	CubicOut,
	CubicInOut,
	BackOut,
	BounceOut,
	ElasticOut,
}

/// <summary>
/// Only the main colour is offered here, where GoKit can also tween other colour properties of a
/// material.
/// </summary>
public enum GoMaterialColorType
{
	Color,
}

public static class Go
{
	private static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
	private static GoKitRunner runner;

	// The engine started anew: earlier tweens belong to a world that is gone (and so does the runner).
	static Go() => Engine.Resetting += tweens.Clear;

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		EnsureRunner();
		foreach (GoTweenProperty p in config.properties) p.Validate(target);
		GoTween tween = new GoTween(target, duration, config);
		tweens.Add(tween);
		return tween;
	}

	public static void killAllTweensWithTarget(object target)
	{
		foreach (AbstractGoTween t in tweens)
		{
			if (t is GoTween gt && ReferenceEquals(gt.target, target)) t.destroy();
		}
		tweens.RemoveAll(t => t.isDestroyed);
	}

	private static void EnsureRunner()
	{
		if (runner == null) runner = new GameObject("GoKit").AddComponent<GoKitRunner>();
	}

	internal static void Tick()
	{
		float dt = Time.deltaTime;
		AbstractGoTween[] snapshot = tweens.ToArray();
		foreach (AbstractGoTween t in snapshot)
		{
			if (t.isDestroyed) continue;
			if (t.Advance(dt)) tweens.Remove(t);
		}
		tweens.RemoveAll(t => t.isDestroyed);
	}
}

internal class GoKitRunner : MonoBehaviour
{
	private void Update()
	{
		Go.Tick();
	}
}

public abstract class AbstractGoTween
{
	internal bool isDestroyed;
	internal bool isPaused;
	internal bool isComplete;

	public void destroy() { isDestroyed = true; }
	public void pause() { isPaused = true; }
	public void play() { isPaused = false; }

	// Advances by dt seconds; returns true once the tween is finished or destroyed.
	internal abstract bool Advance(float dt);
}

public class GoTween : AbstractGoTween
{
	internal readonly object target;
	private readonly float duration;
	private readonly float delay;
	private readonly GoEaseType easeType;
	private readonly List<GoTweenProperty> properties;
	private readonly Action<AbstractGoTween> onCompleteHandler;
	private float elapsed;
	private bool started;

	internal GoTween(object target, float duration, GoTweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		delay = config.delay;
		easeType = config.easeType;
		onCompleteHandler = config.onCompleteHandler;
		properties = new List<GoTweenProperty>();
		foreach (GoTweenProperty p in config.properties) properties.Add(p.Clone());
	}

	internal override bool Advance(float dt)
	{
		if (isDestroyed || isComplete) return true;
		UnityEngine.Object uo = target as UnityEngine.Object;
		if (!ReferenceEquals(uo, null) && uo == null)
		{
			isDestroyed = true;
			return true;
		}
		if (isPaused) return false;
		elapsed += dt;
		if (elapsed < delay) return false;
		if (!started)
		{
			started = true;
			foreach (GoTweenProperty p in properties) p.Begin(target);
		}
		float t = duration <= 0f ? 1f : (elapsed - delay) / duration;
		// The small margin absorbs float drift from summing deltaTime.
		if (t >= 0.99999f)
		{
			foreach (GoTweenProperty p in properties) p.Finish(target);
			isComplete = true;
			if (onCompleteHandler != null) onCompleteHandler(this);
			return true;
		}
		float e = GoEase.Apply(easeType, t);
		foreach (GoTweenProperty p in properties) p.Set(target, e);
		return false;
	}
}

public class GoTweenConfig
{
	internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();
	internal float delay;
	internal GoEaseType easeType = GoEaseType.Linear;
	internal Action<AbstractGoTween> onCompleteHandler;

	public GoTweenConfig position(Vector3 endValue)
	{
		properties.Add(new GoVectorProperty(GoVectorProperty.Kind.Position, endValue));
		return this;
	}

	/// <summary>
	/// isRelative is ignored, so endValue is always the final position, whereas GoKit adds a
	/// relative end value to the starting one.
	/// </summary>
	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
	{
		properties.Add(new GoVectorProperty(GoVectorProperty.Kind.LocalPosition, endValue));
		return this;
	}

	public GoTweenConfig scale(float endValue)
	{
		properties.Add(new GoVectorProperty(GoVectorProperty.Kind.LocalScale, Vector3.one * endValue));
		return this;
	}

	public GoTweenConfig rotation(Quaternion endValue)
	{
		properties.Add(new GoQuaternionProperty(false, endValue));
		return this;
	}

	/// <summary>
	/// isRelative is ignored here too, so the rotation always ends exactly at endValue.
	/// </summary>
	public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false)
	{
		properties.Add(new GoQuaternionProperty(true, endValue));
		return this;
	}

	/// <summary>
	/// As with the other overloads, isRelative is ignored and endValue is taken as absolute Euler
	/// angles.
	/// </summary>
	public GoTweenConfig localRotation(Vector3 endValue, bool isRelative = false)
	{
		properties.Add(new GoVectorProperty(GoVectorProperty.Kind.LocalEulerAngles, endValue));
		return this;
	}

	/// <summary>
	/// colorType is ignored; the tween always drives material.color.
	/// </summary>
	public GoTweenConfig materialColor(Color endValue, GoMaterialColorType colorType)
	{
		properties.Add(new GoColorProperty(endValue));
		return this;
	}

	/// <summary>
	/// isRelative is ignored, so endValue is the value reached at the end, not an offset from the
	/// starting one as in GoKit.
	/// </summary>
	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
	{
		properties.Add(new GoFloatProperty(propertyName, endValue));
		return this;
	}

	public GoTweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}
}

internal abstract class GoTweenProperty
{
	internal abstract void Validate(object target);
	internal abstract void Begin(object target);
	internal abstract void Set(object target, float eased);
	internal abstract void Finish(object target);
	internal GoTweenProperty Clone() { return (GoTweenProperty)MemberwiseClone(); }

	protected static Transform TransformOf(object target)
	{
		if (target is Transform t) return t;
		if (target is Component c) return c.transform;
		if (target is GameObject g) return g.transform;
		throw new ArgumentException("GoKit: a transform tween needs a Transform, Component or GameObject target, not " + target.GetType().Name);
	}

	protected static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
	protected static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
}

internal class GoVectorProperty : GoTweenProperty
{
	internal enum Kind { Position, LocalPosition, LocalScale, LocalEulerAngles }

	private readonly Kind kind;
	private readonly Vector3 end;
	private Vector3 start;

	internal GoVectorProperty(Kind kind, Vector3 end)
	{
		this.kind = kind;
		this.end = end;
	}

	internal override void Validate(object target) { TransformOf(target); }

	internal override void Begin(object target) { start = Get(TransformOf(target)); }

	internal override void Set(object target, float eased) { Put(TransformOf(target), Lerp(start, end, eased)); }

	internal override void Finish(object target) { Put(TransformOf(target), end); }

	private Vector3 Get(Transform t)
	{
		switch (kind)
		{
			case Kind.Position: return t.position;
			case Kind.LocalPosition: return t.localPosition;
			case Kind.LocalScale: return t.localScale;
			default: return t.localEulerAngles;
		}
	}

	private void Put(Transform t, Vector3 v)
	{
		switch (kind)
		{
			case Kind.Position: t.position = v; break;
			case Kind.LocalPosition: t.localPosition = v; break;
			case Kind.LocalScale: t.localScale = v; break;
			default: t.localEulerAngles = v; break;
		}
	}
}

internal class GoQuaternionProperty : GoTweenProperty
{
	private readonly bool local;
	private readonly Quaternion end;
	private Quaternion start;

	internal GoQuaternionProperty(bool local, Quaternion end)
	{
		this.local = local;
		this.end = end;
	}

	internal override void Validate(object target) { TransformOf(target); }

	internal override void Begin(object target)
	{
		Transform t = TransformOf(target);
		start = local ? t.localRotation : t.rotation;
	}

	internal override void Set(object target, float eased) { Put(TransformOf(target), Quaternion.Slerp(start, end, eased)); }

	internal override void Finish(object target) { Put(TransformOf(target), end); }

	private void Put(Transform t, Quaternion q)
	{
		if (local) t.localRotation = q;
		else t.rotation = q;
	}
}

internal class GoColorProperty : GoTweenProperty
{
	private readonly Color end;
	private Material material;
	private Color start;

	internal GoColorProperty(Color end) { this.end = end; }

	internal override void Validate(object target)
	{
		if (target is Material || target is Renderer || target is Component || target is GameObject) return;
		throw new ArgumentException("GoKit: materialColor needs a Material, Renderer, Component or GameObject target, not " + target.GetType().Name);
	}

	internal override void Begin(object target)
	{
		material = MaterialOf(target);
		start = material.color;
	}

	internal override void Set(object target, float eased)
	{
		if (material == null) return;
		material.color = new Color(Lerp(start.r, end.r, eased), Lerp(start.g, end.g, eased), Lerp(start.b, end.b, eased), Lerp(start.a, end.a, eased));
	}

	internal override void Finish(object target)
	{
		if (material == null) return;
		material.color = end;
	}

	private static Material MaterialOf(object target)
	{
		if (target is Material m) return m;
		Renderer r = target as Renderer;
		if (ReferenceEquals(r, null))
		{
			if (target is Component c) r = c.GetComponent<Renderer>();
			else if (target is GameObject g) r = g.GetComponent<Renderer>();
		}
		if (r == null) throw new InvalidOperationException("GoKit: materialColor target has no Renderer");
		return r.material;
	}
}

internal class GoFloatProperty : GoTweenProperty
{
	private readonly string propertyName;
	private readonly float end;
	private PropertyInfo property;
	private FieldInfo field;
	private float start;

	internal GoFloatProperty(string propertyName, float end)
	{
		this.propertyName = propertyName;
		this.end = end;
	}

	internal override void Validate(object target) { Find(target.GetType()); }

	internal override void Begin(object target)
	{
		Find(target.GetType());
		start = property != null ? (float)property.GetValue(target) : (float)field.GetValue(target);
	}

	internal override void Set(object target, float eased) { Put(target, Lerp(start, end, eased)); }

	internal override void Finish(object target) { Put(target, end); }

	private void Put(object target, float v)
	{
		if (property != null) property.SetValue(target, v);
		else field.SetValue(target, v);
	}

	private void Find(Type type)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		property = null;
		field = null;
		for (Type t = type; t != null; t = t.BaseType)
		{
			PropertyInfo p = t.GetProperty(propertyName, flags);
			if (p != null && p.PropertyType == typeof(float) && p.CanRead && p.CanWrite)
			{
				property = p;
				return;
			}
			FieldInfo f = t.GetField(propertyName, flags);
			if (f != null && f.FieldType == typeof(float))
			{
				field = f;
				return;
			}
		}
		throw new ArgumentException("GoKit: " + type.Name + " has no float field or property named '" + propertyName + "'");
	}
}

internal static class GoEase
{
	internal static float Apply(GoEaseType type, float t)
	{
		const float halfPi = MathF.PI / 2f;
		switch (type)
		{
			case GoEaseType.SineIn: return 1f - MathF.Cos(t * halfPi);
			case GoEaseType.SineOut: return MathF.Sin(t * halfPi);
			case GoEaseType.SineInOut: return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
			case GoEaseType.QuadIn: return t * t;
			case GoEaseType.QuadOut: return t * (2f - t);
			case GoEaseType.CubicOut: { float u = t - 1f; return u * u * u + 1f; }
			case GoEaseType.CubicInOut:
				if (t < 0.5f) return 4f * t * t * t;
				{ float u = 2f * t - 2f; return 0.5f * u * u * u + 1f; }
			case GoEaseType.BackOut:
			{
				const float s = 1.70158f;
				float u = t - 1f;
				return u * u * ((s + 1f) * u + s) + 1f;
			}
			case GoEaseType.BounceOut: return BounceOut(t);
			case GoEaseType.ElasticOut:
			{
				if (t <= 0f) return 0f;
				if (t >= 1f) return 1f;
				const float period = 0.3f;
				const float shift = period / 4f;
				return MathF.Pow(2f, -10f * t) * MathF.Sin((t - shift) * (2f * MathF.PI) / period) + 1f;
			}
			default: return t;
		}
	}

	private static float BounceOut(float t)
	{
		const float k = 7.5625f;
		if (t < 1f / 2.75f) return k * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return k * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return k * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return k * t * t + 0.984375f;
	}
}
