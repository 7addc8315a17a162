using System;
using UnityEngine;
using Xunit;

// The engine's stand-in holds one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the tests read from the scene.</summary>
static class Read
{
	public static Vector3 Facing(Transform t) => t.rotation * Vector3.forward;

	public static float Yaw(Transform t) => (float)(Math.Atan2(Facing(t).x, Facing(t).z) * 180.0 / Math.PI);

	public static Transform Camera(GameObject player) => player.transform.Find("Camera");

	public static Vector3 Velocity(GameObject player) => player.GetComponent<Rigidbody>().velocity;

	public static bool Shown(DemoScene scene, params string[] path) => scene.Part(scene.sniper, path).gameObject.activeSelf;
}
