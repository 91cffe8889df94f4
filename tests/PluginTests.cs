using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrouchAndCrawlSprint.Tests;

public class PluginTests {
    const float Tolerance = 0.0001f;

    // The loader creates the plugin and calls its private Awake once for the whole run.
    static readonly string LoadOutput = Load();

    readonly PlayerController player = new PlayerController();
    readonly PlayerAvatar avatar = new PlayerAvatar();

    /// <summary>
    /// Sends console output to a buffer while Awake runs, so the load message can be checked later,
    /// then puts the console writer back.
    /// </summary>
    static string Load() {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        var plugin = new CrouchAndCrawlSprint();
        typeof(CrouchAndCrawlSprint).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);
        Console.SetOut(console);
        return output.ToString();
    }

    public PluginTests() {
        _ = LoadOutput;
        CrawlState.IsCrawling = false;
        CrawlState.AttemptToSprint = false;
        CrawlState.SprintLock = false;
        CrawlState.StaminaOverride = -1f;
        CrawlState.DefaultSpeed.Clear();
        CrouchAndCrawlSprint.ToggleMode.Value = true;
        // This also empties the previous held set on the next SetKeys, so a key held in a test's
        // first frame counts as a new press even if the last test ended holding it.
        Input.SetKeys(Array.Empty<KeyCode>());
    }

    // One frame as the game runs it, with these keys held.
    void Frame(params KeyCode[] keys) {
        Input.SetKeys(keys);
        player.Update();
        player.FixedUpdate();
        avatar.CrouchRestUpgrade();
    }

    [Fact]
    public void AwakeBindsTheOptionsPatchesAndLogs() {
        Assert.Equal(KeyCode.LeftAlt, CrouchAndCrawlSprint.CrawlKey.Value);
        Assert.True(CrouchAndCrawlSprint.ToggleMode.Value);
        Assert.Equal(1.6f, CrouchAndCrawlSprint.SprintSpeedAndStaminaScaler.Value);
        Assert.Equal(3, Harmony.GetAllPatchedMethods().Count());
        Assert.Contains("Plugin CrouchAndCrawlSprint v1.0.1 loaded successfully", LoadOutput);
    }

    [Fact]
    public void ToggleModeFlipsCrawlingOnEachPressAndCrawlsEveryFrame() {
        Frame(KeyCode.LeftAlt);
        Assert.True(CrawlState.IsCrawling);
        Frame(KeyCode.LeftAlt);
        Frame();
        Assert.True(CrawlState.IsCrawling);
        // Exactly 0.2, not 0.18, shows SetCrawl ran after Update's 0.02 decrement in this empty
        // frame, so crawling persists without the key.
        Assert.Equal(0.2f, player.crawlTimer);
        Frame(KeyCode.LeftAlt);
        Assert.False(CrawlState.IsCrawling);
    }

    [Fact]
    public void HoldModeCrawlsOnlyWhileTheKeyIsHeld() {
        CrouchAndCrawlSprint.ToggleMode.Value = false;
        Frame(KeyCode.LeftAlt);
        Frame(KeyCode.LeftAlt);
        Assert.True(CrawlState.IsCrawling);
        Frame();
        Assert.False(CrawlState.IsCrawling);
    }

    [Fact]
    public void SprintingInACrouchBoostsSpeedAndDrainsStaminaThenRestoresSpeed() {
        Frame(KeyCode.LeftControl, KeyCode.W, KeyCode.LeftShift);
        Assert.Equal(6f / 1.6f, player.CrouchSpeed, Tolerance);
        // The drain is 10 x 1.6 / 1.6 per second; the original FixedUpdate's regeneration is overwritten.
        Assert.Equal(40f - 10f * 0.02f, player.EnergyCurrent, Tolerance);
        Frame(KeyCode.LeftControl, KeyCode.W);
        Assert.Equal(1f, player.CrouchSpeed);
        Frame(KeyCode.LeftControl, KeyCode.W, KeyCode.LeftShift);
        // Shift is still held but the crouch key is released, and the boosted speed from the frame
        // before must go back to the default 1.
        Frame(KeyCode.W, KeyCode.LeftShift);
        Assert.Equal(1f, player.CrouchSpeed);
    }

    [Fact]
    public void MovementIsTheMovingFieldOrADirectionalInputAboveOneTenth() {
        Frame(KeyCode.LeftAlt, KeyCode.LeftShift);
        Assert.Equal(1f, player.CrouchSpeed);
        // Sets the direction by hand and runs only FixedUpdate, so moving stays false and only the
        // input size decides; 0.09 is below the one-tenth bar and 0.11 above it.
        player.InputDirection = new Vector3(0.09f, 0f, 0f);
        player.FixedUpdate();
        Assert.Equal(1f, player.CrouchSpeed);
        player.InputDirection = new Vector3(0.11f, 0f, 0f);
        player.FixedUpdate();
        Assert.False(player.moving);
        Assert.Equal(6f / 1.6f, player.CrouchSpeed, Tolerance);
    }

    [Fact]
    public void StaminaAtZeroLocksSprintUntilReleasedAndSwitchesToggleSprintOff() {
        player.EnergyCurrent = 0.1f;
        player.toggleSprint = true;
        // Draining 0.2 from 0.1 would go below zero; the result is held at 0 and toggle sprint is
        // switched off.
        Frame(KeyCode.LeftControl, KeyCode.W, KeyCode.LeftShift);
        Assert.Equal(0f, player.EnergyCurrent);
        Assert.False(player.toggleSprint);
        Frame(KeyCode.LeftControl, KeyCode.W, KeyCode.LeftShift);
        Assert.Equal(0f, player.EnergyCurrent);
        Assert.Equal(1f, player.CrouchSpeed);
        Frame(KeyCode.LeftControl, KeyCode.W);
        Assert.Equal(5f * 0.02f, player.EnergyCurrent, Tolerance);
        Frame(KeyCode.LeftControl, KeyCode.W, KeyCode.LeftShift);
        Assert.Equal(6f / 1.6f, player.CrouchSpeed, Tolerance);
    }

    [Fact]
    public void ToggleSprintCountsAsHoldingSprint() {
        player.toggleSprint = true;
        Frame(KeyCode.LeftControl, KeyCode.W);
        Assert.Equal(6f / 1.6f, player.CrouchSpeed, Tolerance);
    }

    [Fact]
    public void CrouchRestIsSkippedOnlyWhileSprintingInACrouch() {
        Frame(KeyCode.LeftControl, KeyCode.W);
        Assert.True(avatar.upgradeCrouchRestActive);
        Frame(KeyCode.LeftControl, KeyCode.W, KeyCode.LeftShift);
        // The field was true from the frame before, so this needs it set false in a crouching
        // sprint, not only the upgrade call skipped.
        Assert.False(avatar.upgradeCrouchRestActive);
    }
}
