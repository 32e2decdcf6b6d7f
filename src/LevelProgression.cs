/*
 * Drives a level's scripted stages from elapsed time and kill fractions, counting only once
 * EntityManager.EveryoneIsAngry is set. Start counts the enemies placed in the scene and those
 * that waves will spawn. Each frame, Update checks every untriggered stage against its conditions.
 * TriggerStage records the stage's start time, wakes zones and enemies, and starts one coroutine
 * per wave. StartWinRoutine, called by the level exit, cycles the camera through the configured
 * viewpoints. A static Instance serves EnemiesRemaining.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelProgression : MonoBehaviour
{
	[Serializable]
	public class ProgressStage
	{
		public string       stageName        = string.Empty;
		public EnemyTriggerZone[] zones;
		public Enemy[]      enemies;

		/// <summary>
		/// Conditions set to -1 are off, because each one is checked only when greater than zero.
		/// </summary>
		public float        time             = -1.0f;

		/// <summary>
		/// Fraction from 0 to 1, compared against killsP. With 20 enemies in total, 0.5 triggers at
		/// the 10th kill.
		/// </summary>
		public float        kills            = -1.0f;
		public float        nonWaveKills     = -1.0f;

		public bool         hasTriggered     = false;

		/// <summary>
		/// Must match the stageName of another stage. That stage's trigger time plus timeAfterStage
		/// then decides when this one fires.
		/// </summary>
		public string       triggerAfterStage = string.Empty;
		public float        timeAfterStage   = -1.0f;

		public Wave[]       waves;
	}

	[Serializable]
	public class Wave
	{
		public Transform[] spawnPoints;
		/// <summary>
		/// Enemies spawned one per frame, cycling through spawnPoints in order.
		/// </summary>
		public int         numEnemies;
		public Enemy.EnemyInstanceSettings enemySettings;
	}

	public static LevelProgression Instance = null;

	/// <summary>
	/// Total minus kills. Returns 0 when no LevelProgression exists.
	/// </summary>
	public static int EnemiesRemaining
	{
		get
		{
            if (Instance) {
                return Instance.totalEnemies - CharacterManager.EnemiesKilled;
            }
            else {
                return 0;
            }
		}
	}


	public ProgressStage[]	stages;
	public Transform[] levelCompleteCameraPositions;

	public float			time			= 0.0f;
	public float			killsP          = 0.0f;
	public float            killsNonWaveP   = 0.0f;

	/// <summary>
	/// Enemies placed in the scene plus all wave enemies. totalEnemiesNonWave counts only the
	/// placed ones.
	/// </summary>
	public int				totalEnemies	= 0;
	public int              totalEnemiesNonWave = 0;
	/// <summary>
	/// Reciprocals are cached so Update can multiply instead of divide.
	/// </summary>
	private float			totalEnemiesRecip = 1.0f;
    private float           totalEnemiesNonWaveRecip = 1.0f;

	public Dictionary<string, float> StageTimes = new Dictionary<string, float>(10);


	void Awake()
	{
		Instance = this;
	}

	void OnEnable()
	{
		Instance = this;
	}

	void Start()
	{
		totalEnemies = 0;

		// Counts every Enemy present when the scene starts. Wave enemies are added below.
		Enemy[] levelEnemies = FindObjectsOfType<Enemy>();

		totalEnemies += levelEnemies.Length;

        totalEnemiesNonWave = totalEnemies;

		int numStages = stages.Length;

		for(int stageIndex = 0; stageIndex < numStages; ++stageIndex)
		{
			ProgressStage stage = stages[stageIndex];

			if(!string.IsNullOrEmpty(stage.stageName))
				StageTimes[stage.stageName] = float.PositiveInfinity;

			if(stage.waves != null)
			{
				int numWaves = stage.waves.Length;
				// For example, 12 placed enemies plus waves of 5 and 3 give totalEnemies 20 and
				// totalEnemiesNonWave 12.
				for(int waveIndex = 0; waveIndex < numWaves; ++waveIndex)
					totalEnemies += stage.waves[waveIndex].numEnemies;
			}
		}

		totalEnemiesRecip = 1.0f / totalEnemies;
        totalEnemiesNonWaveRecip = 1.0f / totalEnemiesNonWave;
	}

	public bool AreAllEnemiesDead()
	{
		return killsP >= 1.0f;
	}


	void Update()
	{
		// Neither the clock nor the kill fractions advance until everyone is angry, so stage times
		// count from that moment.
		if(!EntityManager.EveryoneIsAngry)
			return;

		time += Time.deltaTime;

		killsP = CharacterManager.EnemiesKilled * totalEnemiesRecip;
        // All kills, including wave kills, are divided by the placed count. With 12 placed enemies
        // and 15 kills, this gives 1.25, so it can exceed 1.
        killsNonWaveP = CharacterManager.EnemiesKilled * totalEnemiesNonWaveRecip;

		int numStages = stages.Length;

		for(int stageIndex = 0; stageIndex < numStages; ++stageIndex)
		{
			ProgressStage stage = stages[stageIndex];

			if(!stage.hasTriggered)
			{
				// Only the first satisfied condition matters. Every untriggered stage is checked
				// each frame, so several stages can fire in the same frame.
				if(stage.time > 0.0f && stage.time <= time)
					TriggerStage(stage);
                else if (stage.kills > 0.0f && stage.kills <= killsP)
                    TriggerStage(stage);
                else if (stage.nonWaveKills > 0.0f && stage.nonWaveKills <= killsNonWaveP)
                    TriggerStage(stage);
				else if(!string.IsNullOrEmpty(stage.triggerAfterStage) && stage.timeAfterStage > 0.0f && stage.timeAfterStage <= time - StageTimes[stage.triggerAfterStage])
					TriggerStage(stage);
			}
		}
	}

	void TriggerStage(ProgressStage stage)
	{
		// Checks the flag again, so a stage fires at most once.
		if(!stage.hasTriggered)
		{
			stage.hasTriggered = true;

			// Records the time before acting, so stages waiting on this one count from this frame.
			if(!string.IsNullOrEmpty(stage.stageName))
				StageTimes[stage.stageName] = time;

			if(stage.zones != null)
			{
				int numZones = stage.zones.Length;

				for(int zoneIndex = 0; zoneIndex < numZones; ++zoneIndex)
					if(stage.zones[zoneIndex] != null)
						stage.zones[zoneIndex].Trigger();
			}

			if(stage.enemies != null)
			{
				int numEnemies = stage.enemies.Length;

				for(int enemyIndex = 0; enemyIndex < numEnemies; ++enemyIndex)
					stage.enemies[enemyIndex].StartCombat(0.3f);
			}

			if(stage.waves != null)
			{
				int numWaves = stage.waves.Length;

				for(int waveIndex = 0; waveIndex < numWaves; ++waveIndex)
					SpawnWave(stage.waves[waveIndex]);
			}
		}
	}

	void SpawnWave(Wave wave)
	{
		StartCoroutine(SpawnWaveRoutine(wave));
	}

	IEnumerator SpawnWaveRoutine(Wave wave)
	{
		int numEnemies = wave.numEnemies;
		int spawnIndex = 0, numSpawnPoints = wave.spawnPoints.Length;

		for(int iE = 0; iE < numEnemies; ++iE)
		{
			// The static spawn settings are set again before each spawn, because other spawners
			// such as SpawnArea share them between frames.
			Enemy.readFromInstanceSettings = true;
			Enemy.instanceSettings = wave.enemySettings;
			EntityManager.SpawnEnemy(wave.spawnPoints[spawnIndex]);
			// Round robin over the points: 5 enemies on 3 points use 0, 1, 2, 0, 1. A wave with
			// enemies needs at least one spawn point.
			spawnIndex = (spawnIndex + 1) % numSpawnPoints;

			yield return null;
		}
	}

	public void StartWinRoutine()
	{
		StartCoroutine(WinRoutine());
	}

	IEnumerator WinRoutine()
	{
		CameraManager.SeparateCameraFromPlayer();
		TimeScaleManager.SetTimeScale(1.0f, 0.0f);

		float cameraTime = 5.0f;
		int cameraIndex = 0;
		int numCameraPositions = levelCompleteCameraPositions.Length;

		// Moves to the next viewpoint every 5 seconds of scaled time, wrapping to the first, for
		// as long as this component stays enabled.
		while(enabled)
		{
			CameraManager.SetCameraPosition(levelCompleteCameraPositions[cameraIndex]);
			++cameraIndex;
			if(cameraIndex >= numCameraPositions)
				cameraIndex = 0;

			float t = cameraTime;
			while(t > 0)
			{
				t -= Time.deltaTime;
				yield return null;
			}
		}
	}
}
