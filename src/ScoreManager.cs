/*
 * Keeps the running score in one instance. On each AddScore it passes the new total to
 * ScoreUpdated when anything subscribes; Reset zeroes the score silently.
 */
using System;
using UnityEngine;

public class ScoreManager : MonoBehaviour
{
    public static ScoreManager instance;
    public static Action<int> ScoreUpdated;

    public int Score { get; private set; }

    void Awake()
    {
        instance = this;
    }

    public void AddScore(int mAdd)
    {
        Score += mAdd;
        if (ScoreUpdated != null)
        {
            ScoreUpdated(Score);
        }
    }

    // Zeroes the score without calling ScoreUpdated.
    public void Reset()
    {
        Score = 0;
    }
}
