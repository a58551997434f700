/*
 * Builds the app in a temporary folder, signs in a user, then constructs every concrete page and
 * popup type under the Matrix.View namespaces and reports the ones whose constructor throws. The
 * app is created while a StartupContext is current, so work it posts during startup runs at once
 * and its exceptions are kept out of the screen results. Each screen is built through its
 * constructor with the fewest parameters, fed by Argument. The test fails if fewer than 101
 * screens are found or any one fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests
{
    public class ScreensTests
    {
        // Runs what the app posts. Its startup goes on to the head's services (registered by the
        // head), so what that later part throws is kept apart from the screens.
        class StartupContext : SynchronizationContext
        {
            public readonly List<Exception> Thrown = new List<Exception>();
            /// <summary>
            /// Runs the callback before Post returns instead of queueing it, and catches what it
            /// throws so the posting code carries on.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); } catch (Exception e) { Thrown.Add(e); }
            }
        }

        // What a caller hands a screen: empty lists, empty text, the default of a value.
        static object Argument(ParameterInfo p)
        {
            var t = p.ParameterType;
            // A declared default comes first, so an optional bool defaulting to true gets true,
            // not false.
            if (p.HasDefaultValue) return p.DefaultValue;
            if (t == typeof(string)) return "";
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            // A generic interface such as IEnumerable<string> gets an empty List<string>; any
            // other class or interface gets null.
            if (t.IsInterface && t.IsGenericType) return Activator.CreateInstance(typeof(List<>).MakeGenericType(t.GetGenericArguments()[0]));
            return null;
        }

        [Fact]
        public Task EveryPageAndPopupOfTheViewsOpens()
        {
            // Forms must be initialised before Device dispatches to the main thread or any page is
            // built.
            Forms.Init();
            // The app and its screens on the app's main thread, as the platform shows them.
            return Device.InvokeOnMainThreadAsync(OpenEveryScreen);
        }

        static void OpenEveryScreen()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var previous = SynchronizationContext.Current;
            // Swapped in only around the App constructor and restored right after, so the screens
            // run on the original context.
            SynchronizationContext.SetSynchronizationContext(new StartupContext());
            new App(folder);
            SynchronizationContext.SetSynchronizationContext(previous);
            // The screens open for a signed-in user.
            var state = App.Container.Resolve<ICurrentStateService>();
            state.SetCurrentUser(new User { ID = "U1", Name = "Anna" });
            // Settings are built from an empty string before the view model is given them, so
            // screens that read the user's settings find them.
            state.SetCurrentUserSettings("");
            AppViewModel.App.UserDB = new UserViewModel { UserSettings = state.CurrentUserSettings };

            var screens = typeof(App).Assembly.GetTypes()
                .Where(t => t.Namespace != null && t.Namespace.StartsWith("Matrix.View") && !t.IsAbstract
                    && (typeof(Page).IsAssignableFrom(t) || typeof(Xamarin.CommunityToolkit.UI.Views.Popup).IsAssignableFrom(t)))
                .ToList();
            var failures = screens.Select(t =>
            {
                // When a type has several constructors, the one with the fewest parameters is
                // used.
                var ctor = t.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
                try
                {
                    ctor.Invoke(ctor.GetParameters().Select(Argument).ToArray());
                    return null;
                }
                catch (TargetInvocationException e)
                {
                    var x = e.InnerException;
                    while (x.InnerException != null) x = x.InnerException;
                    return t.Name + ": " + x.GetType().Name + " " + x.Message + " at " + x.StackTrace?.Split('\n').FirstOrDefault();
                }
            }).Where(f => f != null).ToList();

            // Guards against a filter that silently matches almost nothing and would pass with no
            // failures.
            Assert.True(screens.Count > 100, screens.Count + " screens");
            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }
    }
}
