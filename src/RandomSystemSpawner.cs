/*
 * Spawns, on the server, a random game system and a stack of game media at this spot, using media
 * found by the games manager. A static pool shared by all spawners maps each eligible medium to a
 * shuffled list of game paths. Spawners remove what they take from it, so an entry is not handed
 * out twice. OnStartClient picks this spawner or an optional replacement, then Load starts Spawn,
 * hides the spawner and marks the pool for rebuilding. Below setting 2 nothing spawns, at 2 only
 * systems, and from 3 games too.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

[SelectionBase]
public class RandomSystemSpawner : NetworkBehaviour {
    public int gameCount;
    public bool system;
    public GameObject connectedScreen;
    public Transform gameSpawner;
    public string forceMedium;
    public GameObject replaceThis;

    /// <summary>
    /// The current medium and its remaining game paths. The list is the pool's own, so taking items
    /// from it also drains the pool entry.
    /// </summary>
    KeyValuePair<string, List<string>> medium;
    int spawnSettings = -1;

    static bool inited = false;
    static Dictionary<string, List<string>> games = new Dictionary<string, List<string>>();
    static List<string> scannedMedia;
    
    static void Init () {
        if (inited) { return; }
        inited = true;

        // Media whose first compatible system prefab carries UGCInfo are skipped. Ordering by new
        // Guids shuffles both the media and each game list.
        scannedMedia = GamesManager.FindScannedMedia().Where(media => SystemDatabase.FindCompatibleSystems(media)[0]?.Prefab?.GetComponent<UGCInfo>() == null).OrderBy(media => Guid.NewGuid()).ToList();
        games.Clear();
        foreach (var media in scannedMedia) {
            games.Add(media, GamesManager.FindGamesOfMedium(media).OrderBy(game => Guid.NewGuid()).Select(game => game.path).ToList());
        }
    }

    /// <summary>
    /// Removes rendering objects in the spawner's hierarchy so none of it shows in play.
    /// </summary>
    void Awake () {
        foreach (var renderer in GetComponentsInChildren<Renderer>()) {
            Destroy(renderer.gameObject);
        }
    }

    public override void OnStartClient () {
        // Only the host spawns; pure clients receive what the server spawns.
        if (isClientOnly) { return; }

        // About one time in three the replacement object is used instead.
        var useReplace = replaceThis != null && UnityEngine.Random.value < 0.333f;

        Init();

        medium = default;
        if (! string.IsNullOrEmpty(forceMedium)) {
            medium = games.Where(medium => medium.Key == forceMedium).FirstOrDefault();
            // A forced medium leaves the pool so other spawners skip it. When it is not in the
            // pool, the replacement is used.
            if (! string.IsNullOrEmpty(medium.Key)) { games.Remove(medium.Key); }
            else { useReplace = true; }
        }

        if (useReplace) { gameObject.SetActive(false); }
        else if (replaceThis != null) { replaceThis.SetActive(false); }

        // Started on another object because this one may have just been deactivated, which would
        // stop its own coroutines.
        PlayerVRSetup.Instance.StartCoroutine(Load());
    }

    IEnumerator Load () {
        if (! gameObject.activeSelf) { yield break;}

        // Read once, and skipped when a saved level will load, which leaves -1 so Spawn does
        // nothing.
        if (spawnSettings == -1 && ! LevelSerializer.WillLoadLevel()) { spawnSettings = Settings.StartSpawn; }

        yield return new WaitForEndOfFrame();

        PlayerVRSetup.Instance.StartCoroutine(Spawn());

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        gameObject.SetActive(false);
        // Clears the flag so the next Init rebuilds the pool.
        inited = false;
    }

    IEnumerator Spawn () {
        // Leaves early when spawning is off, or when the pool is empty unless gameCount is
        // negative or a medium is already set.
        if (spawnSettings < 2 || (games.Count <= 0 && gameCount >= 0 && string.IsNullOrEmpty(medium.Key))) { yield break; }

        // A negative gameCount spawns only a system for the next scanned medium, with no games.
        if (gameCount < 0) {
            if (scannedMedia.Count > 0) {
                var name = scannedMedia.Last();
                scannedMedia.Remove(name);
                medium = new KeyValuePair<string, List<string>>(name, null);
            } else {
                gameObject.SetActive(false);
                yield break;
            }
        } else if (system && string.IsNullOrEmpty(medium.Key)) {
            medium = games.Last();
            games.Remove(medium.Key);
        }

        if (system) {
            var gameSystem = Instantiate(SystemDatabase.FindCompatibleSystems(medium.Key)[0].Prefab).GetComponent<GameSystem>();
            var systemSelectable = gameSystem.GetComponent<Selectable>();
            // The starting game comes from the medium's list, and emptying that list drops the
            // medium from the pool.
            if (gameCount >= 0 && medium.Value.Count > 0) {
                var item = medium.Value.Last();
                medium.Value.Remove(item);
                if (medium.Value.Count <= 0) { games.Remove(medium.Key); }
                gameSystem.SetStartingGame(item);
            }
            if (gameSystem.GetComponent<GenericSystem>()) {
                gameSystem.systemName = medium.Key;
            }
            if (connectedScreen != null && gameSystem.HasAvCableSocket) {
                gameSystem.Screen = connectedScreen;
            }
            gameSystem.transform.position = transform.position;
            // Undoes the prefab's grab rotation so the system takes the spawner's orientation.
            gameSystem.transform.rotation = transform.rotation * Quaternion.Inverse(Quaternion.Euler(systemSelectable.grabRotation));
            NetworkServer.Spawn(gameSystem.gameObject);
        }

        if (spawnSettings < 3) { yield break; }

        yield return new WaitForEndOfFrame();
        if (gameSpawner != null) {
            for (int i = 0; i < gameCount; i++) {
                if (! system && string.IsNullOrEmpty(forceMedium)) {
                    if (games.Count <= 0) { yield break; }
                    // Without a system or a forced medium, each game comes from a randomly chosen
                    // medium.
                    medium = games.OrderBy(entry => Guid.NewGuid()).Last();
                }
                if (medium.Value.Count <= 0) { yield break; }
                var item = medium.Value.Last();
                medium.Value.Remove(item);
                if (medium.Value.Count <= 0) { games.Remove(medium.Key); }
                var game = GamesManager.GetMedium(item);
                var gameSelectable = game.GetComponent<Selectable>();
                // Games stack 0.05 units apart, the third at 0.1 up. Each is tilted by a random
                // angle of up to 25 degrees on each axis.
                game.transform.position = gameSpawner.position + Vector3.up * i * 0.05f;
                game.transform.rotation = Quaternion.Euler(UnityEngine.Random.onUnitSphere * 25f) * gameSpawner.rotation * Quaternion.Inverse(Quaternion.Euler(gameSelectable.grabRotation));
                NetworkServer.Spawn(game.gameObject);
            }
        }
    }
}
