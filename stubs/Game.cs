// Stand-in for the game's own classes, which can't be had here: only the members that the plugin
// reads, writes and patches, and that the start calls. The numbers are plain defaults.
using System;
using UnityEngine;

public enum InputKey { Sprint }

public static class SemiFunc {
    public static bool InputHold(InputKey key) => key == InputKey.Sprint && Input.GetKey(KeyCode.LeftShift);
}

public class PlayerController : MonoBehaviour {
    public bool moving;
    public Vector3 InputDirection;
    public float CrouchSpeed = 1f;
    public bool Crouching;
    public bool toggleSprint;
    public float EnergyCurrent = 40f;
    public float crawlTimer;
    public float SprintSpeed = 5f;
    public float SprintSpeedUpgrades = 1f;
    public float EnergySprintDrain = 10f;

    public void Update() {
        float x = (Input.GetKey(KeyCode.D) ? 1f : 0f) - (Input.GetKey(KeyCode.A) ? 1f : 0f);
        float z = (Input.GetKey(KeyCode.W) ? 1f : 0f) - (Input.GetKey(KeyCode.S) ? 1f : 0f);
        InputDirection = new Vector3(x, 0f, z);
        moving = InputDirection.sqrMagnitude > 0f;
        Crouching = Input.GetKey(KeyCode.LeftControl);
        crawlTimer = Math.Max(0f, crawlTimer - Time.fixedDeltaTime);
    }

    // Regenerates stamina a little each tick, up to 40.
    public void FixedUpdate() {
        EnergyCurrent = Math.Min(40f, EnergyCurrent + 5f * Time.fixedDeltaTime);
    }

    // Keeps the player crawling for a short while.
    public void SetCrawl() {
        crawlTimer = 0.2f;
    }
}

public class PlayerAvatar : MonoBehaviour {
    public bool upgradeCrouchRestActive;

    public void CrouchRestUpgrade() {
        upgradeCrouchRestActive = true;
    }
}
