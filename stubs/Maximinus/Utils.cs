// Stands in for the Maximinus engine: math, string and random helpers.
using System;
using System.Text;
using Microsoft.Xna.Framework;

namespace Maximinus
{
	public static class Utils
	{
		public static class Input
		{
			public enum PressOrRelease
			{
				Press,
				Release
			}
		}

		const int Seed = 1234;

		class SharedRandom : System.Random
		{
			public SharedRandom() : base(Seed)
			{
			}

			public override int Next(int min, int max)
			{
				lock (this)
				{
					return base.Next(min, max);
				}
			}

			public override int Next(int max)
			{
				lock (this)
				{
					return base.Next(max);
				}
			}

			public override double NextDouble()
			{
				lock (this)
				{
					return base.NextDouble();
				}
			}
		}

		public static System.Random Random = new SharedRandom();
		public static bool RandomBool { get { return Random.Next(2) == 0; } }
		public static float RandomRatio { get { return (float)Random.NextDouble(); } }

		public static void RandomReset()
		{
			Random = new SharedRandom();
		}

		public static bool OneChanceOutOf(int n)
		{
			return Random.Next(n) == 0;
		}

		public static readonly string newLine = "\n";
		public static readonly char newLineChar = '\n';

		public static string[] splitString(string s, char separator)
		{
			return s.Split(separator);
		}

		public static string IntToString_Alloc(int value)
		{
			return value.ToString();
		}

		public static void IntToString_NoAlloc(int value, StringBuilder sb)
		{
			sb.Clear();
			sb.Append(value);
		}

		public static void InitFirst1000NumberStrings()
		{
		}

		public static void DebugOut(string text)
		{
			Console.Error.WriteLine(text);
		}

		public static Color ColorVariationOf(Color c, Vector3 variation)
		{
			Vector3 v = c.ToVector3() + variation * new Vector3(RandomRatio * 2 - 1, RandomRatio * 2 - 1, RandomRatio * 2 - 1);
			return new Color(Vector3.Clamp(v, Vector3.Zero, Vector3.One)) { A = c.A };
		}

		public static Color LerpColor(Color a, Color b, float ratio)
		{
			return Color.Lerp(a, b, ratio);
		}

		public static Vector2 LerpVector2(Vector2 a, Vector2 b, float ratio)
		{
			return Vector2.Lerp(a, b, ratio);
		}

		public static Point LerpPoint(Point a, Point b, float ratio)
		{
			return Vec2ToPoint(Vector2.Lerp(a.ToVector2(), b.ToVector2(), ratio));
		}

		public static float LerpAngle(float from, float to, float ratio)
		{
			return from + (float)AngleRadInPiRange(to - from) * ratio;
		}

		public static float SmoothStep(float ratio)
		{
			return MathHelper.SmoothStep(0f, 1f, ratio);
		}

		public static float clampRatio(float ratio)
		{
			return MathHelper.Clamp(ratio, 0f, 1f);
		}

		public static float incrementRatio(float ratio, int steps)
		{
			return Math.Min(1f, ratio + 1f / steps);
		}

		public static float decrementRatio(float ratio, int steps)
		{
			return Math.Max(0f, ratio - 1f / steps);
		}

		public static float PulsingRatio(float ratio, float pulses)
		{
			return 0.5f - 0.5f * MathF.Cos(MathHelper.TwoPi * ratio * pulses);
		}

		public static float PulsingRatio(Timer timer, float pulses)
		{
			return timer.Started ? PulsingRatio((float)timer.ElapsedRatio(MaximinusGame.gameTime), pulses) : 0f;
		}

		public static int Modulo(int a, int m)
		{
			return ((a % m) + m) % m;
		}

		public static Point Vec2ToPoint(Vector2 v)
		{
			return new Point((int)v.X, (int)v.Y);
		}

		public static Vector2 PointToVec2(this Point p)
		{
			return new Vector2(p.X, p.Y);
		}

		public static Vector2 RoundFloatPos(this Vector2 v)
		{
			return Drawing2D.RoundFloatPos(v);
		}

		public static float PointDistance(Point a, Point b)
		{
			return Vector2.Distance(a.ToVector2(), b.ToVector2());
		}

		public static void Rectangle_GetCorners(Rectangle r, Point[] corners)
		{
			corners[0] = new Point(r.Left, r.Top);
			corners[1] = new Point(r.Right - 1, r.Top);
			corners[2] = new Point(r.Left, r.Bottom - 1);
			corners[3] = new Point(r.Right - 1, r.Bottom - 1);
		}

		public static double AngleRadInTwoPiRange(double angle)
		{
			angle %= Math.PI * 2;
			return angle < 0 ? angle + Math.PI * 2 : angle;
		}

		public static double AngleRadInPiRange(this double angle)
		{
			angle = AngleRadInTwoPiRange(angle);
			return angle > Math.PI ? angle - Math.PI * 2 : angle;
		}

		public static void ShowMarketPlace_DontRaiseException(PlayerIndex player)
		{
			DebugOut("No marketplace here: the game stays a trial.");
		}
	}

	public static class MyMath
	{
		public static Vector2 VectorNormFromAngleRad(double angle)
		{
			return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
		}

		public static double AngleRadFromVectorNorm(Vector2 v)
		{
			return Math.Atan2(v.Y, v.X);
		}
	}
}
