// Stand-in for the TrueSync lockstep engine's math: FP (a double-backed number with TrueSync's
// conversions and its division by zero giving MaxValue), TSVector, TSMath and TSRandom.
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace TrueSync
{
	[Serializable, JsonConverter(typeof(FPJsonConverter))]
	public struct FP : IComparable<FP>
	{
		/// <summary>
		/// TrueSync's FP holds a 64-bit integer with 32 fractional bits. This double rounds
		/// differently, so sums, products, quotients and square roots can differ from the engine's
		/// in their last digits.
		/// </summary>
		public double value;

		private FP(double value) { this.value = value; }

		public static readonly FP Zero = new FP(0);
		public static readonly FP One = new FP(1);
		public static readonly FP MaxValue = new FP(2147483647.0);
		public static readonly FP MinValue = new FP(-2147483648.0);

		public static implicit operator FP(int v) { return new FP(v); }
		public static implicit operator FP(float v) { return new FP(v); }
		public static implicit operator FP(double v) { return new FP(v); }
		public static explicit operator float(FP v) { return (float)v.value; }
		public static explicit operator double(FP v) { return v.value; }
		public static explicit operator long(FP v) { return (long)v.value; }
		public static explicit operator int(FP v) { return (int)v.value; }

		public static FP operator +(FP a, FP b) { return new FP(a.value + b.value); }
		public static FP operator -(FP a, FP b) { return new FP(a.value - b.value); }
		public static FP operator *(FP a, FP b) { return new FP(a.value * b.value); }
		public static FP operator /(FP a, FP b)
		{
			if (b.value == 0) return a.value >= 0 ? MaxValue : MinValue;
			return new FP(a.value / b.value);
		}
		public static FP operator %(FP a, FP b) { return b.value == 0 ? Zero : new FP(a.value % b.value); }
		public static bool operator ==(FP a, FP b) { return a.value == b.value; }
		public static bool operator !=(FP a, FP b) { return a.value != b.value; }
		public static bool operator <(FP a, FP b) { return a.value < b.value; }
		public static bool operator >(FP a, FP b) { return a.value > b.value; }
		public static bool operator <=(FP a, FP b) { return a.value <= b.value; }
		public static bool operator >=(FP a, FP b) { return a.value >= b.value; }

		public float AsFloat() { return (float)value; }
		public int AsInt() { return (int)value; }
		public int CompareTo(FP other) { return value.CompareTo(other.value); }
		public override bool Equals(object obj) { return obj is FP f && f.value == value; }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return Math.Round(value, 3).ToString(System.Globalization.CultureInfo.InvariantCulture); }
	}

	/// <summary>FP fields are written as plain numbers in the host's data files.</summary>
	public class FPJsonConverter : JsonConverter<FP>
	{
		public override void WriteJson(JsonWriter writer, FP fp, JsonSerializer serializer) { writer.WriteValue(fp.value); }

		public override FP ReadJson(JsonReader reader, Type objectType, FP existing, bool hasExisting, JsonSerializer serializer)
		{
			return Convert.ToDouble(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	[Serializable]
	public struct TSVector
	{
		public FP x, y, z;

		public TSVector(FP x, FP y, FP z) { this.x = x; this.y = y; this.z = z; }

		public static TSVector zero { get { return new TSVector(0, 0, 0); } }

		public FP sqrMagnitude { get { return x * x + y * y + z * z; } }
		public FP magnitude { get { return Math.Sqrt(sqrMagnitude.value); } }
		public TSVector normalized
		{
			get
			{
				FP m = magnitude;
				return m == 0 ? zero : new TSVector(x / m, y / m, z / m);
			}
		}

		public static FP Distance(TSVector a, TSVector b) { return (a - b).magnitude; }

		public static TSVector operator +(TSVector a, TSVector b) { return new TSVector(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static TSVector operator -(TSVector a, TSVector b) { return new TSVector(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static TSVector operator *(TSVector a, FP d) { return new TSVector(a.x * d, a.y * d, a.z * d); }
		public static TSVector operator *(FP d, TSVector a) { return a * d; }
		public static TSVector operator /(TSVector a, FP d) { return new TSVector(a.x / d, a.y / d, a.z / d); }

		public override bool Equals(object obj) { return obj is TSVector v && v.x == x && v.y == y && v.z == z; }
		public override int GetHashCode() { return HashCode.Combine(x, y, z); }
		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}

	public static class TSMath
	{
		public static readonly FP Pi = Math.PI;
		public static FP Cos(FP v) { return Math.Cos(v.value); }
		public static FP Sin(FP v) { return Math.Sin(v.value); }
		public static int Sign(FP v) { return Math.Sign(v.value); }
	}

	public static class TSRandom
	{
		private static System.Random generator = new System.Random(1);

		public static void Init(int seed) { generator = new System.Random(seed); }

		/// <summary>An int in [min, max); an empty range gives min.</summary>
		public static int Range(int min, int max) { return max <= min ? min : generator.Next(min, max); }

		/// <summary>A value in [min, max) in steps of a thousandth.</summary>
		public static FP Range(float min, float max)
		{
			int steps = (int)Math.Round((max - min) * 1000.0);
			return steps <= 0 ? (FP)min : (FP)(min + generator.Next(steps) / 1000.0);
		}
	}
}

public static class TrueSyncExtensions
{
	public static Vector3 ToVector(this TrueSync.TSVector v) { return new Vector3((float)v.x, (float)v.y, (float)v.z); }
	public static TrueSync.TSVector ToTSVector(this Vector3 v) { return new TrueSync.TSVector(v.x, v.y, v.z); }
}
