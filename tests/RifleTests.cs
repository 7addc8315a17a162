/*
 * Aims, fires and cycles the sniper rifle of a fresh DemoScene through Play. It checks scope and
 * model visibility, field of view, the rifle's place in camera space, the enemies left, blood
 * clones, sounds and the bolt. Each Play continues from the state the previous one left, so the
 * order of commands in a test matters.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RifleTests
{
	readonly DemoScene scene = new DemoScene();

	/// <summary>
	/// A destroyed enemy drops out of Engine.objects at the end of its frame, so the count is read
	/// after Play returns.
	/// </summary>
	int Enemies => Engine.objects.Count(o => o.GetComponent<SniperEnemy>());

	GameObject[] BloodEffects => Engine.objects.Where(o => o.name == "BloodEffect(Clone)").ToArray();

	float BoltZ => scene.Part(scene.sniper, "Rifle", "model", "bolt").localPosition.z;

	[Fact]
	public void AimBlendsThenScopesPastHalfTheBlendAndReturnsToAim()
	{
		// Aim takes half its 0.5 s blend before the scope starts its own; only then is it shown.
		scene.Play("40 Aim=1");
		Assert.False(Read.Shown(scene, "Rifle", "scope"));
		scene.Play("10 Aim=1");
		Assert.True(Read.Shown(scene, "Rifle", "scope"));
		Assert.False(Read.Shown(scene, "Rifle", "model"));
		scene.Play("60 Aim=1");
		Assert.Equal(10.0f, Read.Camera(scene.sniper).GetComponent<Camera>().fieldOfView, 0.1f);

		// Turning is slowed to 0.04 and glides on after the input.
		scene.Play("1 Aim=1 TurnX=10");
		scene.Play("1 Aim=1");
		float yaw = Read.Yaw(scene.sniper.transform);
		scene.Play("30 Aim=1");
		Assert.InRange(yaw, 0.1f, 2.1f);
		Assert.True(Read.Yaw(scene.sniper.transform) > yaw + 0.1f);

		scene.Play("40");
		Assert.False(Read.Shown(scene, "Rifle", "scope"));
		Assert.True(Read.Shown(scene, "Rifle", "model"));
		Assert.Equal(1.7f, scene.RifleInCamera().z, 0.05f);
	}

	[Fact]
	public void LevelGeometryBetweenCameraAndRifleLowersIt()
	{
		scene.Play("60 MoveY=1");
		scene.Play("60 MoveX=-1");
		scene.Play("10 Aim=1");
		scene.Play("30");
		Assert.True(scene.RifleInCamera().z < 1.2f);

		scene.Play("30 MoveX=1");
		scene.Play("10 Aim=1");
		scene.Play("30");
		Assert.Equal(1.7f, scene.RifleInCamera().z, 0.05f);
	}

	[Fact]
	public void FireHitsTheEnemyAheadWithBloodSoundAndKick()
	{
		scene.Play("60 Aim=1");
		scene.Play("1 Aim=1 Fire=1");
		Assert.Equal(0, Enemies);
		GameObject blood = Assert.Single(BloodEffects);
		// The enemy's body box is 2 wide around z = 40, so its near face, where the shot strikes,
		// lies at z = 39.
		Assert.Equal(39.0f, blood.transform.position.z, 0.01f);
		Assert.Equal(new[] { "GunFire" }, DemoScene.Sounds());

		scene.Play("10 Aim=1");
		Assert.True(Read.Facing(Read.Camera(scene.sniper)).y > 0.05f);
	}

	[Fact]
	public void MissedShotLeavesTheEnemies()
	{
		// A one-frame pitch before aiming turns the shot off the body box: the enemy stays and no
		// blood appears, but the shot is still heard.
		scene.Play("1 TurnY=2");
		scene.Play("60 Aim=1");
		scene.Play("1 Aim=1 Fire=1");
		Assert.Equal(1, Enemies);
		Assert.Empty(BloodEffects);
		Assert.Equal(new[] { "GunFire" }, DemoScene.Sounds());
	}

	[Fact]
	public void BoltFollowsTurnXAfterTheRecoilEjectsAndCloses()
	{
		scene.Play("60 Aim=1");
		scene.Play("1 Aim=1 Fire=1");
		scene.Play("15 Aim=1");
		scene.Play("10 Aim=1 TurnX=2");
		// The bolt rests at z 0.249 and later opens to 0.631, so a value between 0.3 and 0.6 means
		// it is partly drawn back.
		Assert.InRange(BoltZ, 0.3f, 0.6f);

		// A lowered rifle, here in a jump, pauses the cycle.
		scene.Play("5 Aim=1 Vertical=1");
		float boltZ = BoltZ;
		scene.Play("10 Aim=1 Vertical=1 TurnX=2");
		Assert.Equal(boltZ, BoltZ);
		scene.Play("120 Aim=1");

		scene.Play("30 Aim=1 TurnX=2");
		Assert.Equal(0.631f, BoltZ, 0.001f);
		Assert.Contains("BoltOpen", DemoScene.Sounds());
		Assert.Null(scene.bullet.parent);
		float bulletY = scene.bullet.position.y;
		scene.Play("30 Aim=1");
		Assert.True(scene.bullet.position.y < bulletY - 0.5f);

		scene.Play("30 Aim=1 TurnX=-2");
		Assert.Equal(0.249f, BoltZ, 0.001f);
		Assert.Contains("BoltClose", DemoScene.Sounds());
		scene.Play("60 Aim=1");
		Assert.True(Read.Shown(scene, "Rifle", "scope"));
	}

	[Fact]
	public void SoundObjectsLeaveWhenTheirClipEnds()
	{
		scene.Play("60 Aim=1");
		scene.Play("1 Aim=1 Fire=1");
		// GunFire is 44100 samples at 44100 Hz, 1 s long: 55 frames (0.92 s) after the shot its
		// sound object remains, and after 5 more (1 s) it has gone.
		scene.Play("55");
		Assert.Equal(new[] { "GunFire" }, DemoScene.Sounds());
		scene.Play("5");
		Assert.Empty(DemoScene.Sounds());

		// Without an AudioSource only the component goes.
		GameObject silent = new GameObject("Silent");
		silent.AddComponent<KillOnSoundEnd>();
		scene.Play("2");
		Assert.Contains(silent, Engine.objects);
		Assert.Null(silent.GetComponent<KillOnSoundEnd>());
	}
}
