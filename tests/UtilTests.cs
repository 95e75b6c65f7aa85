/*
 * Unit tests for the easing curves, range-limited random selection and the soft clamp helper, each
 * checked against exact values or bounds.
 */
using UnityEngine;
using Xunit;

namespace GameTests
{
	public class UtilTests
	{
		// UIGame and DT_Class stop writing once the eased value equals its target exactly.
		[Theory]
		[InlineData(0f, 150f, 2f, 1f / 3f)]
		[InlineData(1f, 0.9f, 4f, 1f / 30f)]
		public void PowerEase_LandsExactlyOnTarget(float from, float target, float power, float rate)
		{
			float value = from;
			int frames = 0;
			// The 1000-frame cap stops a value that never lands from looping forever; it then
			// fails the final equality check.
			while (value != target && frames < 1000)
			{
				float next = Easing.PowerEase(value, target, power, rate);
				// Strict progress each frame, so the loop cannot stall just short of the target.
				Assert.True(Mathf.Abs(target - next) < Mathf.Abs(target - value), "each step moves closer");
				value = next;
				frames++;
			}
			Assert.Equal(target, value);
		}

		[Fact]
		public void PowerEase_FullRateSnapsAValueWithinOne()
		{
			Assert.Equal(0.25f, Easing.PowerEase(1f, 0.25f, 2f, 1f));
		}

		// WEarth eases StageIdF onto the integer stage with Lerp(x, target, f) each frame.
		[Fact]
		public void StatefulEase_FollowsTheCurveAndReachesTargetAtDuration()
		{
			float x = 0f, time = 0f, dt = 1f / 60f;
			for (int i = 0; i < 30; i++)
			{
				time += dt;
				// After 30 steps of 1/60 s, time is 0.5, and the stacked per-frame lerps must
				// match PowerInOut at 0.5 to four decimals.
				x = Mathf.Lerp(x, 1f, Easing.StatefulPowerInOut(time, dt, 1f, 2f));
			}
			Assert.Equal(Easing.PowerInOut(0f, 1f, 2f, time), x, 4);

			Assert.Equal(1f, Easing.StatefulPowerIn(1f, dt));
			// At or past its duration (0.5 here, 3 past 0.5 next) the factor is 1, so the lerp
			// snaps; a negative time gives 0.
			Assert.Equal(1f, Easing.StatefulPowerOut(0.5f, dt, 0.5f, 4f));
			Assert.Equal(1f, Easing.StatefulPowerInOut(3f, dt, 0.5f, 3f));
			Assert.Equal(0f, Easing.StatefulPowerIn(-0.4f, dt, strength: 6));
		}

		// SchedDamageBased passes the first ineligible enemy index as max.
		[Fact]
		public void SelectRandom_NeverReturnsMax()
		{
			int[] items = { 0, 1, 2, 3 };
			bool sawMin = false, sawLast = false;
			for (int i = 0; i < 1000; i++)
			{
				// Max is exclusive: bounds 1 and 3 allow only items 1 and 2, and 1000 draws make
				// seeing both near certain.
				int item = items.SelectRandom(1, 3);
				Assert.InRange(item, 1, 2);
				sawMin |= item == 1;
				sawLast |= item == 2;
			}
			Assert.True(sawMin && sawLast);
		}

		// GameActions pans the globe with SoftClamp(delta, 0, maxStage, 50).
		[Fact]
		public void SoftClamp_OvershootsLessThanOneOverSoftnessAndComesBack()
		{
			float value = 2.9f;
			for (int i = 0; i < 100; i++)
			{
				// Pushing 0.05 past max 3 each call must overshoot, yet never exceed 3 + 1/50.
				value = value.SoftClamp(0.05f, 0f, 3f, 50f);
				Assert.InRange(value, 2.9f, 3f + 1f / 50f);
			}
			Assert.True(value > 3f);

			for (int i = 0; i < 200; i++)
			{
				value = value.SoftClamp(-0.05f, 0f, 3f, 50f);
			}
			Assert.InRange(value, -1f / 50f, 0f);

			// Well inside the range the delta applies unchanged: 1.25 + 0.25 = 1.5.
			Assert.Equal(1.5f, 1.25f.SoftClamp(0.25f, 0f, 3f, 50f));
		}
	}
}
