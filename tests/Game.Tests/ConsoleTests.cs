/*
 * Tests the console command component. Lines are split into a command name, matched ignoring case,
 * and parameters. Count and type checks print errors or warnings to the console. Typed variables
 * notify command and state listeners, static commands work whether made before or after the
 * console, and autocompletion runs over a name range. Output swaps Console.Out for a StringWriter
 * and restores it in finally, so output can be captured even if the action throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Galnovo;
using UnityEngine;
using Xunit;

public class ConsoleTests
{
    /// <summary>
    /// Lets the test read an enum parameter by name in any case, as "fAST".
    /// </summary>
    enum Mode { Off, Fast }

    public ConsoleTests()
    {
        Engine.ClearScene();
    }

    static ConsoleCommand NewConsole() => new GameObject("console").AddComponent<ConsoleCommand>();

    static string Output(Action action)
    {
        TextWriter old = Console.Out;
        StringWriter writer = new StringWriter();
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(old);
        }
        return writer.ToString();
    }

    [Fact]
    public void CommandRunsFromLineIgnoringCase()
    {
        ConsoleCommand console = NewConsole();
        ConsoleCommand.Parameters got = null;
        console.RegisterCommand("Spawn", p => got = p);
        // A blank line prints nothing.
        Assert.Equal("", Output(() => console.ExecuteLine("  ")));
        console.ExecuteLine("sPAWN  orc 3");
        // The double space is ignored, and Count includes the command name at index 0.
        Assert.Equal(3, got.Count);
        Assert.Equal("orc", got.GetValue(1));
        Assert.Equal("3", got.GetValue(2));

        console.RemoveCommandIfExists("SPAWN");
        // Once the command is removed, by a name in different case, its line prints an error.
        Assert.Contains("Error", Output(() => console.ExecuteLine("spawn orc")));
    }

    [Fact]
    public void CheckFailsOnTooFewAndWarnsOnTooMany()
    {
        NewConsole();
        bool ok = true;
        // "cmd a" has one parameter, so Check(2) fails.
        string output = Output(() => ok = new ConsoleCommand.Parameters("cmd a").Check(2));
        Assert.False(ok);
        Assert.Contains("Error: not enough parameters for command. Expected 2 found 1", output);

        // Check(1) passes but warns that the extra "b" and "c" are dropped; the kept "a" is not
        // quoted.
        output = Output(() => ok = new ConsoleCommand.Parameters("cmd a b c").Check(1));
        Assert.True(ok);
        Assert.Contains("Warning: 2 additional parameters will be dropped:", output);
        Assert.Contains("\"b\"", output);
        Assert.Contains("\"c\"", output);
        Assert.DoesNotContain("\"a\"", output);
    }

    [Fact]
    public void GetValueFailsOnBadNumberAndReadsEnumByName()
    {
        NewConsole();
        ConsoleCommand.Parameters parameters = new ConsoleCommand.Parameters("cmd abc fAST");
        int number = 5;
        // "abc" is not an int, so GetValue returns false, sets the out value to 0 and names index
        // 1 in the error.
        string output = Output(() => Assert.False(parameters.GetValue<int>(1, out number)));
        Assert.Equal(0, number);
        Assert.Contains("Error: invalid parameter (#1)", output);

        Assert.True(parameters.GetValue<Mode>(2, out Mode mode));
        Assert.Equal(Mode.Fast, mode);
    }

    [Fact]
    public void VariableSetFromLineAndFromCode()
    {
        ConsoleCommand console = NewConsole();
        int commands = 0;
        int states = 0;
        Assert.True(console.CreateVariable<float>("Speed", 1f, "", p => commands++));
        // Names ignore case, so a second "speed" fails, and reading it as int falls back to the
        // default 9.
        Assert.False(console.CreateVariable<int>("speed", 7));
        Assert.Equal(9, console.GetVariable("speed", 9));
        Assert.True(console.RegisterVariableStateListener<float>("Speed", () => states++, true));
        // Registering a listener with the wrong type fails.
        Assert.False(console.RegisterVariableStateListener<int>("Speed", () => states++, true));

        CultureInfo culture = CultureInfo.CurrentCulture;
        // German culture uses a decimal comma, yet "1.5" still parses as 1.5.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            console.ExecuteLine("SPEED 1.5");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(1.5f, console.GetVariable("Speed", 0f));
        // A change made from a line reaches one command listener and one state listener.
        Assert.Equal((1, 1), (commands, states));

        // The same value again reaches the command listeners only.
        console.ExecuteLine("speed 1.5");
        Assert.Equal((2, 1), (commands, states));

        // Setting from code reaches state listeners only.
        console.SetVariable("Speed", 2f);
        Assert.Equal((2, 2), (commands, states));
        // A variable named with no value prints its current value.
        Assert.Contains("= 2", Output(() => console.ExecuteLine("speed")));
    }

    [Fact]
    public void StaticCommandRegistersWhenConsoleExists()
    {
        string early = null;
        string late = null;
        // Made before the console exists, this command must still work afterwards.
        new ConsoleCommand.StaticCommand("Early", p => early = p.GetValue(1), "", "");
        ConsoleCommand console = NewConsole();
        new ConsoleCommand.StaticCommand("Late", p => late = p.GetValue(1), "", "");
        console.ExecuteLine("early a");
        console.ExecuteLine("late b");
        Assert.Equal(("a", "b"), (early, late));
    }

    [Fact]
    public void AutoCompleteOverSortedRange()
    {
        List<string> list = new List<string> { "Spawn", "speed", "spin", "Zoom" };
        // The range 0 to 2 is inclusive, giving 3 names; the common prefix keeps the first name's
        // case, "Sp".
        ConsoleCommand.AutoCompleteResult result = new ConsoleCommand.AutoCompleteResult(list, 0, 2);
        Assert.Equal("Sp", result.CommonBase);
        Assert.Equal(3, result.Count);
        Assert.Equal(4, new ConsoleCommand.AutoCompleteResult(list).Count);

        Assert.True(result.MoveTo("SPEED"));
        // "Zoom" is outside the range, so the move fails and Current stays "speed".
        Assert.False(result.MoveTo("Zoom"));
        Assert.Equal("speed", result.Current);
        Assert.True(result.MoveNext());
        Assert.Equal("spin", result.Current);
        Assert.False(result.MoveNext());
        // Past the end, MoveNext keeps returning false.
        Assert.False(result.MoveNext());
        result.Reset();
        Assert.True(result.MoveNext());
        // Reset goes back to before the first name, so the next MoveNext lands on "Spawn".
        Assert.Equal("Spawn", result.Current);

        ConsoleCommand.AutoCompleteResult empty = new ConsoleCommand.AutoCompleteResult(new List<string>());
        Assert.False(empty.IsValid);
        // An empty list is invalid and has an empty common prefix.
        Assert.Equal("", empty.CommonBase);
    }
}
