using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
	// The math and data helpers: Utility, BezierCurve.MakeCurve, Triangulator, TimeHelp, Base32.
	public class HelpersTests : EngineTest
	{
		[Fact]
		public void RandomPickWithoutRepeatCanPickEveryIndexFirstAndNeverRepeats()
		{
			UnityEngine.Random.InitState(7);
			string[] two = { "red", "blue" };
			var firstPicks = new HashSet<string>();
			for (int i = 0; i < 40; i++)
			{
				int none = -1; // the callers' "no previous pick" (InteractibleObject.lastMaterialIndex)
				firstPicks.Add(Utility.Random(two, ref none));
			}
			Assert.Equal(new[] { "blue", "red" }, firstPicks.OrderBy(s => s));

			string[] three = { "a", "b", "c" };
			int last = -1;
			string previous = Utility.Random(three, ref last);
			for (int i = 0; i < 30; i++)
			{
				string pick = Utility.Random(three, ref last);
				Assert.NotEqual(previous, pick);
				Assert.Equal(three[last], pick);
				previous = pick;
			}
		}

		[Fact]
		public void UtilityFindsNestedChildAndMultipliesAndDampsRotation()
		{
			var root = new GameObject("Root");
			var mid = new GameObject("Mid");
			var hand = new GameObject("Hand");
			mid.transform.SetParent(root.transform);
			hand.transform.SetParent(mid.transform);
			Assert.Same(hand.transform, Utility.FindChildRecursive(root.transform, "Hand"));
			Assert.Null(Utility.FindChildRecursive(root.transform, "Foot"));

			Assert.Equal(new Vector3(2f, -6f, 12f), Utility.VectorMult(new Vector3(1f, 2f, 3f), new Vector3(2f, -3f, 4f)));

			// FarmCamera turns toward its target a little each frame and ends facing it.
			EngineHost.Step();
			Quaternion current = Quaternion.identity;
			Quaternion target = Quaternion.Euler(0f, 90f, 0f);
			Vector3 velocity = Vector3.zero;
			current = Utility.QuaternionSmoothDamp(current, target, ref velocity, 0.3f);
			float firstStep = Quaternion.Angle(Quaternion.identity, current);
			Assert.InRange(firstStep, 0.01f, 45f);
			for (int i = 0; i < 200; i++)
			{
				current = Utility.QuaternionSmoothDamp(current, target, ref velocity, 0.3f);
			}
			Assert.True(Quaternion.Angle(current, target) < 1f);
		}

		[Fact]
		public void BezierArcStartsAndEndsAtItsEndPointsAndBendsTowardItsControls()
		{
			// The food-throw arc of PartyAnimalFeedingState: hand, two raised controls, plate.
			var from = new Vector3(0f, 1f, 0f);
			var to = new Vector3(4f, 0f, 0f);
			var curve = new BezierCurve(from, from + Vector3.up * 3f, to + Vector3.up * 3f, to);

			Assert.Equal(from, curve.MakeCurve(0f));
			Assert.Equal(to, curve.MakeCurve(1f));
			Vector3 middle = curve.MakeCurve(0.5f);
			Assert.Equal(2f, middle.x, 4);
			Assert.Equal(2.75f, middle.y, 4);
		}

		[Fact]
		public void TriangulatorCutsAConcavePolygonIntoTrianglesCoveringItsArea()
		{
			// An L shape on the XZ plane (area 3), as AnimalBounds gives it.
			Vector3[] points =
			{
				new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 1),
				new Vector3(1, 0, 1), new Vector3(1, 0, 2), new Vector3(0, 0, 2),
			};
			Triangulator.Triangle[] triangles;
			Triangulator.Triangulate(points, out triangles);

			Assert.Equal(points.Length - 2, triangles.Length);
			float area = 0f;
			foreach (var t in triangles)
			{
				Vector3 a = points[t.p1], b = points[t.p2], c = points[t.p3];
				area += Mathf.Abs((b.x - a.x) * (c.z - a.z) - (c.x - a.x) * (b.z - a.z)) / 2f;
			}
			Assert.Equal(3f, area, 4);

			Triangulator.Triangulate(new[] { Vector3.zero, Vector3.right }, out triangles);
			Assert.Null(triangles);
		}

		[Fact]
		public void TimeHelpPacksDatesAndTimesIntoIntsAndBack()
		{
			var moment = new DateTime(2026, 3, 7, 13, 5, 9);

			Assert.Equal((13 << 9) | (3 << 5) | 7, TimeHelp.GetDateAsInt(moment));
			Assert.Equal(moment.Date, TimeHelp.GetDateFromInt(TimeHelp.GetDateAsInt(moment)));
			Assert.Equal(new TimeSpan(13, 5, 9), TimeHelp.GetTimeFromInt(TimeHelp.GetTimeAsInt(moment)));
			Assert.Equal(moment, TimeHelp.GetDateTimeFromInt(TimeHelp.GetDateTimeAsInt(moment)));
		}

		[Fact]
		public void Base32EncodesWithItsAlphabetAndDecodesBack()
		{
			var random = new System.Random(3);
			for (int length = 1; length <= 12; length++)
			{
				var bytes = new byte[length];
				random.NextBytes(bytes);
				string code = Base32.GetStringFromBase32(bytes, false);

				Assert.Equal((int)Math.Ceiling(length * 8 / 5.0), code.Length);
				Assert.True(Base32.IsValidBase32(code));
				Assert.Equal(bytes, Base32.GetBytesFromBase32(code).Take(length).ToArray());
			}
			Assert.False(Base32.IsValidBase32("ABC0"));
		}
	}
}
