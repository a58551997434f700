using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.View.Editor;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests
{
    /// <summary>What the platform does for the app's pages (appearing, alerts) and the pointer the app reads.</summary>
    [Collection("Process environment")]
    public class PlatformTests
    {
        /// <summary>The shared app, the current one again (another test may have created an application since).</summary>
        static async Task<App> CurrentApp()
        {
            var app = await HeadTests.SharedApp.Value;
            Application.Current = app;
            return app;
        }

        [Fact]
        public async Task PagePushedByNavigateTo_RunsItsOnAppearing()
        {
            var app = await CurrentApp();
            var user = new User { ID = Guid.NewGuid().ToString(), Name = "Appearing" };
            var set = new StructureSet { ID = Guid.NewGuid().ToString(), Name = "Shown", User_ID = user.ID, PreviewImage = "AutoStructurePreview.png" };
            set.DBName = "Set_" + set.ID;
            await App.Container.Resolve<IGenericRepository<User>>().InsertAsync(user);
            await App.Container.Resolve<IGenericRepository<StructureSet>>().InsertAsync(set);
            var navigation = App.Container.Resolve<INavigationService>();

            await navigation.NavigateTo(() => StructureSetsView.CreateInstance(user.ID));
            try
            {
                // Its OnAppearing loads the user's sets into the view model.
                var page = Assert.IsType<StructureSetsView>(MatrixHost.Program.ShownPage(app));
                var sets = page.BindingContext.GetType().GetProperty("StructureSetsList");
                for (int i = 0; sets.GetValue(page.BindingContext) == null && i < 100; i++) await Task.Delay(100);
                Assert.Equal("Shown", Assert.Single((IEnumerable<StructureSet>)sets.GetValue(page.BindingContext)).Name);
            }
            finally { await navigation.PopAsync(); }
        }

        [Fact]
        public async Task AlertOfTheShownPage_IsPrintedAndDismissed()
        {
            var app = await CurrentApp();
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                // The app's action sheet: the cancel button, else the first.
                Assert.Equal("Keep", await app.DisplayAlert("Grid", "Keep", null, "Delete", "Rename"));
                Assert.Equal("Delete", await app.DisplayAlert("Grid", null, null, "Delete", "Rename"));
                // A question of the shown page: dismissed, so not accepted.
                Assert.False(await MatrixHost.Program.ShownPage(app).DisplayAlert("Update", "Update now?", "Yes", "No"));
            }
            finally { Console.SetOut(console); }
            Assert.Contains("Grid [Delete] [Rename] [Keep] -> Keep", printed.ToString());
            Assert.Contains("Update: Update now? [Yes] [No] -> No", printed.ToString());
        }

        [Fact]
        public void GazeInput_StartsOnThePointer()
        {
            // The player starts it as it loads a grid (ConsoleLinker.SetIsComputerControlGrid); it reads the pointer through user32.
            Assert.NotNull(GazeInputManager.Instance);
        }
    }
}
