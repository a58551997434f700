/*
 * Tests the data layer on fresh SQLite databases: migrations against the model, repository round
 * trips, and a style insert followed by a user update. It also tests the grammar service on its
 * own, with Italian verbs and Russian nouns. NewDatabase points the configuration path at a new
 * temporary folder before each context is made. GrammarFor sets up Xamarin.Forms and puts a
 * TranslateConverter in a new Application's resources before building the service.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.DataAccess.UnitOfWork;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Models.DBModels;
using Matrix.Shared.Services;
using Matrix.Shared.Utility.VerbConjugation;
using Matrix.Shared.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xamarin.Forms;
using Xunit;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;

// Application.Current is one per process: the tests that set it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Matrix.Tests
{
    public class MatrixCoreTests
    {
        static MatrixDBContext NewDatabase()
        {
            // The path is set before the context is created, so each context opens its own new
            // file; Migrate then applies every migration to it.
            AppViewModel.ConfigurationDBPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Matrix.db");
            var db = new MatrixDBContext();
            db.Database.Migrate();
            return db;
        }

        static GrammarServiceAAC GrammarFor(Language language)
        {
            Forms.Init();
            new Application().Resources["TranslateConverter"] = new TranslateConverter();
            var state = new CurrentStateService();
            state.SetCurrentUserSettings("");
            state.CurrentUserSettings.UserPredictionLanguage = language;
            return new GrammarServiceAAC(state);
        }

        [Fact]
        public void MigrationsCreateEveryTableAndColumnOfTheModelSnapshot()
        {
            using var db = NewDatabase();
            var connection = db.Database.GetDbConnection();
            foreach (var entity in db.GetService<IMigrationsAssembly>().ModelSnapshot.Model.GetEntityTypes())
            {
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT name FROM pragma_table_info(@table)";
                var table = command.CreateParameter();
                table.ParameterName = "@table";
                table.Value = entity.GetTableName();
                command.Parameters.Add(table);
                var columns = new List<string>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        columns.Add(reader.GetString(0));
                foreach (var property in entity.GetProperties())
                    Assert.Contains(property.GetColumnName(), columns);
            }
            // No migration is left unapplied after Migrate.
            Assert.Empty(db.Database.GetPendingMigrations());
            // The entities as the code maps them have nothing the migrations left out.
            Assert.False(db.GetService<IMigrationsModelDiffer>().HasDifferences(db.GetService<IMigrationsAssembly>().ModelSnapshot.Model, db.Model));
        }

        [Fact]
        public async Task UserStructureSetAndGridWithCellsRoundTrip()
        {
            using var db = NewDatabase();
            var users = new GenericRepositoryService<User>(db);
            var sets = new GenericRepositoryService<StructureSet>(db);
            Assert.NotNull(await users.InsertAsync(new User { ID = "U1", Name = "Anna" }));
            Assert.NotNull(await sets.InsertAsync(new StructureSet { ID = "S1", Name = "Home", Path = "Home", User_ID = "U1" }));

            var user = await users.GetByIdAsync("U1");
            user.Name = "Bea";
            await users.UpdateAsync(user.ID, user);
            Assert.Equal("Bea", (await users.GetByIdAsync("U1")).Name);
            // The set is found by name and still points at its user.
            Assert.Equal("U1", (await sets.SearchAsync(s => s.Name == "Home")).Single().User_ID);

            Assert.NotNull(await new GenericRepositoryService<Grid>(db).InsertAsync(new Grid { ID = "G1", Name = "Main" }));
            Assert.NotNull(await new GenericRepositoryService<CellContainer>(db).InsertAsync(new CellContainer { ID = "C1", Name = "Box", Grid_ID = "G1" }));
            var cells = new GenericRepositoryService<Cell>(db);
            await cells.InsertRangeAsync(new List<Cell> { new Cell { ID = "X1", Name = "yes", CellContainer_ID = "C1" }, new Cell { ID = "X2", Name = "no", CellContainer_ID = "C1" } });
            var builder = new ContainerBuilder();
            builder.RegisterType<CurrentStateService>().As<ICurrentStateService>();
            // The shared app's work may still be running on its own container: it is given back after the read.
            var appContainer = App.Container;
            App.Container = builder.Build();
            var grid = await new UnitOfWork(db).GridRepository.GetAsync("G1");
            App.Container = appContainer;
            // Names are sorted because the test does not fix the order in which the cells are
            // read.
            Assert.Equal(new[] { "no", "yes" }, grid.CellContainers.Single().Cells.Select(c => c.Name).OrderBy(n => n));

            // Deleting by ID leaves GetByIdAsync returning null for each one.
            await cells.DeleteAsync("X2");
            await sets.DeleteAsync("S1");
            await users.DeleteAsync("U1");
            Assert.Null(await cells.GetByIdAsync("X2"));
            Assert.Null(await sets.GetByIdAsync("S1"));
            Assert.Null(await users.GetByIdAsync("U1"));
        }

        [Fact]
        public async Task AUserGivenAStyleIsThenUpdated()
        {
            using var db = NewDatabase();
            var users = new GenericRepositoryService<User>(db);
            await users.InsertAsync(new User { ID = "U1", Name = "Anna" });
            var builder = new ContainerBuilder();
            builder.RegisterType<CurrentStateService>().As<ICurrentStateService>();
            var appContainer = App.Container;
            App.Container = builder.Build();
            // Here the app's container is given back as soon as the unit of work exists, before
            // any of its calls.
            var work = new UnitOfWork(db);
            App.Container = appContainer;
            // As the update's steps do: a default style for the user, then the user's settings rewritten.
            await work.CellStyleRepository.InsertAsync("U1", new CellStyle { ID = "ST1" });
            await work.CompleteAsync();
            var user = await users.GetByIdAsync("U1");
            user.Name = "Bea";
            await users.UpdateAsync(user.ID, user);
            Assert.Equal("Bea", (await users.GetByIdAsync("U1")).Name);
        }

        [Fact]
        public void GrammarServiceConjugatesWithAOneTimePersonaThenThePersistentOne()
        {
            var grammar = GrammarFor(Language.Italiano);

            // SetPersona applies to one conjugation only: first plural gives mangiamo, and the
            // next call is back to first singular, mangio.
            grammar.SetPersona(Persona.FirstPlural);
            Assert.Equal("mangiamo", grammar.ConjugateVerb("mangiare", true));
            Assert.Equal("mangio", grammar.ConjugateVerb("mangiare", true));

            // The mood and tense are set with true and stay. SwitchPlural turns first singular
            // into first plural, so cerchi, already a conjugated form, is taken to cercare and
            // comes back as cercavamo.
            grammar.SetMoodAndTense(new MoodAndTense("indicativo", "imperfetto"), true);
            grammar.SwitchPlural();
            Assert.Equal("cercavamo", grammar.ConjugateVerb("cerchi"));
            Assert.Equal("cercare", grammar.ConjugateToInfinitive("cercheremo"));
            // A word that is not a verb returns ToDisplayWhenNotConjugatable instead of a form.
            Assert.Equal(VerbConjugatorBase.ToDisplayWhenNotConjugatable, grammar.ConjugateVerb("blu"));
        }

        [Fact]
        public void GrammarServiceDeclinesRussianNounsIntoTheChosenCaseAndNumber()
        {
            var grammar = GrammarFor(Language.Русский);

            // Accusative is set with true and stays; instrumental, set below without it, is used
            // once.
            grammar.SetGrammarCase(GrammarCase.Accusative, true);
            Assert.Equal("большую кошку", grammar.ConjugateNoun("большая кошка"));
            grammar.SetGrammarCase(GrammarCase.Instrumental);
            grammar.SwitchPlural();
            Assert.Equal("книгами", grammar.ConjugateNoun("книга", true));
            // The one-time instrumental was used up by книгами, so the persistent accusative
            // applies in the plural that SwitchPlural kept: книги.
            Assert.Equal("книги", grammar.ConjugateNoun("книга"));
            // An adjective before an animate noun takes the genitive form in the accusative plural.
            Assert.Equal("больших кошек", grammar.ConjugateNoun("большая кошка"));
            // Verbs take the plural too: first plural present, читаем.
            Assert.Equal("читаем", grammar.ConjugateVerb("читать"));
        }
    }
}
