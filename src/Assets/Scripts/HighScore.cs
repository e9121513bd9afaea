/*
 * A single scoreboard entry with score, Unix-seconds time, name and a self flag. The constructor
 * stamps the current time and sets self.
 */
using UnityEngine;
using System;
using static System.Math;
using static UnityEngine.Mathf;

[System.Serializable]
public struct HighScore {

    public int score;
    public int time;
    public string name;
    public bool self;

    public HighScore(string name, int score) {
        this.score = score;
        this.time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        this.name = name;
        this.self = true;
    }

    /// <summary>
    /// Higher scores come first. On equal scores the later time comes first: for times 100 and 200,
    /// the entry at 200 returns -1.
    /// </summary>
    public static int Compare(HighScore a, HighScore b) {
        if (a.score > b.score) {
            return -1;
        } else if (a.score == b.score) {
            if (a.time > b.time) {
                return -1;
            } else if (a.time == b.time) {
                return 0;
            } else {
                return 1;
            }
        } else {
            return 1;
        }
    }

}
