using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct WaveData
{
    /// <summary>
    /// Each element describes one swarm; an empty list spawns nothing for this wave.
    /// </summary>
    public List<SwarmSpawnData> SwarmsToSpawn;                          // The list of swarms this wave will spawn.
    public float WaveDownTime;                                          // The delay until next wave.
    /// <summary>
    /// The next wave starts once the live boid count falls to this number, so 0 means full
    /// clearance.
    /// </summary>
    public int WaveClearnaceBoidCount;                                  // The number of boids neccessary to be reached before next wave starts.
}
