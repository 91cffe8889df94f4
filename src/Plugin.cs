/*
 * Lets the player sprint while crouching or crawling. Awake binds three config entries and applies
 * the Harmony patches below. The Update postfix turns the crawl key into CrawlState.IsCrawling and
 * forces crawling. The FixedUpdate prefix replaces CrouchSpeed with a sprint-derived speed and
 * drains EnergyCurrent, and the FixedUpdate postfix writes that drained value back after the
 * game's own FixedUpdate. The CrouchRestUpgrade prefix skips that method while a sprint attempt is
 * active. Apart from DefaultSpeed, CrawlState is static and shared by every PlayerController
 * instance.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CrouchAndCrawlSprint;

[BepInPlugin("QuaroRia.CrouchAndCrawlSprint", "Crouch And Crawl Sprint", "1.0.1")]
public class CrouchAndCrawlSprint : BaseUnityPlugin {
    public static ConfigEntry<KeyCode> CrawlKey;
    public static ConfigEntry<bool> ToggleMode;
    public static ConfigEntry<float> SprintSpeedAndStaminaScaler;

    // ------------------ BEPINEX AWAKE ------------------
    private void Awake() {
        // The entries are static so the patch classes can read them, and the patches read .Value
        // on each call.
        CrawlKey = Config.Bind(
            "Controls",
            "Crawl Key",
            KeyCode.LeftAlt,
            "Key used to crawl"
        );

        ToggleMode = Config.Bind(
            "Controls",
            "Crawl Key Toggle Mode",
            true,
            "If true then toggle crawl key to crawl, if false then hold crawl key to crawl"
        );
        // BepInEx limits the value to 0.4–4. Because FixedUpdate divides by it, the lower bound
        // keeps the divisor away from zero.
        SprintSpeedAndStaminaScaler = Config.Bind(
            "Options",
            "Crouch and crawl sprint speed and stamina scaler",
            1.6f,
            new ConfigDescription("ratio of crawling or crouching sprint speed to stamia usage",
                new AcceptableValueRange<float>(0.4f, 4f)
            )
        );
        Harmony harmony = new Harmony("QuaroRia.CrouchAndCrawlSprint");
        // PatchAll applies every [HarmonyPatch] class in this assembly, which here means the three
        // patch classes below.
        harmony.PatchAll();
        Logger.LogInfo("Plugin CrouchAndCrawlSprint v1.0.1 loaded successfully");
    }
    // ------------------ END BEPINEX AWAKE ------------------
}

// ------------------ STATE ------------------
public static class CrawlState {
    /// <summary>
    /// One flag serves all players. The crawl key sets it by toggling or holding, and FixedUpdate
    /// reads it.
    /// </summary>
    public static bool IsCrawling = false;
    public static bool AttemptToSprint = false;
    /// <summary>
    /// Set when stamina hits zero during a boost. It clears only once sprint is neither held nor
    /// toggled, so the player must let go before boosting again.
    /// </summary>
    public static bool SprintLock = false;

    /// <summary>
    /// Written by the FixedUpdate prefix and applied by its postfix after the game's FixedUpdate
    /// has run.
    /// </summary>
    public static float StaminaOverride = -1f; // -1 means no override

    // Default speeds per player ID
    public static Dictionary<int, float> DefaultSpeed = new Dictionary<int, float>();
}

// ------------------ INPUT / CRAWL ------------------
[HarmonyPatch(typeof(PlayerController), "Update")]
public static class PlayerController_Update_Patch {
    /// <summary>
    /// In toggle mode, GetKeyDown is true only on the press frame, so each press flips the flag
    /// once. In hold mode, the flag simply mirrors the key. Nothing here stops crawling; SetCrawl
    /// just stops being called.
    /// </summary>
    public static void Postfix(PlayerController __instance) {
        KeyCode key = CrouchAndCrawlSprint.CrawlKey.Value;

        if (CrouchAndCrawlSprint.ToggleMode.Value) {
            if (Input.GetKeyDown(key)) CrawlState.IsCrawling = !CrawlState.IsCrawling;
        } else {
            CrawlState.IsCrawling = Input.GetKey(key);
        }

        if (CrawlState.IsCrawling) {
            __instance.SetCrawl();
        }
    }
}

// ------------------ MOVEMENT / SPRINT / STAMINA ------------------
[HarmonyPatch(typeof(PlayerController), "FixedUpdate")]
public static class PlayerController_FixedUpdate_Patch {
    /// <summary>
    /// This is compared with sqrMagnitude, so it equals an input length of 0.1.
    /// </summary>
    const float DirectionalInputThreshold = 0.01f;

    /// <summary>
    /// Reads private game fields by name through Traverse. It counts the player as walking if the
    /// moving flag is set or the input direction is longer than 0.1.
    /// </summary>
    public static bool CheckIfWalking(PlayerController player) {
        Traverse traverse = Traverse.Create(player);

        bool isMoving = traverse.Field<bool>("moving")
            .Value;
        bool hasDirectionalInput = traverse.Field<Vector3>("InputDirection")
            .Value.sqrMagnitude > DirectionalInputThreshold;

        return isMoving || hasDirectionalInput;
    }

    public static void Prefix(PlayerController __instance) {
        Traverse traverse = Traverse.Create(__instance);
        int id = __instance.GetInstanceID();

        // Store default speed once
        if (!CrawlState.DefaultSpeed.ContainsKey(id)) {
            // Recorded on an instance's first tick, before any override. Later ticks restore this
            // value before boosting, so it stays the unboosted speed.
            CrawlState.DefaultSpeed[id] = traverse.Field<float>("CrouchSpeed")
                .Value;
        }

        bool isCrouching = traverse.Field<bool>("Crouching")
            .Value;
        bool isCrawling = CrawlState.IsCrawling;

        // reset overrides
        CrawlState.StaminaOverride = -1f;
        // Both values are cleared every tick, so the postfix and the CrouchRestUpgrade patch act
        // only on this tick's decision.
        CrawlState.AttemptToSprint = false;

        if (isCrouching || isCrawling) {
            bool isToggleSprint = traverse.Field<bool>("toggleSprint")
                .Value;

            bool isWalking = CheckIfWalking(__instance);
            float energyCurrent = traverse.Field<float>("EnergyCurrent")
                .Value;
            float crawlTimer = traverse.Field<float>("crawlTimer")
                .Value;

            // Sprint counts as held if the sprint input is down or the game's own toggleSprint
            // flag is on.
            bool isHoldingSprint = SemiFunc.InputHold(InputKey.Sprint) || isToggleSprint;
            CrawlState.AttemptToSprint = isHoldingSprint && isWalking;

            if (!isHoldingSprint) {
                CrawlState.SprintLock = false; // reset when let go
            }

            // Restoring the default every tick means the boost lasts only while its conditions
            // hold. Without this, the boosted speed would persist after release.
            traverse.Field<float>("CrouchSpeed")
                .Value = CrawlState.DefaultSpeed[id];

            if (CrawlState.AttemptToSprint) {
                if (!CrawlState.SprintLock && energyCurrent > 0f) {
                    // boost speed
                    float sprintSpeed = traverse.Field<float>("SprintSpeed")
                        .Value;
                    float sprintSpeedUpgrades = traverse.Field<float>("SprintSpeedUpgrades")
                        .Value;
                    float mult = sprintSpeed + sprintSpeedUpgrades;

                    float multScaler = CrouchAndCrawlSprint.SprintSpeedAndStaminaScaler.Value;

                    // Example: SprintSpeed 5, upgrades 1 and scaler 1.6 give a crouch speed of 6 /
                    // 1.6 = 3.75. A larger scaler lowers both the speed and the drain.
                    mult /= multScaler;

                    traverse.Field<float>("CrouchSpeed")
                        .Value = mult;

                    // drain stamina
                    float energyDrain = traverse.Field<float>("EnergySprintDrain")
                        .Value;
                    // The default scaler of 1.6 gives a multiplier of 1.0. A scaler of 0.8 doubles
                    // the drain and 3.2 halves it.
                    float drainMult = 1.6f / multScaler;
                    // Drain is scaled per physics step. Example: drain 10, multiplier 1 and a step
                    // of 0.02 remove 0.2 per step.
                    energyCurrent -= (energyDrain * drainMult) * Time.fixedDeltaTime;

                    // Clearing toggleSprint matters because a toggled sprint would keep
                    // isHoldingSprint true forever, and SprintLock could then never reset.
                    if (energyCurrent <= 0f) {
                        energyCurrent = 0f;
                        CrawlState.SprintLock = true;
                        if (isToggleSprint) traverse.Field<bool>("toggleSprint")
                            .Value = false;
                    }

                    traverse.Field<float>("EnergyCurrent")
                        .Value = energyCurrent;
                    // Saved so the postfix can reimpose this value on EnergyCurrent after the
                    // game's FixedUpdate.
                    CrawlState.StaminaOverride = energyCurrent;
                } else if (CrawlState.SprintLock) {
                    // While locked, stamina is held at zero after each FixedUpdate for as long as
                    // the sprint attempt continues.
                    CrawlState.StaminaOverride = 0f;
                    if (isToggleSprint) traverse.Field<bool>("toggleSprint")
                        .Value = false;
                }
            }
        } else {
            traverse.Field<float>("CrouchSpeed")
                .Value = CrawlState.DefaultSpeed[id];
        }
    }

    // restore overrides
    public static void Postfix(PlayerController __instance) {
        // The -1 sentinel means no override this tick. Any non-negative value is written back.
        if (CrawlState.StaminaOverride >= 0f) {
            Traverse.Create(__instance)
                .Field<float>("EnergyCurrent")
                .Value = CrawlState.StaminaOverride;
        }
    }
}

// ------------------ STOP STAMINAREGEN ------------------
[HarmonyPatch(typeof(PlayerAvatar), "CrouchRestUpgrade")]
public static class PlayerAvatar_CrouchRestUpgrade_Patch {
    /// <summary>
    /// While the last FixedUpdate prefix marked a sprint attempt, this clears
    /// upgradeCrouchRestActive and returns false to skip the original method.
    /// </summary>
    public static bool Prefix(PlayerAvatar __instance) {
        if (CrawlState.AttemptToSprint) {
            Traverse.Create(__instance)
                .Field<bool>("upgradeCrouchRestActive")
                .Value = false;
            return false;
        }
        return true;
    }
}
