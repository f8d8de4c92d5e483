/*
 * Counts one player's arrows: OnShoot spends one, ResetRound refills to the stored allowance, and
 * ResetAll changes that allowance and refills.
 */
using UnityEngine;

public class TargetRangePlayer
{
    private int index;
    private int initialNumArrows;

    public TargetRangePlayer(int index, int initialNumArrows)
    {
        this.index = index;
        this.initialNumArrows = initialNumArrows;
        ResetAll(initialNumArrows);
    }

    public int numArrows { get; private set; }

    public void OnShoot()
    {
        --numArrows;

        // The count is not clamped; going below zero is only logged.
        if (numArrows < 0)
            Debug.LogError("Player " + index + ": less than 0 arrows: " + numArrows);
    }

    public void ResetAll(int initialNumArrows)
    {
        this.initialNumArrows = initialNumArrows;
        numArrows = initialNumArrows;
    }

    public void ResetRound()
    {
        numArrows = initialNumArrows;
    }
}
