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
		scene.Play("10 TurnX=1 TurnY=-1");
		Transform camera = Read.Camera(scene.simple);
		Assert.Equal(10.0f, Read.Yaw(scene.simple.transform), 0.01f);
		Assert.Equal(-Mathf.Sin(10.0f * Mathf.Deg2Rad), Read.Facing(camera).y, 0.001f);
		Assert.Equal(4.4f, camera.position.y - scene.simple.transform.position.y, 0.001f);
		Assert.True(Screen.lockCursor);
	}

	[Fact]
	public void SimpleWalkGoesFullSpeedInTheFacingFrameAndStopsInTheDeadZone()
	{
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
		scene.Play("10 TurnX=1 TurnY=-1");
		Transform camera = Read.Camera(scene.lookout);
		Assert.Equal(10.0f, Read.Yaw(scene.lookout.transform), 0.01f);
		Assert.Equal(-Mathf.Sin(10.0f * Mathf.Deg2Rad), Read.Facing(camera).y, 0.001f);
		Assert.Equal(4.4f, camera.position.y - scene.lookout.transform.position.y, 0.001f);
	}
}
