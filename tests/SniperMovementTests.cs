/*
 * Tests for a sniper character's look, walk, crouch, sprint, jump, landing and ledge handling, run
 * by feeding scripted input to a DemoScene. Each Play string is a count followed by axis settings,
 * and successive calls continue from where the scene was left, so the order of calls within a test
 * matters. The assertions read position, velocity, camera pose, field of view and the Rigidbody's
 * kinematic flag.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SniperMovementTests
{
	/// <summary>
	/// xUnit creates a new instance for each test, so every test starts from a fresh scene.
	/// </summary>
	readonly DemoScene scene = new DemoScene();

	Vector3 Feet => scene.sniper.transform.position;

	bool Kinematic => scene.sniper.GetComponent<Rigidbody>().isKinematic;

	/// <summary>Walks sideways to a wall of the level, up to its face, and jumps at it holding
	/// Vertical.</summary>
	void JumpAtWall(string sideways)
	{
		scene.Play(sideways);
		// This runs only after the sideways walk has lined the sniper up, and the jump comes last,
		// with the sniper already at the wall.
		scene.Play("60 MoveX=-1");
		scene.Play("30 MoveX=-1 Vertical=1");
	}

	[Fact]
	public void LookYawsTheBodyPitchesTheCameraWithinLimitsAndFadesUnusedTurns()
	{
		scene.Play("1 TurnX=1 TurnY=-1");
		scene.Play("5");
		Assert.Equal(5.0f, Read.Yaw(scene.sniper.transform), 0.01f);
		// The expected facing y is -sin 5°, about -0.087.
		Assert.Equal(-Mathf.Sin(5.0f * Mathf.Deg2Rad), Read.Facing(Read.Camera(scene.sniper)).y, 0.001f);
		Assert.True(Screen.lockCursor);

		scene.Play("60 TurnY=-3");
		// The expected facing y is -sin 100°, about -0.985.
		Assert.Equal(-Mathf.Sin(100.0f * Mathf.Deg2Rad), Read.Facing(Read.Camera(scene.sniper)).y, 0.001f);

		// 200 degrees in one frame: at most 360 deg/s are used while the rest fades.
		scene.Play("1 TurnX=40");
		scene.Play("60");
		Assert.InRange(Read.Yaw(scene.sniper.transform), 60.0f, 100.0f);
	}

	[Fact]
	public void WalkCrouchSprintAndJump()
	{
		scene.Play("30 MoveX=-1");
		// Walking gives 8 on z, crouching backwards gives -4 and sprinting backwards gives -16.
		Assert.Equal(8.0f, Read.Velocity(scene.sniper).z, 0.01f);
		float bob = 0.0f;
		for(int i = 0; i < 10; i++) {
			scene.Play("3 MoveX=-1");
			// The bob is the largest sideways gap between the camera and the feet over ten
			// samples.
			bob = Math.Max(bob, Math.Abs(Read.Camera(scene.sniper).position.x - Feet.x));
		}
		Assert.True(bob > 0.02f);

		scene.Play("30 MoveX=1 Vertical=-1");
		Assert.Equal(-4.0f, Read.Velocity(scene.sniper).z, 0.01f);
		Assert.Equal(2.0f, Read.Camera(scene.sniper).position.y - Feet.y, 0.15f);
		Assert.Equal(75.0f, Read.Camera(scene.sniper).GetComponent<Camera>().fieldOfView, 0.1f);

		scene.Play("10 MoveX=1 Speed=1");
		scene.Play("30 MoveX=1");
		Assert.Equal(-16.0f, Read.Velocity(scene.sniper).z, 0.01f);
		Assert.True(scene.RifleInCamera().y < -0.9f);

		scene.Play("3 MoveX=1 Vertical=1");
		Assert.True(Feet.y > 0.0f && Read.Velocity(scene.sniper).y > 9.0f);
	}

	[Fact]
	public void SprintIsClearedWhenNotMoving()
	{
		scene.Play("10 MoveX=-1");
		scene.Play("10 MoveX=-1 Speed=1");
		Assert.Equal(16.0f, Read.Velocity(scene.sniper).z, 0.01f);
		// Ten frames with no input drop the sprint, so walking again returns to 8.
		scene.Play("10");
		scene.Play("10 MoveX=-1");
		Assert.Equal(8.0f, Read.Velocity(scene.sniper).z, 0.01f);
	}

	[Fact]
	public void LandingPunchesTheViewDownAndLogsTheSpeed()
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try {
			scene.Play("3 Vertical=1");
			// The loop stops at the first logged text or after 120 frames. If nothing is logged,
			// parsing the empty log throws and the test fails.
			for(int i = 0; i < 120 && log.ToString().Length == 0; i++) {
				scene.Play("1");
			}
		} finally {
			Console.SetOut(console);
		}
		Assert.InRange(float.Parse(log.ToString()), 9.0f, 11.0f);
		Assert.True(Read.Facing(Read.Camera(scene.sniper)).y < -0.001f);
	}

	[Fact]
	public void LedgeGrabHangsThenClimbsOntoTheTop()
	{
		JumpAtWall("60 MoveY=1");
		Assert.True(Kinematic);
		Assert.Equal(8.0f, Read.Camera(scene.sniper).position.y, 0.01f);
		// The expected z is 4.8.
		Assert.Equal(6.0f - 1.2f, Feet.z, 0.01f);

		scene.Play("10");
		Assert.True(Kinematic);
		scene.Play("30 Vertical=1");
		Assert.False(Kinematic);
		Assert.Equal(8.0f, Feet.y, 0.01f);
		Assert.InRange(Feet.z, 6.0f, 10.0f);
	}

	[Fact]
	public void StepIsClimbedAtOnce()
	{
		JumpAtWall("120 MoveY=1");
		Assert.Equal(2.0f, Feet.y, 0.01f);
		Assert.InRange(Feet.z, 6.0f, 10.0f);
	}

	[Fact]
	public void LedgeUnderALowCeilingHangsWithoutClimbingAndDropsOnCrouch()
	{
		JumpAtWall("60 MoveY=-1");
		scene.Play("10");
		scene.Play("30 Vertical=1");
		Assert.True(Kinematic);
		// The sniper hangs with feet at 3.6.
		Assert.Equal(8.0f - 4.4f, Feet.y, 0.01f);

		scene.Play("60 Vertical=-1");
		Assert.False(Kinematic);
		Assert.Equal(0.0f, Feet.y, 0.01f);
	}
}
