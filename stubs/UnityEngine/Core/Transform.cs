// Stand-in for the Unity engine: Transform hierarchy with local/world position, rotation and scale; RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 lp, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;
		internal Transform par;
		internal List<Transform> kids = new List<Transform>();
		internal Transform() { }

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = Quaternion.Normalize(value); } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return par is null ? lp : par.TransformPoint(lp); }
			set { lp = par is null ? value : par.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return par is null ? lr : par.rotation * lr; }
			set { lr = Quaternion.Normalize(par is null ? value : Quaternion.Inverse(par.rotation) * value); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Scales are multiplied per axis and parent rotation is ignored, so under a rotated parent
		/// with non-uniform scale the result differs from Unity's, which accounts for the skew.
		/// </summary>
		public Vector3 lossyScale { get { return par is null ? ls : Vector3.Scale(par.lossyScale, ls); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		static Vector3 Div(Vector3 v, Vector3 s) { return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z); }
		public Vector3 TransformPoint(Vector3 p) { Vector3 v = lr * Vector3.Scale(ls, p) + lp; return par is null ? v : par.TransformPoint(v); }
		public Vector3 InverseTransformPoint(Vector3 p) { Vector3 v = par is null ? p : par.InverseTransformPoint(p); return Div(Quaternion.Inverse(lr) * (v - lp), ls); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 TransformVector(Vector3 v) { Vector3 r = lr * Vector3.Scale(ls, v); return par is null ? r : par.TransformVector(r); }
		public Vector3 InverseTransformVector(Vector3 v) { Vector3 r = par is null ? v : par.InverseTransformVector(v); return Div(Quaternion.Inverse(lr) * r, ls); }

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { Vector3 d = worldPosition - position; if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp); }
		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = lr * q; else rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void Translate(Vector3 translation, Space relativeTo = Space.Self) { position += relativeTo == Space.Self ? TransformDirection(translation) : translation; }
		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) { Translate(new Vector3(x, y, z), relativeTo); }

		public Transform parent { get { return par; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, par)) return;
			for (Transform t = p; !(t is null); t = t.par) if (ReferenceEquals(t, this)) { Debug.LogError("SetParent: cannot parent a transform to its own child"); return; }
			Vector3 wp = position, wsc = lossyScale; Quaternion wr = rotation;
			if (!(par is null)) par.kids.Remove(this);
			par = p;
			if (!(p is null)) p.kids.Add(this);
			if (worldPositionStays) { position = wp; rotation = wr; ls = p is null ? wsc : Div(wsc, p.lossyScale); }
			go?.RefreshTree();
		}
		public Transform root { get { Transform t = this; while (!(t.par is null)) t = t.par; return t; } }
		public int childCount { get { return kids.Count; } }
		public Transform GetChild(int index) { return kids[index]; }
		public Transform Find(string n)
		{
			Transform cur = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform k in cur.kids) if (!k.destroyed && k.name == part) { next = k; break; }
				if (next is null) return null;
				cur = next;
			}
			return cur;
		}
		/// <summary>
		/// A root transform is left unchanged here, whereas Unity reorders root objects within the
		/// scene.
		/// </summary>
		public void SetSiblingIndex(int i) { if (par is null) return; par.kids.Remove(this); par.kids.Insert(Mathf.Clamp(i, 0, par.kids.Count), this); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public IEnumerator GetEnumerator() { return kids.ToArray().GetEnumerator(); }

		internal RectTransform ToRect()
		{
			var r = new RectTransform { lp = lp, lr = lr, ls = ls, par = par, kids = kids };
			foreach (Transform k in kids) k.par = r;
			if (!(par is null)) par.kids[par.kids.IndexOf(this)] = r;
			r.go = go; go.components[go.components.IndexOf(this)] = r; go.tr = r;
			Engine.Register(r);
			destroyed = true;
			return r;
		}
	}

	public class RectTransform : Transform
	{
		internal RectTransform() { }
		/// <summary>
		/// Here rect is a plain settable value that defaults to 100 by 100; in Unity it is
		/// read-only and computed from anchors, pivot and sizeDelta.
		/// </summary>
		public Rect rect { get; set; } = new Rect(0, 0, 100, 100);
	}
}
