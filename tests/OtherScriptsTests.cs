/*
 * Drives a fresh DemoScene with Play, since xUnit builds one instance per test and the scene's
 * constructor resets the engine. It checks the enemy's glint timing and the simple and lookout
 * players' look and walk, read from lights, transforms and velocities.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class OtherScriptsTests
{
	readonly DemoScene scene = new DemoScene();

	[Fact]
	public void EnemyScopeGlintsUpAndDownEvery7To20Seconds()
	{
		Light glint = Engine.objects.First(o => o.name == "SniperEnemy").transform.Find("ScopeLight").light;
		scene.Play("1");
		int frame = 1;
		// Counts frames until the light first shows, capped at 20 s; at 60 frames a second, frame
		// / 60 is the wait in seconds.
		for(; frame < 20 * 60 && glint.intensity == 0.0f; frame++) {
			scene.Play("1");
		}
		Assert.InRange(frame / 60.0f, 7.0f, 20.0f);
		int start = frame;
		for(; glint.intensity < 2.0f && frame < start + 60; frame++) {
			scene.Play("1");
		}
		Assert.InRange(frame - start, 10, 14);
		for(; glint.intensity > 0.0f && frame < start + 120; frame++) {
			scene.Play("1");
		}
		Assert.InRange(frame - start, 22, 28);
	}

	[Fact]
	public void SimpleLookYawsTheBodyAndPitchesTheCamera()
	{
		AssertSimpleLook(scene.simple);
	}

	/// <summary>10 frames of turning: 1 degree a frame each way, the camera 4.4 above the body.</summary>
	void AssertSimpleLook(GameObject player)
	{
		scene.Play("10 TurnX=1 TurnY=-1");
		Transform camera = Read.Camera(player);
		Assert.Equal(10.0f, Read.Yaw(player.transform), 0.01f);
		Assert.Equal(-Mathf.Sin(10.0f * Mathf.Deg2Rad), Read.Facing(camera).y, 0.001f);
		Assert.Equal(4.4f, camera.position.y - player.transform.position.y, 0.001f);
		Assert.True(Screen.lockCursor);
	}

	[Fact]
	public void SimpleWalkGoesFullSpeedInTheFacingFrameAndStopsInTheDeadZone()
	{
		// 90 frames at 1 degree each leave a yaw of 90, so the facing frame differs from the
		// world's, which is why x and z are checked apart.
		scene.Play("90 TurnX=1");
		scene.Play("10 MoveX=-0.35");
		Assert.Equal(12.0f, Read.Velocity(scene.simple).x, 0.01f);
		Assert.Equal(0.0f, Read.Velocity(scene.simple).z, 0.01f);
		scene.Play("10 MoveX=-0.25");
		Assert.Equal(0.0f, Read.Velocity(scene.simple).magnitude, 0.01f);
	}

	[Fact]
	public void LookoutLookYawsTheBodyAndPitchesTheCamera()
	{
		AssertSimpleLook(scene.lookout);
	}
}
