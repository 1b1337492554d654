/*
 * Checks two behaviours of StateMachine through iterator states. A state that yields another
 * iterator runs that child to its end before it resumes. A state that yields InnerState.Pause
 * stays suspended across updates until Resume hands it values, which PopUserData then returns in
 * the order given. Each test drives the machine only by calling Update a set number of times, then
 * reads Busy and Idle.
 */
using System.Collections;
using System.Collections.Generic;
using Xunit;

// StateMachine runs the game's screens and effects as nested states.
public class StateMachineTests
{
    static IEnumerable Inner(List<string> log)
    {
        log.Add("inner 1");
        yield return null;
        log.Add("inner 2");
    }

    static IEnumerable Outer(List<string> log)
    {
        log.Add("outer 1");
        yield return Inner(log);
        log.Add("outer 2");
    }

    [Fact]
    public void NestedStateRunsToTheEndBeforeItsParentResumes()
    {
        var log = new List<string>();
        var machine = new StateMachine();
        machine.PushState(Outer(log));
        machine.Update();
        // Nothing is logged after the first Update, so the pushed state's body has not started on
        // the call right after PushState.
        Assert.Empty(log);
        Assert.True(machine.Busy());

        for (int i = 0; i < 10; ++i) machine.Update();

        Assert.Equal(new[] { "outer 1", "inner 1", "inner 2", "outer 2" }, log);
        Assert.True(machine.Idle());
    }

    static IEnumerable Waiting(StateMachine machine, List<object> got)
    {
        yield return StateMachine.InnerState.Pause;
        got.Add(machine.PopUserData());
        got.Add(machine.PopUserData());
    }

    [Fact]
    public void PauseHoldsUntilResumeAndHandsOnItsValuesInOrder()
    {
        var machine = new StateMachine();
        var got = new List<object>();
        machine.PushState(Waiting(machine, got));
        for (int i = 0; i < 5; ++i) machine.Update();
        Assert.Empty(got);
        Assert.True(machine.Busy());

        machine.Resume(7, "x");
        for (int i = 0; i < 5; ++i) machine.Update();

        Assert.Equal(new object[] { 7, "x" }, got);
        Assert.True(machine.Idle());
    }
}
