// A short example that does the host platform's part for the module: it loads the module and the test
// assemblies named, initializes, opens the folder, offers its menu, runs what is chosen and calls the service.
using System;
using System.Linq;
using System.Reflection;
using DecisionsFramework.Data.ORMapper;
using DecisionsFramework.ServiceLayer;
using DecisionsFramework.ServiceLayer.Actions;
using DecisionsFramework.ServiceLayer.Actions.Common;
using DecisionsFramework.ServiceLayer.Services.Folder;
using DecisionsFramework.ServiceLayer.Utilities;
using DecisionsFramework.Utilities;
using DecisionsFramework.Utilities.FrameworkUnitTests;

// Loads the named assembly so that its public types show up in the reflection scans below. Each
// command-line argument is the file path of a further assembly, loaded the same way.
Assembly.Load("TestInfrastructure");
Array.ForEach(args, path => Assembly.LoadFrom(path));
// Creates an instance of each public, non-abstract IInitializable class and initializes it. This
// has to come before the fetch below, because the ORM returns null for a folder that nothing has
// stored yet.
foreach (Type type in TypeUtilities.FindAllPublicTypes(typeof(IInitializable)))
{
    ((IInitializable)Activator.CreateInstance(type)).Initialize();
}

Folder folder = new ORM<Folder>().Fetch("UNIT-TEST-FOLDER");
// FolderBehaviorType holds a type's full name, which each loaded assembly is asked for in turn.
// The first match is instantiated, and First throws if no assembly knows the name.
DefaultFolderBehavior behavior = (DefaultFolderBehavior)Activator.CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(folder.FolderBehaviorType)).First(t => t != null));
Console.WriteLine($"{folder.EntityName} in {folder.EntityFolderID}, page {behavior.GetDefaultPageName(folder)}");
foreach (DefaultFolderReport report in behavior.GetFolderReports(folder).OrderBy(r => r.Order))
{
    Console.WriteLine($"Report {report.Order}: {report.ReportName} ({report.ReportId})");
}

// Offers a navigate action and a Delete action, lets the behavior filter or extend them, then
// prints each name, with a multi-selection's options in brackets. The returned array is what later
// input lines are matched against.
BaseActionType[] Menu()
{
    BaseActionType[] proposed = { new NavigateToFolderAction("Open " + folder.EntityFolderID, folder.EntityFolderID), new SimpleAction("Delete", "Manage", () => { }) };
    BaseActionType[] menu = behavior.GetFolderActions(folder, proposed, []);
    Console.WriteLine(string.Join(" | ", menu.Select(a => a is AddStringMultiSelectionAction m ? $"{a.Name} [{string.Join(", ", m.Options)}]" : a.Name)));
    return menu;
}

BaseActionType[] actions = Menu();
string line;
while ((line = Console.ReadLine()) != null)
{
    // Splits only at the first colon, so "Run by Category: Fast, Slow" gives the name "Run by
    // Category" and the answers ["Fast", "Slow"]. Blank entries are dropped.
    string[] parts = line.Split(':', 2);
    string name = parts[0].Trim();
    string[] answers = parts.Length > 1 ? parts[1].Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) : [];
    BaseActionType action = actions.FirstOrDefault(a => a.Name == name);
    // Post is handled ahead of the menu lookup and calls PostUnitTestValue through the contract
    // type of the service attribute. The first answer is the category and the second the value, so
    // "Post: flow, start" prints "flow: start". With fewer than two answers, indexing throws.
    if (name == "Post")
    {
        Type service = TypeUtilities.FindAllPublicTypeWithAttribute(typeof(AutoRegisterServiceAttribute)).First(t => t.GetCustomAttribute<AutoRegisterServiceAttribute>().Name == "UnitTestInfrastructureService");
        service.GetCustomAttribute<AutoRegisterServiceAttribute>().Contract.GetMethod("PostUnitTestValue").Invoke(Activator.CreateInstance(service), new object[] { new HostUser(), answers[0], answers[1] });
        Console.WriteLine($"{answers[0]}: {string.Join(", ", UnitTestController.Tokens[answers[0]])}");
    }
    else if (action == null)
    {
        Console.WriteLine("No action " + name);
    }
    else
    {
        if (action is YesNoAction yesNo)
        {
            Console.WriteLine(yesNo.Question);
        }
        // A yes/no action prints its question but runs only when the first answer is "yes". Any
        // other action always runs, with the folder's id as the entity id.
        if (action is not YesNoAction || answers.FirstOrDefault() == "yes")
        {
            action.Run(new HostUser(), folder.FolderID, answers);
        }
        Console.WriteLine(UnitTestController.Results.Count + " results");
        UnitTestController.Results.ForEach(r => Console.WriteLine(r));
    }
    // The menu is rebuilt after every line because a run can change the actions on offer, as the
    // break-on-assertion toggle does.
    actions = Menu();
}

/// <summary>
/// A concrete user context, needed because AbstractUserContext is abstract.
/// </summary>
class HostUser : AbstractUserContext { }
