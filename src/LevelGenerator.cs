/*
 * Builds the level at scene start by placing corner, wall and centre prefabs on anchor transforms,
 * then records the pick for each slot in PlayerPrefs so that a level with a stored mission type
 * can be rebuilt from those keys. Levels 1 and 2 use fixed tutorial prefabs. Later levels either
 * replay the stored layout or roll a new one, with a mission type that differs from the previous
 * level's. After that it sets zombie counts on the GameController, applies the weather kept in
 * PlayerPrefs, and moves the player to the first child of the chosen spawn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelGenerator : MonoBehaviour {

	public int level = 1;

	/// <summary>
	/// Saved type keys hold indices into typeContainer, not enum values, so the order of that array
	/// decides which mission a stored number means.
	/// </summary>
	public enum Type {KillAll, TakePos, DestroyTarget, RepairVeh}

	public Type[] typeContainer;

	public Type gameType;

	public GameController gController;

	public MeshRenderer[] grounds;
	public Material snowMaterial;
	public GameObject snowFx;
	public GameObject rainFx;
	public Light directionalLight;

	/// <summary>
	/// The spawn object whose first child gives the player's start pose at the end of Awake.
	/// </summary>
	GameObject spawn;
	/// <summary>
	/// spawnInst lets only one wall slot become the spawn. spawnMission stops further mission
	/// objects once it is set.
	/// </summary>
	bool spawnInst;
	bool spawnMission;

	float angleRotate;

	public Transform[] anglePos;
	public Transform[] wallPos;
	public Transform[] centerPos;

	public GameObject[] anglePrefab;

	public GameObject[] wallPrefab;
	public GameObject[] centerPrefab;

	public GameObject[] spawns;

	public GameObject[] missionPosition;
	public GameObject[] missionTarget;
	public GameObject[] missionVeh;

	public GameObject[] tutorials;

	void Awake () {
		// Defaults to level 1 when no level has been saved.
		level = PlayerPrefs.GetInt ("Level", 1);

		switch (level) {
		case (1):
			gController.leftBornZombies = 3;
			gameType = Type.KillAll;
			spawn = Instantiate (tutorials [0], tutorials [0].transform.position, tutorials [0].transform.rotation, transform);
			break;	
		case (2):
			gController.leftBornZombies = 999;
			gameType = Type.TakePos;
			spawn = Instantiate (tutorials [1], tutorials [1].transform.position, tutorials [1].transform.rotation, transform);
			// Stores a type index for level 2 so the roll for level 3 has a previous type to
			// avoid.
			PlayerPrefs.SetInt ("gt_l_" + level, 2);
			break;
		default:
			// A stored type index means this level was rolled before, so every slot is rebuilt
			// from its saved index.
			if (PlayerPrefs.GetInt ("gt_l_" + level, -1) > -1) {
				gameType = typeContainer [PlayerPrefs.GetInt ("gt_l_" + level, -1)];

				for (int i = 0; i < anglePos.Length; i++) {
					Instantiate (anglePrefab [PlayerPrefs.GetInt ("ang_" + i)], anglePos [i].transform.position, anglePos [i].transform.rotation, transform);
				}

				for (int i = 0; i < wallPos.Length; i++) {
					if (!spawnInst) {
						// The saved spawn slot gets the saved spawn prefab. Every other wall slot
						// uses its "wal_" index.
						if (PlayerPrefs.GetInt ("spawn_pos") == i) {
							spawn = Instantiate (spawns [PlayerPrefs.GetInt ("spawn_id")], wallPos [i].transform.position, wallPos [i].transform.rotation, transform);
							spawnInst = true;
						} else {
							Instantiate (wallPrefab [PlayerPrefs.GetInt ("wal_" + i)], wallPos [i].transform.position, wallPos [i].transform.rotation, transform);
						}
					} else {
						Instantiate (wallPrefab [PlayerPrefs.GetInt ("wal_" + i)], wallPos [i].transform.position, wallPos [i].transform.rotation, transform);
					}
				}

				for (int i = 0; i < centerPos.Length; i++) {
					if (gameType == Type.KillAll) {
						Instantiate (centerPrefab [PlayerPrefs.GetInt ("cen_" + i)], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
					} else {
						if (!spawnMission) {
							// gController.targets counts the targets placed so far, and each saved
							// "mis_pos_"+n is matched in slot order. For example, with
							// mis_pos_0=1, mis_pos_1=4 and mis_count=2, slot 1 places target 0 and
							// slot 4 places target 1. Since targets then equals mis_count, the
							// remaining slots get centre props.
							if (PlayerPrefs.GetInt ("mis_pos_" + gController.targets) == i) {
								switch (gameType) {
								case (Type.DestroyTarget):
									Instantiate (missionTarget [PlayerPrefs.GetInt ("mis_" + gController.targets)], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
									gController.targets++;
									if (PlayerPrefs.GetInt ("mis_count") == gController.targets) {
										spawnMission = true;
									}
									break;
								case (Type.RepairVeh):
									Instantiate (missionVeh [PlayerPrefs.GetInt ("mis_" + gController.targets)], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
									// A vehicle mission sets the target count to 3, whatever was
									// saved.
									gController.targets = 3;
									spawnMission = true;
									break;
								case (Type.TakePos):
									Instantiate (missionPosition [PlayerPrefs.GetInt ("mis_" + gController.targets)], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
									spawnMission = true;
									break;
								}
							} else {
								Instantiate (centerPrefab [PlayerPrefs.GetInt ("cen_" + i)], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
							}
						} else {
							Instantiate (centerPrefab [PlayerPrefs.GetInt ("cen_" + i)], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
						}
					}
				}
			} else {
				// A freshly rolled level resets the "LD" count and moves the "Weater" countdown
				// down by one.
				PlayerPrefs.SetInt ("LD", 0);
				PlayerPrefs.SetInt ("Weater", PlayerPrefs.GetInt ("Weater", 7) - 1);

				// Picks a random mission type until it differs from the previous level's stored
				// type. The index of the type kept is saved for this level, also when the KillAll
				// default already differs and the loop never runs, so a replay rebuilds the layout.
				PlayerPrefs.SetInt ("gt_l_" + level, System.Array.IndexOf (typeContainer, gameType));
				while (gameType == (typeContainer [PlayerPrefs.GetInt ("gt_l_" + (level-1))])) {
					int rType = Random.Range (0, typeContainer.Length);
					gameType = typeContainer [rType];
					PlayerPrefs.SetInt ("gt_l_" + level, rType);
				}

				int iR = 0;
				for (int i = 0; i < anglePos.Length; i++) {
					iR = Random.Range (0, anglePrefab.Length);
					Instantiate (anglePrefab [iR], anglePos [i].transform.position, anglePos [i].transform.rotation, transform);
					PlayerPrefs.SetInt ("ang_" + i, iR);
				}

				for (int i = 0; i < wallPos.Length; i++) {
					if (!spawnInst) {
						// For n wall slots, each slot becomes the spawn with chance 2/n. The last
						// slot is forced if none has been chosen yet, so exactly one spawn is
						// made. For example, with 8 slots each slot has a 1 in 4 chance.
						if (Random.Range (0, wallPos.Length) < 2 || i == wallPos.Length - 1) {
							iR = Random.Range (0, spawns.Length);
							spawn = Instantiate (spawns [iR], wallPos [i].transform.position, wallPos [i].transform.rotation, transform);
							spawnInst = true;
							PlayerPrefs.SetInt ("spawn_pos", i);
							PlayerPrefs.SetInt ("spawn_id", iR);
						} else {
							iR = Random.Range (0, wallPrefab.Length);
							Instantiate (wallPrefab [iR], wallPos [i].transform.position, wallPos [i].transform.rotation, transform);
							PlayerPrefs.SetInt ("wal_" + i, iR);
						}
					} else {
						iR = Random.Range (0, wallPrefab.Length);
						Instantiate (wallPrefab [iR], wallPos [i].transform.position, wallPos [i].transform.rotation, transform);
						PlayerPrefs.SetInt ("wal_" + i, iR);
					}
				}

				for (int i = 0; i < centerPos.Length; i++) {
					if (gameType == Type.KillAll) {
						iR = Random.Range (0, centerPrefab.Length);
						Instantiate (centerPrefab [iR], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
						PlayerPrefs.SetInt ("cen_" + i, iR);					
					} else {
						if (!spawnMission) {
							// The same 2/n rule applies to centre slots. DestroyTarget never sets
							// spawnMission, so every hit adds another target, and the last slot
							// always holds one.
							if (Random.Range (0, centerPos.Length) < 2 || i == centerPos.Length - 1) {
								switch (gameType) {
								case (Type.DestroyTarget):
									iR = Random.Range (0, missionTarget.Length);
									Instantiate (missionTarget [iR], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
									PlayerPrefs.SetInt ("mis_pos_" + gController.targets, i);
									PlayerPrefs.SetInt ("mis_" + gController.targets, iR);
									gController.targets++;
									break;
								case (Type.RepairVeh):
									iR = Random.Range (0, missionVeh.Length);
									Instantiate (missionVeh [iR], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
									spawnMission = true;
									// Vehicle and position missions place a single object, so they
									// are stored under index 0.
									PlayerPrefs.SetInt ("mis_pos_" + 0, i);
									PlayerPrefs.SetInt ("mis_" + 0, iR);
									gController.targets = 3;
									break;
								case (Type.TakePos):
									iR = Random.Range (0, missionPosition.Length);
									Instantiate (missionPosition [iR], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
									spawnMission = true;
									PlayerPrefs.SetInt ("mis_pos_" + 0, i);
									PlayerPrefs.SetInt ("mis_" + 0, iR);
									break;
								}							
							} else {
								iR = Random.Range (0, centerPrefab.Length);
								Instantiate (centerPrefab [iR], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
								PlayerPrefs.SetInt ("cen_" + i, iR);
							}
						} else {
							iR = Random.Range (0, centerPrefab.Length);
							Instantiate (centerPrefab [iR], centerPos [i].transform.position, centerPos [i].transform.rotation, transform);
							PlayerPrefs.SetInt ("cen_" + i, iR);
						}
					}
				}

				if (gameType == Type.DestroyTarget) {
					// Saves how many targets were placed so that a replay knows when to stop
					// placing them.
					PlayerPrefs.SetInt ("mis_count", gController.targets);
				}
			}
			break;
		}

		// From level 3 on, KillAll spawns the level number of zombies clamped to 10 to 80. For
		// example, level 5 gives 10 and level 25 gives 25. Other missions get 999.
		if (level > 2) {
			if (gameType == Type.KillAll) {
				gController.leftBornZombies = Mathf.Clamp (level, 10, 80);	
			} else {
				gController.leftBornZombies = 999;
			}
		}

		// Batches only the children already instantiated above.
		StaticBatchingUtility.Combine (this.gameObject);

		// When the countdown reaches 0 it restarts at 9 and advances "We" through 0, 1, 2 and back
		// to 0. For example, We=2 becomes 3 and then wraps to 0.
		if (PlayerPrefs.GetInt ("Weater", 7) == 0) {
			PlayerPrefs.SetInt ("Weater", 9);
			PlayerPrefs.SetInt ("We", PlayerPrefs.GetInt ("We") + 1);
			if (PlayerPrefs.GetInt ("We") > 2) {
				PlayerPrefs.SetInt ("We", 0);
			}
		}

		// Case 0 is clear weather. Case 1 is rain with dimmed light and lightning. Case 2 swaps
		// every ground to snow.
		switch (PlayerPrefs.GetInt ("We")) {
		case (0):
			break;
		case (1):
			directionalLight.intensity = 0.2f;
			rainFx.SetActive(true);
			StartCoroutine (Storm ());
			break;
		case (2):
			for (int i = 0; i < grounds.Length; i++) {
				grounds [i].material = snowMaterial;
			}
			snowFx.SetActive (true);
			break;
		}

		// Rotates the whole layout. This happens before the player is placed, so the spawn child's
		// world pose already includes the rotation.
		transform.eulerAngles = new Vector3(0,-22.5f,0);

		gController.player.transform.position = spawn.transform.GetChild(0).transform.position;
		gController.player.transform.rotation = spawn.transform.GetChild (0).transform.rotation;

		// Integer division keeps 3 + level/10 below 10 until level 70, so lower levels get 10.
		// Level 150 gives 18, and level 170 or higher gives 20.
		gController.canZombies = Mathf.Clamp (3 + (level / 10), 10, 20);
		// Each death on the day ("LD") takes a slot off, down to one, so the zombies still come.
		gController.canZombies = System.Math.Max (gController.canZombies - PlayerPrefs.GetInt ("LD"), 1);
	}

	/// <summary>
	/// Waits 5 to 10 seconds, then makes 2 or 3 flashes, since the integer Range excludes its
	/// maximum. Each flash ramps the light up to 1.5 and back down to the rain level of 0.2, at a
	/// random 8 to 12 units per second. It then starts a new Storm and ends, so the cycle repeats.
	/// </summary>
	IEnumerator Storm(){
		yield return new WaitForSeconds (UnityEngine.Random.Range (5f,10f));
		int flashes = UnityEngine.Random.Range (2, 4);
		for(int i = 0; i < flashes; i++) {
			float flashSpeed = UnityEngine.Random.Range (8f,12f);
			while (directionalLight.intensity < 1.5f) {
				directionalLight.intensity = Mathf.MoveTowards (directionalLight.intensity, 1.5f, Time.deltaTime * flashSpeed);
				yield return null;
			}
			flashSpeed = UnityEngine.Random.Range (8f,12f);
			while (directionalLight.intensity > 0.2f) {
				directionalLight.intensity = Mathf.MoveTowards (directionalLight.intensity, 0.2f, Time.deltaTime * flashSpeed);
				yield return null;
			}
		}
		StartCoroutine (Storm ());
	}
}
