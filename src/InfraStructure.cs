/*
 * Adds a unit-test console to a Decisions folder. A folder behavior creates a fixed-ID folder
 * bound to itself, if none exists yet, and then supplies that folder's action menu, default page
 * and three reports. The menu actions pass their work to UnitTestController: running all tests,
 * tests picked by class or by category, or auto-run tests, clearing results, or toggling the
 * controller's shared BreakOnAssertion flag. Class names come from scanning public types that
 * implement IUnitTest or carry NUnit's TestFixture attribute, and the same two scans decide which
 * runner executes a selected class. A separate service, exposed through a WCF contract, lets
 * callers post category and value tokens into UnitTestController.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using DecisionsFramework;
using DecisionsFramework.Data.ORMapper;
using DecisionsFramework.ServiceLayer;
using DecisionsFramework.ServiceLayer.Actions;
using DecisionsFramework.ServiceLayer.Actions.Common;
using DecisionsFramework.ServiceLayer.Services.Folder;
using DecisionsFramework.ServiceLayer.Utilities;
using DecisionsFramework.Utilities;
using DecisionsFramework.Utilities.FrameworkUnitTests;
using NUnit.Framework;

namespace Decisions.Core.UnitTests.TestInfrastructure
{
    internal class UnitTestActionFactory
    {
    }

    /// <summary>
    /// Folder behavior whose Initialize method also creates the folder that uses it.
    /// </summary>
    public class UnitTestFolderBehavior : DefaultFolderBehavior, IInitializable
    {
        /// <summary>
        /// Creates actions for the folder and all child entities
        /// The returning actions will be displayed in Decisions Studio in the correspond Actions Menu (three dot UI element)
        /// </summary>
        /// <param name="folder">Instance of the folder, invoking action</param>
        /// <param name="proposedActions">Actions which have been defined in other assemblies</param>
        /// <param name="types">Bundled enum of type of defined actions on FolderBehavior</param>
        public override BaseActionType[] GetFolderActions(Folder folder, BaseActionType[] proposedActions, EntityActionType[] types)
        {

            // The All, Run by Class, Run by Category and Auto Run actions share this category
            // string.
            const string category = "Run Tests";
            List<BaseActionType> actions = new List<BaseActionType>
            {
                new SimpleAction("All", category, () =>
                {
                    // Runs the whole suite with the same leading arguments that RunTestsByCategory
                    // passes before its category filter.
                    UnitTestController.RunUnitTests(false, null, 0, true, true, null);
                })
                {
                    DisplayType = ActionDisplayType.ShowPanel,
                    RefreshScope = ActionRefreshScope.Current
                }
            };

            // The dropdown choices are computed when this menu is built, from the sorted type-name
            // scan; the chosen names reach RunTests as its answer array.
            actions.Add(new AddStringMultiSelectionAction("Run by Class", null, null,
                RunTests, MakeMultiSelectionType.Dropdown, category, "Tests Names", new string[0],
                GetUnitTestNames())
            {
                ProcessButtonText = "Run",
                DisplayType = ActionDisplayType.ShowPanel,
                RefreshScope = ActionRefreshScope.Current
            });
            
            // Category choices come from the controller, and the selected ones reach
            // RunTestsByCategory as its answer array.
            actions.Add(new AddStringMultiSelectionAction("Run by Category", null, null,
                RunTestsByCategory, MakeMultiSelectionType.Dropdown, category, "Category Names", new string[0],
                UnitTestController.GetUnitTestCategories())
            {
                ProcessButtonText = "Run",
                DisplayType = ActionDisplayType.ShowPanel,
                RefreshScope = ActionRefreshScope.Current
            });

            actions.Add(new SimpleAction("Auto Run", "Run Tests that suppose to auto run", category, (context, id) =>
                AutoRunUnitTestExecution.RunAllAutoRunTests())
            {
                DisplayType = ActionDisplayType.Button,
                RefreshScope = ActionRefreshScope.Current
            });

            // Debugger.Launch asks to attach a debugger to the process that is running this code.
            actions.Add(new SimpleAction("Start Debugger", "Debugger", () => { Debugger.Launch(); })
            {
                DisplayType = ActionDisplayType.Button
            });

            // YesNoAction shows the given confirmation prompt, and ClearTestResults runs only on a
            // yes.
            actions.Add(new YesNoAction("Clear Results", "Clears the Unit Tests results", (context, id) =>
                    UnitTestController.ClearTestResults(), "Clear Results", "Are you sure you want to clear current unit tests results?")
            {
                DisplayType = ActionDisplayType.Button
            });

            // Only one toggle is offered at a time, and it flips the current value of the
            // controller's shared flag. For example, while the flag is true the menu shows Do Not
            // Break on Assertion, which sets it to false.
            if (UnitTestController.BreakOnAssertion)
            {
                actions.Add(new SimpleAction("Do Not Break on Assertion", "Debugger", () => { UnitTestController.BreakOnAssertion = false; })
                {
                    DisplayType = ActionDisplayType.Button
                });
            }
            else
            {
                actions.Add(new SimpleAction("Break on Assertion", "Debugger", () => { UnitTestController.BreakOnAssertion = true; })
                {
                    DisplayType = ActionDisplayType.Button
                });
            }

            // Of the actions proposed by other assemblies, only folder-navigation actions are
            // kept; all others are left out of this folder's menu.
            actions.AddRange(proposedActions.Where(a => a is NavigateToFolderAction));
            
            return actions.ToArray();
        }

        private void RunTestsByCategory(AbstractUserContext usercontext, string entityid, string[] answer)
        {
            // Same arguments as the All action, with the selected category names added as the
            // final argument.
            UnitTestController.RunUnitTests(   false 
                                                , null 
                                                , 0 
                                                , true
                                                , true
                                                , null
                                                , answer);
        }

        private string[] GetUnitTestNames()
        {
            List<string> list = new List<string>();
            // Only the short Name is kept. A type that both implements IUnitTest and has
            // TestFixture is listed twice, and same-named types in different namespaces give
            // identical entries.
            list.AddRange(TypeUtilities.FindAllPublicTypes(typeof(IUnitTest)).Select(s => s.Name));
            list.AddRange(TypeUtilities.FindAllPublicTypeWithAttribute(typeof(TestFixtureAttribute)).Select(s => s.Name));

            // Sorted with the default string comparison, so the dropdown reads alphabetically.
            return list.OrderBy(s => s).ToArray();
        }

        private void RunTests(AbstractUserContext usercontext, string entityid, string[] answer)
        {
            // Selections match by short type name, so a selected name runs every scanned type with
            // that name. This scan uses the native runner and the TestFixture scan below uses the
            // NUnit runner, so a type found by both scans runs twice.
            foreach (var type in TypeUtilities.FindAllPublicTypes(typeof(IUnitTest)))
            {
                if (answer.Contains(type.Name))
                {
                    FrameworkUnitTestResult[] retVals = UnitTestController.RunNativeUnitTest(type, false, null);
                    // Each returned result, whatever its outcome, is written at error level to the
                    // Tests log.
                    Array.ForEach(retVals, o => new Log("Tests").Error(o.ToString()));
                }
            }

            

            foreach (var type in TypeUtilities.FindAllPublicTypeWithAttribute(typeof(TestFixtureAttribute)))
            {
                if (answer.Contains(type.Name))
                {
                    FrameworkUnitTestResult[] retVals = UnitTestController.RunNUnitTest(type, null, null, 0, null);
                    Array.ForEach(retVals, o => new Log("Tests").Error(o.ToString()));
                }
            }
        }

        public override string GetDefaultPageName(Folder folder)
        {
            return "Unit Test Dashboard";
        }
        public override DefaultFolderReport[] GetFolderReports(Folder f)
        {
            List<DefaultFolderReport> reps = new List<DefaultFolderReport>();
            // Reports are referenced by fixed IDs, and Order sets the sequence they appear in.
            reps.Add(new DefaultFolderReport() { Order = 0, ReportId = "e3a625c4-9a38-4387-b855-309cf4aab2cd", ReportName = "Unit Test Results By Class" });
            reps.Add(new DefaultFolderReport() { Order = 1, ReportId = "f06166c5-45d0-4e5d-8b2f-0a682f47333a", ReportName = "Unit Test Results By Date" });
            reps.Add(new DefaultFolderReport() { Order = 2, ReportId = "7bcefed7-eeec-4650-8999-78804c61bf7e", ReportName = "Unit Tests" });

            return reps.ToArray();
        }

        public void Initialize()
        {
            ORM<Folder> orm = new ORM<Folder>();
            string unitTestFolderId = "UNIT-TEST-FOLDER";
            // Fetching by the fixed ID first stops repeated initialization from storing a second
            // folder. An existing folder is left as it is, even if its name or behavior type
            // differ.
            if (orm.Fetch(unitTestFolderId) == null)
            {
                Folder unitTestFolder = new Folder();

                unitTestFolder.EntityFolderID = Constants.PERFORMANCE_FOLDER_ID;
                unitTestFolder.FolderID = unitTestFolderId;
                unitTestFolder.EntityName = "Framework Unit Tests";
                // Recording this class's full type name as the behavior type ties the new folder
                // back to this behavior class.
                unitTestFolder.FolderBehaviorType = this.GetType().FullName;
                unitTestFolder.Store();
            }
        }
    }

    /// <summary>
    /// Registers this implementation under the given service name for the
    /// IUnitTestInfrastructureService contract.
    /// </summary>
    [AutoRegisterService("UnitTestInfrastructureService", typeof(IUnitTestInfrastructureService))]
    [RegisterUser]
    public class UnitTestInfrastructureService : IUnitTestInfrastructureService
    {
        public void PostUnitTestValue(AbstractUserContext userContext, string category, string value)
        {
            // Hands the pair straight to UnitTestController.AddToken without checks, so a null or
            // empty category or value is passed on as received.
            UnitTestController.AddToken(category, value);
        }
    }

    /// <summary>
    /// The System.ServiceModel attributes make this interface a WCF service contract, with
    /// PostUnitTestValue as its one operation.
    /// </summary>
    [ServiceContract]
    public interface IUnitTestInfrastructureService
    {
        [OperationContract]
        void PostUnitTestValue(AbstractUserContext userContext, string category, string value);
    }
}
