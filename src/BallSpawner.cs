/*
 * Draws bingo balls 1 to 75 on a timer. SpawnBall picks at random among the balls not yet marked
 * in GameManager.spawnedBalls. Offline it shows the ball directly; online it hands the ball to
 * PhotonManager. ShowBall marks the ball drawn, shows it and lets AI players react.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws a ball not drawn before every few seconds; online, the master sends it to the whole room.
/// </summary>
public class BallSpawner : MonoBehaviour
{
    public UILabel ballLabel;
    public float spawnInterval = 3f;

    public void StartSpawningBalls()
    {
        // The first draw comes after 1 second, then one every spawnInterval seconds.
        InvokeRepeating("SpawnBall", 1f, spawnInterval);
    }

    void SpawnBall()
    {
        List<int> left = new List<int>();
        // Index i stands for ball i + 1.
        for (int i = 0; i < 75; i++)
            if (!GameManager.instance.spawnedBalls[i])
                left.Add(i + 1);
        if (left.Count == 0)
        {
            CancelInvoke("SpawnBall");
            return;
        }
        int ball = left[Random.Range(0, left.Count)];
        if (GameManager.instance.onlineMultiplayerEnabled)
            PhotonManager.instance.SendBall(ball);
        else
            ShowBall(ball);
    }

    public void ShowBall(int ball)
    {
        GameManager.instance.spawnedBalls[ball - 1] = true;
        // Each letter covers fifteen balls: for ball 31, (31 - 1) / 15 = 2 picks N, so the label
        // reads "N 31".
        ballLabel.text = "BINGO"[(ball - 1) / 15] + " " + ball;
        Debug.Log("Ball " + ballLabel.text);
        // Looping over a copy leaves players free to change while the AIs react.
        foreach (Player p in GameManager.instance.players.ToArray())
            if (p.playerType == PlayerType.AI)
                p.OnBallDrawn(ball);
    }
}
