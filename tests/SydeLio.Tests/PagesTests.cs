using System.Reflection;
using Android.App;
using CommunityToolkit.Mvvm.Messaging;
using Xamarin.Forms;
using Xunit;

namespace SydeLio.Tests
{
    [Collection("App")]
    public class PagesTests
    {
        readonly AppFixture app;
        public PagesTests(AppFixture app) => this.app = app;

        // What a caller of a page's constructor hands it and the test can make: flags, numbers, texts, empty lists, a navigation, a
        // callback, new view models, database rows and pages, and no frame (a profile without that block: the view hides). Skipped:
        // the constructors that take the server's models (profiles, firmware releases, ASI parameters, lock passwords); their jobs open them.
        static readonly object Cannot = new object();

        static object Make(Type t, int depth)
        {
            if (t == typeof(string))
                return "";
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            if (t == typeof(INavigation))
                return new ContentPage().Navigation;
            if (t == typeof(SydeLio.ModelsApi.SettingBytes))
                return null;
            if (typeof(Delegate).IsAssignableFrom(t) && t.GetMethod("Invoke").ReturnType == typeof(void))
                return System.Linq.Expressions.Expression.Lambda(t, System.Linq.Expressions.Expression.Empty(),
                    t.GetMethod("Invoke").GetParameters().Select(p => System.Linq.Expressions.Expression.Parameter(p.ParameterType))).Compile();
            if (depth > 2 || !(t.Name.EndsWith("ViewModel") || t.Name.EndsWith("DB") || t.IsGenericType || typeof(Element).IsAssignableFrom(t)))
                return Cannot;
            var (constructor, args) = Constructor(t, depth + 1);
            return constructor == null ? Cannot : constructor.Invoke(args);
        }

        static (ConstructorInfo, object[]) Constructor(Type type, int depth) => type.GetConstructors().OrderBy(c => c.GetParameters().Length)
            .Select(c => (c, args: c.GetParameters().Select(p => Make(p.ParameterType, depth)).ToArray()))
            .FirstOrDefault(c => !c.args.Contains(Cannot));

        [Fact]
        public void EveryPageAndViewBuildsWithItsViewModel()
        {
            app.Home();
            var types = typeof(SydeLio.App).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && (typeof(Page).IsAssignableFrom(t) || typeof(ContentView).IsAssignableFrom(t)))
                // the root and its menu: the app runs them already
                .Where(t => t != typeof(SydeLio.Views.MainPage) && t != typeof(SydeLio.Views.MenuPage)).ToList();
            var failures = new List<string>();
            var skipped = new List<string>();
            ActivityThread.RunOnMainThread(() =>
            {
                foreach (var type in types)
                {
                    try
                    {
                        var (constructor, args) = Constructor(type, 0);
                        if (constructor == null)
                        {
                            skipped.Add(type.Name);
                            continue;
                        }
                        var element = (Element)constructor.Invoke(args);
                        // the built pages are never shown; they must not answer the app's messages in later tests
                        foreach (var built in args.Append(element).Append(element.BindingContext).Where(a => a != null))
                            WeakReferenceMessenger.Default.UnregisterAll(built);
                    }
                    catch (TargetInvocationException e)
                    {
                        failures.Add($"{type.Name}: {e.InnerException}");
                    }
                }
            });
            Assert.True(failures.Count == 0, string.Join("\n\n", failures));
            Assert.Equal(new[] { "AsiDataView", "AsiParameterDetailPage", "DisplayDebugDataPage", "FirmwareReleaseDetailPage", "ProfileAsiXmlPage",
                "SettingBytesView", "SettingProfileDetailPage", "UnlockPasswordPage" }, skipped.Order());
            // and the app goes on as it was: no page pushed, no dialog left open
            var screen = app.Home();
            Assert.Contains("[= menu]", screen);
            Assert.DoesNotContain("(a dialog waits", screen);
        }
    }
}
