// Stand-in for R.E.P.O.'s ExtractionPoint: its states, the haul it waits for, and its success once the goal is reached.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ExtractionPoint : MonoBehaviour
{
    public enum State { Idle, Active, Success, Extracting, Surplus, TaxReturn, Complete }

    public bool isShop, haulGoalFetched;
    public State currentState, stateSetTo;
    public int haulGoal, haulCurrent;
    public float tubeSlamDownEval;
    public HalloweenTower halloweenTower;
    public Sound soundCancel, soundButton;
    public Transform platform, ramp;
    private float stateTime;

    // The stand-in's own: the level's current haul, which the host's part sets.
    public static int levelHaul;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        currentState = State.Idle;
        isShop = SemiFunc.RunIsShop();
    }

    // Only the host sets a state, and only while none is pending.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StateSet(State newState)
    {
        if (SemiFunc.IsMasterClientOrSingleplayer() && stateSetTo == State.Idle) stateSetTo = newState;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (stateSetTo != State.Idle)
        {
            currentState = stateSetTo;
            stateSetTo = State.Idle;
            stateTime = 0f;
        }
        stateTime += Time.deltaTime;
        if (currentState == State.Active)
        {
            tubeSlamDownEval = Math.Min(1f, tubeSlamDownEval + Time.deltaTime * 2f);
            HaulInternalStatsUpdate();
            if (haulGoalFetched && haulCurrent >= haulGoal) StateSet(State.Success);
        }
        else if (currentState == State.Success && stateTime > 1f) StateSet(State.Extracting);
        else if (currentState == State.Extracting && stateTime > 1f) StateSet(State.Complete);
    }

    public void HaulInternalStatsUpdate() => haulCurrent = levelHaul;

    // The stand-in's own: activates the point with its haul goal.
    public void Activate(int goal)
    {
        haulGoal = goal;
        haulGoalFetched = true;
        currentState = State.Active;
    }
}
