/*
 * Models a switch unit that steps its value each time its health changes, shows only the child
 * object named after the current value, and reports each step to the current puzzle. If
 * wanderRange is positive, a coroutine moves it at random around its starting point. While the
 * player is beyond a set distance, the coroutine hides every child; it shows the current value's
 * child again when the player comes back. SetDead and PlayerTarget let other code change its death
 * state and its navmesh obstacle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class SwitchController : UnitController {

    /// <summary>
    /// Serves as the minimum gap between value changes in HealthChanged, and as the start delay and
    /// the far-player poll interval in Wander.
    /// </summary>
    const float SWITCH_READY_DELAY = 0.5f;  // sec

    /// <summary>
    /// Distance from the player, in world units, beyond which wandering pauses.
    /// </summary>
    const float SWITCH_WANDER_ACTIVE = 15.0f;   // close enough for wander path update

    public bool disabled;   // disabled switches as blocks in puzzles
    public float wanderRange;

    /// <summary>
    /// Value wraps modulo this, so with 2 it alternates 0, 1, 0; a zero here makes the modulo
    /// throw.
    /// </summary>
    public int numVals = 2;

    [HideInInspector]
    public int id;

    //max val = numVals-1

    int currValue = 0;
    /// <summary>
    /// Time.time of the last accepted switch, for the debounce.
    /// </summary>
    float lastSwitchTime = 0.0f;

    /// <summary>
    /// Anchor for wanderRange, captured in Start.
    /// </summary>
    Vector3 startPos;

    bool dormant = false;   // if too far away

    public int Value {
        get {
            return currValue;
        }
        set {
            // With numVals 3 and currValue 2, ++Value assigns 3, which wraps to 0.
            int newVal = value % numVals;
            if (currValue != newVal) {
                currValue = newVal;
                SetActiveChild(currValue);
            }
        }
    }

    //=============================================================================
    //  Start
    //=============================================================================
    void Start() {

        // A health of 0 at start is treated as unset and filled from stats.
        if (stats != null && health == 0) {
            health = stats.maxHealth;
        }

        startPos = transform.position;

        if (wanderRange > 0.0f) {
            StartCoroutine(Wander());
        }

    }

    //=============================================================================
    //  SetActiveChild
    //=============================================================================
    void SetActiveChild(int childVal) {

        // Children must be named "0", "1" and so on; missing ones are skipped, and passing -1
        // hides them all.
        for (int n=0; n<numVals; n++) {
            Transform t = transform.Find(n.ToString());
            if (t != null) {
                t.gameObject.SetActive(n == childVal);
            }
        }
    }

    //=============================================================================
    //  Wander
    //=============================================================================
    IEnumerator Wander() {

        yield return new WaitForSeconds(SWITCH_READY_DELAY);

        StartPlaying();

        for (;;) {

            const float WAIT_MIN = 3.0f;
            const float WAIT_MAX = 10.0f;

            const float SPEED_MOVE_TIME = 2.0f;

            PlayerController player = PlayerManager.current;
            float playerDist = (player.transform.position - transform.position).magnitude;
            if (playerDist > SWITCH_WANDER_ACTIVE) {
                if (!dormant) {
                    // Children are hidden only on entering the dormant state, not on every poll.
                    SetActiveChild(-1);
                }
                dormant = true;
                yield return new WaitForSeconds(SWITCH_READY_DELAY); // so we're only stuck here for a bit
                continue;
            } else if (dormant) {
                SetActiveChild(currValue);
                dormant = false;
            }

            yield return new WaitForSeconds(Random.Range(WAIT_MIN, WAIT_MAX));

            if (mode == Mode.DEAD) {
                continue;
            }

            Vector3 moveDir = Quaternion.AngleAxis(Random.Range(-180.0f, 180.0f), Vector3.up) * Vector3.forward;
            float moveTime = Random.Range(SPEED_MOVE_TIME, 2.5f * SPEED_MOVE_TIME);

            Vector3 movePos;
            // Past the range, the target is half of wanderRange from the start in a random
            // direction, e.g. 4 units for a range of 8.
            if ((transform.position - startPos).magnitude >= wanderRange) {
                // go back home but not all the way
                movePos = startPos + moveDir * wanderRange / 2.0f;
            } else {
                // Otherwise the unit heads speed times moveTime ahead, e.g. 3 × 4 = 12 units; this
                // can overshoot the range, and a later cycle then pulls it back.
                movePos = transform.position + moveDir * nav.speed * moveTime;
            }

            Move(movePos, false);

            // A short delay seems necessary in order for velocity to update!
            for (int n = 0; n < 10; n++) {
                yield return new WaitForSeconds(0.1f);
                if (nav.velocity.sqrMagnitude > 0.01f) {
                    break;
                }
            }

            AnimUpdate();
            yield return new WaitForSeconds(moveTime);

            if (mode == Mode.DEAD) {
                continue;
            }

            StopMove();
            AnimUpdate();
        }
    }

    //=============================================================================
    //  HealthChanged
    //=============================================================================
    protected override void HealthChanged() {

        // Health is refilled before the disabled check, so disabled switches are refilled too.
        health = stats.maxHealth;

        if (disabled) {
            return;
        }

        // A hit within 0.5 s of the last switch only refills health and leaves the value
        // unchanged.
        if (Time.time >= lastSwitchTime + SWITCH_READY_DELAY) {

            ++Value;

            lastSwitchTime = Time.time;

            if (Puzzle.curr != null) {
                Puzzle.curr.PuzzleUpdate(this, null);
            }
        }
    }

    //=============================================================================
    //  PlayerTarget
    //=============================================================================
    public void PlayerTarget(bool isTarget) {

        // Disable the NavObstacle when selected/targeted, to prevent snagging
        if (stats.type == UnitType.LabyrinthBlock || stats.type == UnitType.MineBlockage) {
            NavMeshObstacle o = GetComponentInChildren<NavMeshObstacle>();
            if (o != null) {
                o.enabled = !isTarget;
            }
        }
    }

    //=============================================================================
    //  SetDead
    //=============================================================================
    public void SetDead(bool dead) {

        // Need to reactivate navmeshagent in order to turn off navmeshobstacle
        nav.enabled = true;

        StopMove();

        mode = dead ? Mode.DEAD : Mode.IDLE;

        if (anim != null) {
            // Need to do this manually (vs., e.g., AnimUpdate()), since OnDisable can happen at an odd moment...
            anim.SetBool(Names.AnimDead, dead);
        }

        var col = GetComponent<Collider>();
        // Dead units lose their collider, except MineAnimal types.
        col.enabled = !dead || stats.type == UnitType.MineAnimal;

        // ensure mob is removed from nav calculations
        nav.enabled = !dead;
    }

    //=============================================================================
    //  SetSwitch
    //=============================================================================
    void SetSwitch(bool switchOn) {
        // Sets currValue directly, without Value's wrap or a puzzle update.
        currValue = switchOn ? 1 : 0;

        for (int n = 0; n < numVals; n++) {
            Transform t = transform.Find(n.ToString());
            if (t != null) {
                t.gameObject.SetActive(n == currValue);
            }
        }
    }
}
