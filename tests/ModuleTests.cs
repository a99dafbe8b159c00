/*
 * Checks the unit-test folder behavior and the infrastructure service against the Samples classes.
 * Menu builds the behavior's action list without a folder. Run clears the static results, runs one
 * named action and returns the results as sorted strings. UnitTestController keeps Results and
 * Tokens in static fields, and ORM keeps folders in a static store, so state carries over from one
 * test to the next. xUnit runs the tests of one class one at a time, and these shared statics need
 * that.
 */
using System;
using System.IO;
using System.Linq;
using Decisions.Core.UnitTests.TestInfrastructure;
using DecisionsFramework.Data.ORMapper;
using DecisionsFramework.ServiceLayer.Actions;
using DecisionsFramework.ServiceLayer.Actions.Common;
using DecisionsFramework.ServiceLayer.Services.Folder;
using DecisionsFramework.ServiceLayer.Utilities;
using DecisionsFramework.Utilities;
using DecisionsFramework.Utilities.FrameworkUnitTests;
using Xunit;

public class User : AbstractUserContext { }

public class ModuleTests
{
    /// <summary>
    /// Expected strings follow FrameworkUnitTestResult.ToString: the full name, then ": Passed" or
    /// ": Failed: " and the message. NUnit test cases carry their argument in the name, as in
    /// Add(1).
    /// </summary>
    private static readonly string[] native = { "Samples.Words.Broken: Failed: broken", "Samples.Words.Upper: Passed" };
    private static readonly string[] numbers = { "Samples.Numbers.Add(1): Passed", "Samples.Numbers.Add(2): Passed", "Samples.Numbers.Auto: Passed" };
    private const string leap = "Samples.Dates.Leap: Failed: 2025 is not leap";

    /// <summary>
    /// Passes a null folder and no entity action types. Only the actions a test proposes are
    /// offered for filtering, and there are none by default.
    /// </summary>
    private static BaseActionType[] Menu(params BaseActionType[] proposed) => new UnitTestFolderBehavior().GetFolderActions(null, proposed, []);

    private static string[] Run(string name, params string[] answers)
    {
        UnitTestController.ClearTestResults();
        Menu().First(a => a.Name == name).Run(new User(), null, answers);
        // The results are sorted because neither reflection nor NUnit promises an order, and the
        // expected arrays are sorted with Order to match.
        return UnitTestController.Results.Select(r => r.ToString()).Order().ToArray();
    }

    /// <summary>
    /// The cast throws if the named action is not a multi-selection action.
    /// </summary>
    private static string[] Options(string name) => ((AddStringMultiSelectionAction)Menu().First(a => a.Name == name)).Options;

    [Fact]
    public void InitializeStoresTheFolderOnce()
    {
        new UnitTestFolderBehavior().Initialize();
        Folder folder = new ORM<Folder>().Fetch("UNIT-TEST-FOLDER");
        // Compares all three stored fields at once as a tuple.
        Assert.Equal(("Framework Unit Tests", Constants.PERFORMANCE_FOLDER_ID, typeof(UnitTestFolderBehavior).FullName), (folder.EntityName, folder.EntityFolderID, folder.FolderBehaviorType));
        // This renames the stored instance itself. The Renamed name must survive the second
        // Initialize, so that call must leave an existing folder in place.
        folder.EntityName = "Renamed";
        new UnitTestFolderBehavior().Initialize();
        Assert.Equal("Renamed", new ORM<Folder>().Fetch("UNIT-TEST-FOLDER").EntityName);
    }

    [Fact]
    public void MenuKeepsOnlyNavigationOfTheProposedActions()
    {
        BaseActionType[] menu = Menu(new SimpleAction("Delete", "Manage", () => { }), new NavigateToFolderAction("Up", "PARENT"));
        // The proposed Delete action is dropped and the Up navigation is kept, after the
        // behavior's own seven actions.
        Assert.Equal(["All", "Run by Class", "Run by Category", "Auto Run", "Start Debugger", "Clear Results", "Break on Assertion", "Up"], menu.Select(a => a.Name));
    }

    [Fact]
    public void AllRunsNativeAndNUnitTests() => Assert.Equal(native.Concat(numbers).Append(leap).Order(), Run("All"));

    [Fact]
    public void RunByClassRunsTheChosenClassesAndLogsTheirResults()
    {
        Assert.Equal(["Dates", "Numbers", "Words"], Options("Run by Class"));
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Output is redirected to capture the lines written through Log.Error, then restored
        // before the assertions.
        Console.SetOut(log);
        string[] results = Run("Run by Class", "Words", "Dates");
        Console.SetOut(console);
        Assert.Equal(native.Append(leap).Order(), results);
        // Every result is logged with the "Tests ERROR " prefix, the passing ones as well as the
        // failing ones.
        Assert.Equal(results.Select(r => "Tests ERROR " + r), log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Order());
        // Choosing no class gives no results.
        Assert.Empty(Run("Run by Class"));
    }

    [Fact]
    public void RunByCategoryRunsOnlyTheChosenCategories()
    {
        Assert.Equal(["AutoRun", "Fast", "Slow"], Options("Run by Category"));
        // Slow selects only Leap. Fast is set on the Numbers fixture, so it takes in both Add
        // cases and Auto.
        Assert.Equal([leap], Run("Run by Category", "Slow"));
        Assert.Equal(numbers.Append(leap).Order(), Run("Run by Category", "Fast", "Slow"));
    }

    [Fact]
    public void AutoRunRunsOnlyAutoRunTests() => Assert.Equal(["Samples.Numbers.Auto: Passed"], Run("Auto Run"));

    [Fact]
    public void ClearResultsEmptiesTheKeptResults()
    {
        Run("All");
        Menu().First(a => a.Name == "Clear Results").Run(new User(), null, []);
        Assert.Empty(UnitTestController.Results);
    }

    [Fact]
    public void BreakOnAssertionTogglesAndTheMenuFollows()
    {
        // After each run, Menu offers "Do Not Break on Assertion" in place of "Break on
        // Assertion", which lets the second call find it.
        Run("Break on Assertion");
        Assert.True(UnitTestController.BreakOnAssertion);
        Run("Do Not Break on Assertion");
        Assert.False(UnitTestController.BreakOnAssertion);
    }

    [Fact]
    public void PageAndReports()
    {
        Assert.Equal("Unit Test Dashboard", new UnitTestFolderBehavior().GetDefaultPageName(null));
        // The reports are expected in Order 0, 1, 2, each paired with its name.
        Assert.Equal(["0 Unit Test Results By Class", "1 Unit Test Results By Date", "2 Unit Tests"], new UnitTestFolderBehavior().GetFolderReports(null).Select(r => r.Order + " " + r.ReportName));
    }

    [Fact]
    public void PostedValuesAreKeptByCategoryInOrder()
    {
        IUnitTestInfrastructureService service = new UnitTestInfrastructureService();
        service.PostUnitTestValue(new User(), "flow", "start");
        service.PostUnitTestValue(new User(), "flow", "done");
        // Values are appended per category in the order they are posted. Tokens is never cleared,
        // so this category must not be used by any other test.
        Assert.Equal(["start", "done"], UnitTestController.Tokens["flow"]);
    }
}
