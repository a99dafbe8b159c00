// Plain stand-in for the host platform's framework: only what the module and its host example call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DecisionsFramework.Data.ORMapper;
using DecisionsFramework.ServiceLayer.Actions;
using DecisionsFramework.ServiceLayer.Utilities;
using DecisionsFramework.Utilities;
using NUnit.Framework;
using NUnit.Framework.Api;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;

namespace DecisionsFramework
{
    public class Log(string name) { public void Error(string message) => Console.WriteLine(name + " ERROR " + message); }
}

namespace DecisionsFramework.Data.ORMapper
{
    public class ORM<T> where T : class
    {
        public static Dictionary<string, T> Stored = new();
        public T Fetch(string id) => Stored.GetValueOrDefault(id);
    }
}

namespace DecisionsFramework.ServiceLayer
{
    public interface IInitializable { void Initialize(); }
    public class RegisterUserAttribute : Attribute { }
    public class AutoRegisterServiceAttribute(string name, Type contract) : Attribute { public string Name = name; public Type Contract = contract; }
}

namespace DecisionsFramework.ServiceLayer.Utilities
{
    public abstract class AbstractUserContext { }
}

namespace DecisionsFramework.ServiceLayer.Actions
{
    public enum ActionDisplayType { Button, ShowPanel }
    public enum ActionRefreshScope { Current }
    public enum EntityActionType { }

    public class BaseActionType(string name, Action<AbstractUserContext, string, string[]> action)
    {
        public string Name = name;
        public ActionDisplayType DisplayType;
        public ActionRefreshScope RefreshScope;
        public void Run(AbstractUserContext context, string entityId, string[] answers) => action?.Invoke(context, entityId, answers);
    }

    public class SimpleAction(string name, string description, string category, Action<AbstractUserContext, string> action) : BaseActionType(name, (context, id, answers) => action(context, id))
    {
        public SimpleAction(string name, string category, Action action) : this(name, null, category, (context, id) => action()) { }
    }

    public class NavigateToFolderAction(string name, string folderId) : BaseActionType(name, null);
}

namespace DecisionsFramework.ServiceLayer.Actions.Common
{
    public enum MakeMultiSelectionType { Dropdown }

    public class YesNoAction(string name, string description, Action<AbstractUserContext, string> action, string title, string question) : BaseActionType(name, (context, id, answers) => action(context, id))
    {
        public string Question = question;
    }

    public class AddStringMultiSelectionAction(string name, string description, string title, Action<AbstractUserContext, string, string[]> action, MakeMultiSelectionType type, string category, string label, string[] selected, string[] options) : BaseActionType(name, action)
    {
        public string ProcessButtonText;
        public string[] Options = options;
    }
}

namespace DecisionsFramework.ServiceLayer.Services.Folder
{
    public class Folder
    {
        public string FolderID, EntityFolderID, EntityName, FolderBehaviorType;
        public void Store() { ORM<Folder>.Stored[FolderID] = this; }
    }

    public class DefaultFolderReport { public int Order; public string ReportId, ReportName; }

    public class DefaultFolderBehavior
    {
        public virtual BaseActionType[] GetFolderActions(Folder folder, BaseActionType[] proposedActions, EntityActionType[] types) => proposedActions;
        public virtual string GetDefaultPageName(Folder folder) => null;
        public virtual DefaultFolderReport[] GetFolderReports(Folder folder) => [];
    }
}

namespace DecisionsFramework.Utilities
{
    public static class Constants { public const string PERFORMANCE_FOLDER_ID = "PERFORMANCE-FOLDER"; }

    public static class TypeUtilities
    {
        private static IEnumerable<Type> PublicClasses() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes()).Where(t => t.IsClass);
        public static Type[] FindAllPublicTypes(Type type) => PublicClasses().Where(t => !t.IsAbstract && type.IsAssignableFrom(t)).ToArray();
        public static Type[] FindAllPublicTypeWithAttribute(Type attribute) => PublicClasses().Where(t => t.IsDefined(attribute, true)).ToArray();
    }
}

namespace DecisionsFramework.Utilities.FrameworkUnitTests
{
    public interface IUnitTest { }

    public class FrameworkUnitTestResult
    {
        public string Name, Message;
        public bool Passed;
        public override string ToString() => Name + (Passed ? ": Passed" : ": Failed: " + Message);
    }

    public static class AutoRunUnitTestExecution
    {
        public static void RunAllAutoRunTests() => UnitTestController.RunUnitTests(false, null, 0, true, true, null, ["AutoRun"]);
    }

    public static class UnitTestController
    {
        public static List<FrameworkUnitTestResult> Results = new();
        public static Dictionary<string, List<string>> Tokens = new();
        public static bool BreakOnAssertion { get; set; }

        public static void AddToken(string category, string value) => (Tokens.TryGetValue(category, out List<string> values) ? values : Tokens[category] = new()).Add(value);
        public static void ClearTestResults() => Results.Clear();

        public static string[] GetUnitTestCategories() => TypeUtilities.FindAllPublicTypeWithAttribute(typeof(TestFixtureAttribute))
            .SelectMany(t => t.GetCustomAttributes<CategoryAttribute>().Concat(t.GetMethods().SelectMany(m => m.GetCustomAttributes<CategoryAttribute>())))
            .Select(c => c.Name).Distinct().Order().ToArray();

        public static FrameworkUnitTestResult[] RunNativeUnitTest(Type type, bool flag, string option)
        {
            object test = Activator.CreateInstance(type);
            List<FrameworkUnitTestResult> results = new();
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(m => m.ReturnType == typeof(void) && m.GetParameters().Length == 0))
            {
                FrameworkUnitTestResult result = new FrameworkUnitTestResult { Name = type.FullName + "." + method.Name, Passed = true };
                try
                {
                    method.Invoke(test, null);
                }
                catch (TargetInvocationException e)
                {
                    result.Passed = false;
                    result.Message = e.InnerException.Message;
                }
                results.Add(result);
            }
            Results.AddRange(results);
            return results.ToArray();
        }

        public static FrameworkUnitTestResult[] RunNUnitTest(Type type, string option, string user, int count, string text) => RunNUnit(type.Assembly, new XElement("class", type.FullName));

        public static void RunUnitTests(bool flag, string option, int count, bool first, bool second, string text, string[] categories = null)
        {
            if (categories == null)
            {
                Array.ForEach(TypeUtilities.FindAllPublicTypes(typeof(IUnitTest)), t => RunNativeUnitTest(t, flag, option));
            }
            foreach (Assembly assembly in TypeUtilities.FindAllPublicTypeWithAttribute(typeof(TestFixtureAttribute)).Select(t => t.Assembly).Distinct())
            {
                RunNUnit(assembly, categories == null ? null : new XElement("or", categories.Select(c => new XElement("cat", c))));
            }
        }

        private static FrameworkUnitTestResult[] RunNUnit(Assembly assembly, XElement filter)
        {
            NUnitTestAssemblyRunner runner = new(new DefaultTestAssemblyBuilder());
            runner.Load(assembly, new Dictionary<string, object>());
            ITestResult run = runner.Run(TestListener.NULL, TestFilter.FromXml(new XElement("filter", filter).ToString()));
            FrameworkUnitTestResult[] results = Cases(run).Select(r => new FrameworkUnitTestResult { Name = r.FullName, Passed = r.ResultState.Status == TestStatus.Passed, Message = r.Message }).ToArray();
            Results.AddRange(results);
            return results;
        }

        private static IEnumerable<ITestResult> Cases(ITestResult result) => result.Test.IsSuite ? result.Children.SelectMany(Cases) : [result];
    }
}
