/*
 * Boots the Xamarin.Forms application and then serves as the host that view models call back into.
 * The constructors run InitApp, which builds the IControl catalogue by reflection, points
 * AppViewModel's message delegates at ParseMessages and ParseMessagesAsync, registers services and
 * view models in a static Autofac container, migrates the database and finally awaits Load. Load
 * compares the version stored in version.dat with the package version to choose between an
 * UpdatingView and the AuthenticationPage. The public instance methods after that (navigation,
 * popups, folders, media upload, alerts) can be reached by name through those message delegates.
 * Two static helpers append diagnostics to error.log.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Newtonsoft.Json;
using PCLStorage;
using SkiaSharp;
using Microsoft.EntityFrameworkCore;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.View.Editor;
using Matrix.ViewModels;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Resources;
using Matrix.Shared.Services;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.AAC;
using Matrix.Shared.Interfaces.MatrixAI;
using Matrix.Shared.Interfaces.Repository;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Services.Core;
using Matrix.Shared.Services.Utility;
using Matrix.Shared.Utility.PictogramLicense;
using Matrix.Shared.ViewModels.Views;
using Matrix.View.Popup;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using AngleSharp.Text;
using Matrix.DataAccess;
using Matrix.DataAccess.Core;
using Matrix.DataAccess.UnitOfWork;
using Matrix.Helpers;
using Matrix.Shared.Models.DBModels;
using IContainer = Autofac.IContainer;
using File = System.IO.File;
using FileAccess = System.IO.FileAccess;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Windows.ApplicationModel;
using Windows.Storage;
using FileSystem = Xamarin.Essentials.FileSystem;
using Matrix.Shared.Utility.VoiceForPurpose;

namespace Matrix
{
    public partial class App : Application
    {
        /// <summary>
        /// Backing field for Culture; static, so every App instance and all static callers such as
        /// ChangeCulture share one value.
        /// </summary>
        private static string _culture;

        /// <summary>
        /// Built once at the end of InitApp's registrations and read statically afterwards, for
        /// example by isMatrixDBVersion; resolving from it before InitApp reaches Build would hit a
        /// null reference.
        /// </summary>
        public static IContainer Container;

        /// <summary>
        /// Static guard used only by PopupNavigationPush for the settings popup: true while a
        /// settings push is in progress, so a second request arriving meanwhile returns null
        /// instead of stacking another copy.
        /// </summary>
        private static bool processing;

        public static string Culture
        {
            get
            {
                return _culture;
            }
            set
            {
                _culture = value;
            }
        }
        /// <summary>
        /// Looked up through DependencyService on every access, so the platform implementation is
        /// not cached in this class.
        /// </summary>
        private IImageService _imageService => DependencyService.Get<IImageService>();

        /// <summary>
        /// Filled once in InitApp, keyed by full type name; entries can hold null for types that
        /// lack the EditorIControl attribute.
        /// </summary>
        public static Dictionary<string, IControlInfo> IControlsInfo { get; private set; }


        public byte[] ResizedBitmapBytes { get; set; }
        public byte[] ThumbedBitmapBytes { get; set; }

        /// <summary>
        /// Static slot for the text-to-speech engine, shared process-wide.
        /// </summary>
        public static ITextToSpeech CurrentTTS { get; set; }

        public Page gridEditorView { get; set; }
        public bool noSetPage { get; set; }

        /// <summary>
        /// Takes the culture from the thread's current culture name, such as "en-US", and then
        /// starts InitApp; because InitApp is async void, the constructor returns before Load has
        /// finished.
        /// </summary>
        public App(string DBPath = "")
        {
            Culture = System.Globalization.CultureInfo.CurrentCulture.Name;
            InitApp(DBPath);
        }

        /// <summary>
        /// Same start-up as the other constructor, but the culture is supplied by the caller
        /// instead of read from the system.
        /// </summary>
        public App(string DBPath = "", string culture = "en-US")
        {
            Culture = culture;
            InitApp(DBPath);
        }

        /// <summary>
        /// Start-up sequence whose order matters: the catalogue and AppViewModel delegates are set
        /// first, the container is built, the database is migrated, folders are requested, XAML is
        /// loaded and only then does Load pick the first page. Being async void, exceptions thrown
        /// after the first await are not observed by the constructor.
        /// </summary>
        private async void InitApp(string DBPath = "")
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            // Starts as an empty dictionary so IControlsInfo is not left null when the reflection
            // scan below throws and the exception is ignored.
            IControlsInfo = new Dictionary<string, IControlInfo>();

            try
            {
                // Selects each type in this assembly that implements an interface whose simple
                // name is IPlayerIControl, matching by name only and not by namespace, and keys it
                // by full type name; the value is produced by the type's EditorIControl attribute,
                // or is null when the attribute is missing, so readers must tolerate null values.
                IControlsInfo = Assembly.GetExecutingAssembly().GetTypes()
                .Where(w => w.GetInterfaces().Any(a => a.Name == "IPlayerIControl"))
                .ToDictionary(s => s.FullName,
                    v =>
                    {
                        var ContentAttribute = v.GetCustomAttribute<EditorIControl>();
                        if (ContentAttribute == null)
                        {
                            return null;
                        }
                        return ContentAttribute.ConvertToIControl(v);
                    });
            }
            catch (Exception)
            {
                // ignored
            }

            // Hands the same dictionary instance to AppViewModel, so both classes see one
            // catalogue.
            AppViewModel.IControlsInfo = IControlsInfo;
            // Folder always ends with a directory separator. An empty DBPath gives the root, so
            // Matrix.db resolves relative to that root.
            AppViewModel.Folder = DBPath + Path.DirectorySeparatorChar;
            // View models send Commands through these delegates; ParseMessages then invokes the
            // public method of this App whose name equals the enum member's name.
            AppViewModel.Messages = (command, parameters) => ParseMessages(command, parameters);
            AppViewModel.MessagesAsync = async (command, parameters) => await ParseMessagesAsync(command, parameters);
            // On Windows, a DBPath of C:\Data gives Folder C:\Data\ and a configuration database
            // at C:\Data\Matrix.db.
            AppViewModel.ConfigurationDBPath = Path.Combine(AppViewModel.Folder, "Matrix.db");
            var assembly = Assembly.GetExecutingAssembly();
            var builder = new ContainerBuilder();
            // One context instance answers requests for both MatrixDBContext and DbContext, so any
            // service asking for either type receives the same object and its change tracker.
            builder.RegisterType<MatrixDBContext>().AsSelf()
                .As<DbContext>().SingleInstance();
            builder.RegisterType<DatabaseMigrationService>().As<IDatabaseMigrationService>().SingleInstance();
            builder.RegisterType<EntityExportService>().As<IEntityExportService>().SingleInstance();
            builder.RegisterType<EntityImportService>().As<IEntityImportService>().SingleInstance();
            builder.RegisterType<CurrentStateService>().As<ICurrentStateService>().SingleInstance();
            builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();
            builder.RegisterType<CalibrationStarter>().As<ICalibrationStarter>().SingleInstance();
            builder.RegisterType<FileService>().As<IFileService>().SingleInstance();
            builder.RegisterType<UpdateUserService>().As<IUpdateUserService>().SingleInstance();
            builder.RegisterType<PluginUtilityService>().As<IPluginUtilityService>().SingleInstance();
            builder.RegisterType<StyleService>().As<IStyleService>().SingleInstance();
            // Registered without SingleInstance, so Autofac's default applies and each resolve of
            // IPlayerService creates a new PlayerService.
            builder.RegisterType<PlayerService>().As<IPlayerService>();
            builder.RegisterType<GrammarServiceAAC>().As<IGrammarServiceAAC>().SingleInstance();
            builder.RegisterType<MatrixAIService>().As<IMatrixAIService>().SingleInstance();
            builder.RegisterType<VoiceForPurposeService>().SingleInstance();
            builder.RegisterType<SymbolsService>().As<ISymbolsService>().SingleInstance();
            builder.RegisterType<WebImageSearchService>().As<IWebImageSearchService>().SingleInstance();
            builder.RegisterType<PictogramLicenseService>().As<IPictogramLicenseService>().SingleInstance();
            builder.RegisterType<UserService>().As<IUserService>().SingleInstance();
            builder.RegisterType<StructureSetService>().As<IStructureSetService>().SingleInstance();
            builder.RegisterType<StructureService>().As<IStructureService>().SingleInstance();
            builder.RegisterType<GridService>().As<IGridService>().SingleInstance();
            builder.RegisterType<CellContainerService>().As<ICellContainerService>().SingleInstance();
            builder.RegisterType<CellService>().As<ICellService>().SingleInstance();
            builder.RegisterType<ContentService>().As<IContentService>().SingleInstance();
            builder.RegisterType<ExecutionPluginService>().As<IExecutionPluginService>().SingleInstance();
            builder.RegisterType<ConfigurationService>().As<IConfigurationService>().SingleInstance();
            builder.RegisterType<PluginService>().As<IPluginService>().SingleInstance();
            builder.RegisterType<UnitOfWork>().As<IUnitOfWork>().SingleInstance();
            builder.RegisterType<ExecutionPluginRepository>().As<IExecutionPluginRepository>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<Matrix.Shared.Models.EntityBase>>().As<IGenericRepository<Matrix.Shared.Models.EntityBase>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<Matrix.Shared.Models.User>>().As<IGenericRepository<Matrix.Shared.Models.User>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<StructureSet>>().As<IGenericRepository<StructureSet>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<Structure>>().As<IGenericRepository<Structure>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<Matrix.Shared.Models.Grid>>().As<IGenericRepository<Matrix.Shared.Models.Grid>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<CellContainer>>().As<IGenericRepository<CellContainer>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<Matrix.Shared.Models.Cell>>().As<IGenericRepository<Matrix.Shared.Models.Cell>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<Matrix.Shared.Models.Content>>().As<IGenericRepository<Matrix.Shared.Models.Content>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<Matrix.Shared.Models.Plugin>>().As<IGenericRepository<Matrix.Shared.Models.Plugin>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<Matrix.Shared.Models.Style>>().As<IGenericRepository<Matrix.Shared.Models.Style>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<IControlInfo>>().As<IGenericRepository<IControlInfo>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<Configuration>>().As<IGenericRepository<Configuration>>().SingleInstance();
            builder.RegisterType<GenericRepositoryService<ExecutionPlugin>>().As<IGenericRepository<ExecutionPlugin>>().SingleInstance();
            // View models registered without SingleInstance are created fresh on every resolve,
            // while the singleton ones (ChooseUserViewModel, UserSettingsViewModel,
            // ImageManagementViewModel, GridEditorViewModel) keep their state across navigations.
            builder.RegisterType<AuthenticationViewModel>();
            // One instance: the user popups reach the page's view model (its selected user) through
            // the container.
            builder.RegisterType<ChooseUserViewModel>().SingleInstance();
            builder.RegisterType<UserSettingsViewModel>().SingleInstance();
            builder.RegisterType<CalibrationPageViewModel>();
            builder.RegisterType<ImageManagementViewModel>().SingleInstance();
            builder.RegisterType<StructureSetsViewModel>();
            builder.RegisterType<PlayerViewModel>();
            builder.RegisterType<ResourcesToDownloadViewModel>();
            builder.RegisterType<GridsViewModel>();
            builder.RegisterType<GridEditorViewModel>().SingleInstance();
            builder.RegisterType<PluginManagementViewModel>();
            builder.RegisterType<UpdatingViewModel>();
            builder.RegisterType<PluginsManager>().SingleInstance();
            // After Build, the registrations are fixed; adding a service later requires
            // registering it above this line.
            Container = builder.Build();
            // Applies pending EF Core migrations before anything reads the database; Load's
            // isMatrixDBVersion queries the User table and depends on the schema being current.
            Container.Resolve<MatrixDBContext>().Database.Migrate();
            CreateFolder("Profiles");
            // WebJS is the folder name that DownloadJsFiles later writes downloaded scripts into.
            CreateFolder("WebJS");
            // Loads App.xaml before Load assigns MainPage, so pages shown afterwards can use the
            // application-level resources.
            InitializeComponent();
            await Load();
        }

        /// <summary>
        /// Chooses the first page by comparing the stored version with the running package version:
        /// it returns early after opening an UpdatingView, and otherwise writes the current version
        /// to version.dat and shows the AuthenticationPage.
        /// </summary>
        private async Task Load()
        {
            // Fire-and-forget: the script downloads run on a background task, and Load continues
            // without waiting for them.
            DownloadJsFiles();
            // AppViewModel.App must exist before SetSoftwareVersion runs, because that method
            // writes the version only when App is not null.
            AppViewModel.App = new AppViewModel();
            AppViewModel.App.Init();

            SetSoftwareVersion();
            string filePath = Path.Combine(AppViewModel.Folder, "version.dat");

            try
            {
                // A missing or unreadable version.dat throws here and moves control to the catch
                // block; a file whose text does not parse leaves actualSaveVersion null, and a
                // null Version compares as lower than any target, so it is handled like the oldest
                // install.
                System.Version.TryParse(System.IO.File.ReadAllText(filePath), out Version actualSaveVersion);
                // If the package version fails to parse, actualVersion is null, every
                // "actualVersion > targetVersion" test below is false, and no update view opens.
                bool isActualVersion = System.Version.TryParse(AppViewModel.App.SoftwareVersion, out Version actualVersion);

                // 1.1.20.0
                Version targetVersion = new Version("1.1.20.0");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
                // 1.1.31.0
                targetVersion = new Version("1.1.31.0");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
                // 1.1.37.0
                targetVersion = new Version("1.1.37.0");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
                // 1.1.40.0
                targetVersion = new Version("1.1.40.0");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
                // 1.1.45.0
                targetVersion = new Version("1.1.45.0");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
                // 1.1.69.0
                targetVersion = new Version("1.1.69.0");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
                // 1.2.18.0
                targetVersion = new Version("1.2.18.0");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
                // 1.2.20.0
                targetVersion = new Version("1.2.20.0");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
                // 1.2.33.0
                targetVersion = new Version("1.2.33.0");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
                // 1.2.48.0
                targetVersion = new Version("1.2.48.0");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
                // 1.3.7.6
                targetVersion = new Version("1.3.7.6");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
                // 1.4.0.2
                targetVersion = new Version("1.4.0.2");
                if (actualSaveVersion <= targetVersion && actualSaveVersion < actualVersion && actualVersion > targetVersion)
                {
                    OpenUpdatingView(targetVersion, filePath);
                    return;
                }
            }
            catch (Exception ex)
            {
                Version.TryParse(AppViewModel.App.SoftwareVersion, out Version actualVersion);
                Version targetVersion = new Version("1.0.130.0");

                if (actualVersion > targetVersion)
                {
                    if (await isMatrixDBVersion() == false && isDBConfigurationVersion())
                    {
                        // Returning here skips the version.dat write below, so the stored version
                        // stays unchanged on this path.
                        OpenUpdatingView(targetVersion, filePath);
                        return;
                    }
                    else
                        AppViewModel.App.FirstInstallation = true;
                }

            }
            try
            {
                // From now on, later launches compare against this version; a failed write is only
                // logged to the console, so the next launch goes through the catch path again.
                System.IO.File.WriteAllText(filePath, AppViewModel.App.SoftwareVersion);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error while writing in the disk the file: " + ex.Message);
            }
            // questa azione viene comunque eseguita anche se la versione è la stessa
            NavigationPage nav = new NavigationPage(new AuthenticationPage());
            MainPage = nav;
        }

        /// <summary>
        /// Replaces the whole navigation root with the update page for the chosen target, which
        /// discards any existing navigation stack.
        /// </summary>
        private void OpenUpdatingView(Version targetVersion, string filePath)
        {
            ContentPage updatingView = new UpdatingView(targetVersion);
            // serve per mostrare la progressbar
            MainPage = new NavigationPage(updatingView);
        }

        private void SetSoftwareVersion()
        {
            PackageVersion version = Package.Current.Id.Version;
            if(AppViewModel.App != null)
                AppViewModel.App.SoftwareVersion = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }

        /// <summary>
        /// Reports true when the User table holds at least one row; an empty table means there is
        /// no user data in the current database.
        /// </summary>
        private async Task<bool> isMatrixDBVersion()
        {
            var users = await Container.Resolve<IGenericRepository<User>>().GetAllAsync();
            bool isMatrixDBVersion = users.Any();
            return isMatrixDBVersion;
        }

        /// <summary>
        /// Tests for the DBConfiguration.db file by an exact, case-sensitive comparison with the
        /// full paths returned by Directory.GetFiles for AppDataDirectory. A match is found only
        /// when AppViewModel.Folder spells the same directory as AppDataDirectory plus a separator;
        /// when the directory itself is missing, the result is false.
        /// </summary>
        private bool isDBConfigurationVersion()
        {
            string folderPath = FileSystem.AppDataDirectory;
            if (Directory.Exists(folderPath))
            {
                string[] files = Directory.GetFiles(folderPath);
                string startupPath = Path.Combine(AppViewModel.Folder, "DBConfiguration.db");
                return files.Contains(startupPath, StringComparer.Ordinal);
            }
            return false;

        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// Downloads each script in JavascriptClass.ScriptList one after another into
        /// LocalFolder\WebJS, using the script name as the local file name. The first failure ends
        /// the loop, so later scripts are not fetched; in both the success and the failure path,
        /// DisposeFtp runs exactly once.
        /// </summary>
        private void DownloadJsFiles()
        {
            Task.Run(async () =>
            {
                try
                {
                    foreach (var scr in JavascriptClass.ScriptList)
                    {
                        string localPath = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "WebJS", scr.ScriptName);

                        await FileDownloader.DownloadBlobFile($"Resources/JavascriptCode/{scr.ScriptName}", localPath);
                    }

                    // ✅ Now call once after all downloads are done
                    FileDownloader.DisposeFtp();
                }
                catch (Exception)
                {
                    // Even on failure, still dispose
                    FileDownloader.DisposeFtp();
                }
            });
        }

        /// <summary>
        /// Reflection dispatch: the name of the Commands member must equal the name of a public
        /// instance method on this class, and parameters must match that method's signature in
        /// count and type. An unmatched name makes GetMethod return null and Invoke throw, and
        /// overloaded names make GetMethod throw an ambiguity error.
        /// </summary>
        private object ParseMessages(Commands command, object[] parameters)
        {
            string methodName = Enum.GetName(typeof(Commands), command);
            return GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreReturn).Invoke(this, parameters);
        }

        /// <summary>
        /// Same name lookup as ParseMessages, but the invoked method's return value is awaited
        /// through dynamic, so the target must return an awaitable, such as PopupNavigationPush
        /// returning Task&lt;object&gt;.
        /// </summary>
        private async Task<object> ParseMessagesAsync(Commands command, object[] parameters)
        {
            string methodName = Enum.GetName(typeof(Commands), command);
            return await (dynamic)GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreReturn).Invoke(this, parameters);
        }

        /// <summary>
        /// Converts an enum member name to culture form by swapping underscores for hyphens, for
        /// example a member named en_US becomes "en-US".
        /// </summary>
        public static void ChangeCulture(Cultures newCulture)
        {
            Culture = newCulture.ToString().Replace("_", "-");
        }

        /// <summary>
        /// Stores the new culture, then, when more than one page is on the stack and the top page
        /// has no Parent, pops it and pushes the same instance back. The stored culture string is
        /// returned.
        /// </summary>
        public object ChangeLanguage(string newLanguage)
        {
            Culture = newLanguage;
            int NavigationStackCount = Current.MainPage.Navigation.NavigationStack.Count;
            Page actualPage = Current.MainPage.Navigation.NavigationStack.Last();
            if (NavigationStackCount > 1)
            {
                if (actualPage.Parent == null)
                {
                    actualPage.Navigation.PopAsync();
                    Current.MainPage.Navigation.PushAsync(actualPage);
                }
            }
            return Culture;
        }

        /// <summary>
        /// Reuses a page already on the stack whose ToString contains the key, moving it to the top
        /// after removing it and clearing its Parent. Otherwise it creates the type named by the
        /// key from this assembly. Any exception, such as an unknown type name or a page that does
        /// not implement IView, is written to the console and the method returns null.
        /// </summary>
        public object NavigationPush(object key, object parent, object bindingContext = null)
        {
            try
            {
                Page pageToPush = null;
                pageToPush = MainPage.Navigation.NavigationStack.Where(a => a.ToString().Contains(key.ToString()))?.FirstOrDefault();
                if (pageToPush == null)
                    pageToPush = (Page)Activator.CreateInstance(Assembly.GetExecutingAssembly().GetType(key.ToContext<string>()));
                else
                {
                    MainPage.Navigation.RemovePage(pageToPush);
                    pageToPush.Parent = null;
                }
                if (bindingContext != null)
                {
                    // The binding context passes through ToContext before it is assigned, so the
                    // page receives the converted form and not the raw argument.
                    pageToPush.BindingContext = bindingContext.ToContext();
                }
                MainPage.Navigation.PushAsync(pageToPush);
                return (IView)pageToPush;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// All three parameters are ignored; this pops the top page of the main stack and returns
        /// it.
        /// </summary>
        public async Task<object> NavigationPop(object key = null, object parent = null, object bindingContext = null)
        {
            return await MainPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Popup counterpart of NavigationPush: it reuses a matching popup from the popup stack or
        /// creates the named type, passing parent as the constructor argument when parent is
        /// non-empty. The settings popup is guarded by the static processing flag.
        /// </summary>
        public async Task<object> PopupNavigationPush(object key, object parent, object bindingContext = null)
        {
            bool isSettings = key.ToString() == "Matrix.View.Popup.SettingsPopup";

            if (processing && isSettings)
                return null;

            if (isSettings)
            {
                processing = true;
            }

            // A blank key returns null before any lookup; the settings guard cannot be left set
            // here, because a blank key is never the settings name.
            if (string.IsNullOrWhiteSpace(key.ToString()))
                return null;
            PopupPage popupToPush = null;
            popupToPush = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Where(a => a.ToString().Contains(key.ToString())).FirstOrDefault();
            if (popupToPush == null)
            {
                var executingAssembly = Assembly.GetExecutingAssembly();
                if (parent == null || string.IsNullOrEmpty(parent.ToString()))
                {
                    popupToPush = (PopupPage)Activator.CreateInstance(executingAssembly.GetType(key.ToContext<string>()));
                }
                else
                {
                    popupToPush = (PopupPage)Activator.CreateInstance(executingAssembly.GetType(key.ToContext<string>()), parent);
                }
            }
            else
            {
                // The existing popup is removed and its Parent cleared, so that pushing it again
                // below places it on top of the popup stack.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popupToPush);
                popupToPush.Parent = null;
            }
            if (bindingContext != null)
            {
                popupToPush.BindingContext = bindingContext.ToContext();
            }

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupToPush);
            var view = (IView)popupToPush;

            // The guard is released only after PushAsync completes, so repeated settings requests
            // during that await return null.
            if (isSettings)
                processing = false;

            return view;
        }

        /// <summary>
        /// Copies only when the source exists and returns true also when it does not. The result is
        /// false when File.Copy throws, for example because the destination already exists, since
        /// overwriting is not enabled.
        /// </summary>
        public async Task<bool> ElementCopy(string SourcePath, string DestinationPath)
        {
            try
            {
                if (System.IO.File.Exists(SourcePath))
                {
                    System.IO.File.Copy(SourcePath, DestinationPath);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lists the folders under AppViewModel.Folder and starts deleting each one whose name
        /// begins with "Set_" and matches no set's DBName with its trailing dots removed; for
        /// example, DBName "Set_12." keeps folder Set_12. The result is true once the loop
        /// finishes.
        /// </summary>
        public async Task<bool> DeleteOrphanSets(List<StructureSet> sets)
        {
            string path = AppViewModel.Folder;
            IFolderManager folderManager = DependencyService.Get<IFolderManager>();
            var folders = await folderManager.GetFoldersAsync(path);
            bool deleted = false;
            try
            {
                foreach (StorageFolder folder in folders)
                {
                    if (!sets.Any(s => s.DBName.TrimEnd('.') == folder.Name))
                    {
                        if (folder.Name.StartsWith("Set_"))
                            folderManager.DeleteFolderAsync(folder.Path);
                    }
                }
                deleted = true;
            } catch (Exception ex)
            {

            }
            return deleted;
        }

        /// <summary>
        /// Remembers every path passed to DeleteFolder during this App's lifetime.
        /// </summary>
        private List<string> DeletedSets { get; set; }
        /// <summary>
        /// A path already in DeletedSets returns false without touching the disk, even when the
        /// earlier attempt failed. Otherwise it deletes the folder's files, then the files of each
        /// direct subfolder, then those subfolders, and finally the folder itself; any exception
        /// gives false.
        /// </summary>
        public async Task<bool> DeleteFolder(string path)
        {
            DeletedSets = DeletedSets ?? new List<string>();
            if (DeletedSets.Any(s => s == path))
            {
                return false;
            }
            DeletedSets.Add(path);
            bool deleted = false;
            try
            {
                var folderToDelete = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync(path).ConfigureAwait(false);
                if (folderToDelete != null)
                {
                    var files = await folderToDelete.GetFilesAsync().ConfigureAwait(false);

                    var subFolders = await folderToDelete.GetFoldersAsync().ConfigureAwait(false);

                    if (files.Count > 0)
                    {
                        foreach (var file in files)
                        {
                            await file.DeleteAsync();
                        }
                    }

                    foreach (var folder in subFolders)
                    {
                        var subFiles = await folder.GetFilesAsync();
                        if (subFiles.Count > 0)
                        {
                            foreach (var file in subFiles)
                            {
                                await file.DeleteAsync();
                            }
                        }
                    }
                    foreach (var folder in subFolders)
                    {
                        await folder.DeleteAsync();
                    }
                    await folderToDelete.DeleteAsync();
                    deleted = true;
                }
            }
            catch (Exception ex)
            {
                deleted = false;
            }
            return deleted;
        }

        /// <summary>
        /// Parameters are ignored; this pops the top popup and always returns null.
        /// </summary>
        public async Task<object> PopupNavigationPop(object key = null, object parent = null, object bindingContext = null)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            return null;
        }

        /// <summary>
        /// Forwards the pushed page's type name to its ViewModelBase, if it has one, on the main
        /// thread.
        /// </summary>
        private void NavigationView_Pushed(object sender, NavigationEventArgs e)
        {
            ViewModelBase vm = e.Page.BindingContext as ViewModelBase;
            string name = e.Page.GetType().Name;
            if (vm != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    vm.NavigationPush(name);
                });
            }
        }

        /// <summary>
        /// The view model is captured in a local before BindingContext is cleared, so the queued
        /// NavigationPop call still reaches it after the page lets it go.
        /// </summary>
        private void NavigationView_Popped(object sender, NavigationEventArgs e)
        {
            ViewModelBase vm = e.Page.BindingContext as ViewModelBase;
            string name = e.Page.GetType().Name;
            if (vm != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    vm.NavigationPop(name);
                });
            }
            e.Page.BindingContext = null;
        }

        /// <summary>
        /// Shows an action sheet on the top page of the main navigation stack, or on MainPage
        /// itself when there is no stack, and completes with the caption of the button the user
        /// chose. The dialog is marshalled to the main thread, and a TaskCompletionSource carries
        /// the answer back to the awaiting caller.
        /// </summary>
        public async Task<string> DisplayAlert(string title, string cancel, string destruction, params string[] buttons)
        {
            Page page;
            var result = new TaskCompletionSource<string>();
            try
            {
                page = Application.Current.MainPage;
                if (page.Navigation?.NavigationStack != null)
                {
                    page = page.Navigation.NavigationStack.LastOrDefault();
                }
                Device.BeginInvokeOnMainThread(async () =>
                {
                    result.SetResult(await page.DisplayActionSheet(title, cancel, destruction, buttons));
                });
            }
            catch (Exception ex)
            {
            }
            return await result.Task;
        }

        /// <summary>
        /// Reads the named manifest resource from this assembly into memory. A blank path or a
        /// resource that does not exist gives null, because a missing resource stream throws here
        /// and the exception is ignored.
        /// </summary>
        public async Task<ImageSource> EmbeddedImageLoader(string embeddedImagePath)
        {
            ImageSource imageSource = null;
            byte[] imageBytes = null;
            Assembly assembly;
            try
            {
                assembly = Assembly.GetExecutingAssembly();
                if (!string.IsNullOrWhiteSpace(embeddedImagePath))
                {
                    using (var SourceStream = assembly.GetManifestResourceStream(embeddedImagePath))
                    {
                        imageBytes = new byte[SourceStream.Length];
                        await SourceStream.ReadAsync(imageBytes, 0, (int)SourceStream.Length);
                    }
                    // The factory wraps the same byte array in a new MemoryStream on every call,
                    // so the image source can be read more than once.
                    imageSource = ImageSource.FromStream(() => new MemoryStream(imageBytes));
                }
            }
            catch (Exception ex)
            {

            }
            return imageSource;
        }

        /// <summary>
        /// Same read as EmbeddedImageLoader, returning the raw bytes, or null for a blank path or a
        /// missing resource.
        /// </summary>
        public async Task<byte[]> EmbeddedFileToStream(string embeddedFilePath)
        {
            byte[] imageBytes = null;
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                if (!string.IsNullOrWhiteSpace(embeddedFilePath))
                {
                    using (var SourceStream = assembly.GetManifestResourceStream(embeddedFilePath))
                    {
                        imageBytes = new byte[SourceStream.Length];
                        await SourceStream.ReadAsync(imageBytes, 0, (int)SourceStream.Length);
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return imageBytes;
        }

        /// <summary>
        /// Requests the set folder first and then its subfolders, parents before children, using
        /// backslash-separated relative names; the result is always true.
        /// </summary>
        public async Task<bool> DBFolderCreator(string FolderName)
        {
            CreateFolder(FolderName);
            CreateFolder(FolderName + @"\Downloads");
            CreateFolder(FolderName + @"\Media");
            CreateFolder(FolderName + @"\Media\Images");
            CreateFolder(FolderName + @"\Media\Documents");
            CreateFolder(FolderName + @"\Media\Video");
            return true;
        }

        /// <summary>
        /// Wraps UtilityMethods.CreateFolder and turns any exception into a null result.
        /// </summary>
        public async Task<IFolder> CreateFolder(string FolderName)
        {
            try
            {
                return await UtilityMethods.CreateFolder(FolderName);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public void CreateProfileFolder(string FolderName)
        {
            UtilityMethods.CreateProfileFolder(FolderName);
        }

        #region Upload media
        /// <summary>
        /// Lets the user pick an image with one of the listed extensions and stores it under a new
        /// GUID name that keeps the original extension, or ".jpeg" when there is none; for example,
        /// Cat.WEBP becomes &lt;guid&gt;.WEBP before conversion. It returns the stored path, or an
        /// empty string when the pick is cancelled or the store fails.
        /// </summary>
        public async Task<string> ImageUpload(string destinationPath)
        {
            FileData fileData = null;
            fileData = await CrossFilePicker.Current.PickFile(new string[] { ".png", ".jpg", ".jpeg", ".gif", ".tiff", ".tif", ".bmp", ".webp", ".heic", ".heif", ".ico", ".avif" });
            if (fileData == null)
            {
                return String.Empty;
            }
            // assign original file extension
            var ext = Path.GetExtension(fileData.FileName); 
            // The GUID name prevents collisions with earlier uploads in the same destination
            // folder.
            var newImageName = Guid.NewGuid().ToString() + (string.IsNullOrEmpty(ext) ? ".jpeg" : ext);

            using var ms = new MemoryStream(fileData.DataArray, writable: false);
            string resultPath;
            // Now call the unified method:
            resultPath = await ConvertAndStoreImage(ms, destinationPath, newImageName);
            if (string.IsNullOrEmpty(resultPath))
                return string.Empty;
            return resultPath;
        }

        // Unified method that converts input→JPEG (if necessary) and saves to disk.
        // 'inputImageStream': raw bytes of the picked file (could be .webp, .tiff, .heic, etc.)
        // 'destinationImagePath': your folder on disk.
        // 'imageName': final name *with* original extension (e.g. "Foo.WEBP" or "Bar.HEIC").
        public async Task<string> ConvertAndStoreImage(MemoryStream inputImageStream, string destinationImagePath, string imageName)
        {
            try
            {
                // 1) Basic validations
                if (inputImageStream == null || inputImageStream.Length == 0)
                    throw new InvalidDataException("ImageIsEmpty");

                // The limit is decimal: 10,000,000 bytes. A 10 MiB file (10,485,760 bytes) is
                // therefore rejected.
                const long MaxSize = 10L * 1000 * 1000;
                if (inputImageStream.Length > MaxSize)
                    throw new InvalidDataException("FileSizeTooLarge");

                // The messages of these InvalidDataExceptions serve as translation keys: the catch
                // block below passes them through TranslateConverter before showing them.
                if (string.IsNullOrWhiteSpace(destinationImagePath))
                    throw new InvalidDataException("DestinationPathIsEmpty");
                if (string.IsNullOrWhiteSpace(imageName))
                    throw new InvalidDataException("ImageNameIsEmpty");

                // Ensure the target directory exists
                Directory.CreateDirectory(destinationImagePath);

                // 2) Read the whole stream and let the image service convert it when needed
                var inputBytes = inputImageStream.ToArray(); // read entire stream into memory
                (inputBytes, imageName) = await _imageService.ConvertIfNeededToJpegAsync(inputBytes, imageName);
                // Determine the extension after the conversion.
                var originalExt = Path.GetExtension(imageName).ToLowerInvariant();
                byte[] outputBytes;
                string finalFileName;

                // If user selected something else (WEBP/TIFF/HEIC/etc.), re‑encode to JPEG via SkiaSharp.
                if (originalExt == ".png" || originalExt == ".jpg" || originalExt == ".jpeg")
                {
                    // PNG/JPEG: byte-for-byte copy with the same name.
                    outputBytes = inputBytes;
                    finalFileName = imageName;
                }
                else
                {
                    // Decode the source image (any format SkiaSharp supports) and re‑encode as JPEG.
                    using (var inStream = new MemoryStream(inputBytes, writable: false))
                    using (var decoded = SKBitmap.Decode(inStream))
                    {
                        if (decoded == null)
                        {
                            // If decoding fails, it means the file was corrupted or truly unsupported.
                            throw new InvalidDataException("Unsupported format or corrupted file.");
                        }

                        // Encode to a JPEG in memory:
                        using (var image = SKImage.FromBitmap(decoded))
                        {
                            using (var jpegData = image.Encode(SKEncodedImageFormat.Jpeg, quality: 90))
                            {
                                outputBytes = jpegData.ToArray();
                                // The image service decides the final name; the extension is
                                // replaced to match the JPEG bytes now being written.
                                finalFileName = _imageService.NormalizeExtensionToJpeg(imageName);
                            }
                        }
                    }
                }

                // 4) Write the final bytes to disk
                string outPath = Path.Combine(destinationImagePath, finalFileName);
                // FileMode.Create replaces any file of the same name, and FileShare.None keeps
                // others from opening it while it is written.
                using (var fs = new FileStream(outPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    await fs.WriteAsync(outputBytes, 0, outputBytes.Length).ConfigureAwait(false);
                }
                return outPath;
            }
            catch (Exception ex)
            {
                // Only InvalidDataException messages are translated; for any other exception the
                // raw message is shown. Either way, the user sees an alert and the caller gets
                // null, which ImageUpload turns into an empty string.
                string errorMsg = ex.Message;
                var translator = Application.Current.Resources["TranslateConverter"] as TranslateConverter;
                if (ex is InvalidDataException)
                {
                    errorMsg = translator.Convert(ex.Message, null, null, null).ToString();
                }
                await Matrix.MainPage.DisplayAlert(translator.Convert("Error", null, null, null).ToString(), errorMsg, "OK");
                return null;
            }
        }

        /// <summary>
        /// Picks any file and writes it under its original name into DestinationPath, replacing an
        /// existing file of that name. Unlike ImageUpload, it returns only the file name and not
        /// the full path; a cancelled pick gives an empty string.
        /// </summary>
        public async Task<string> UploadFile(string DestinationPath)
        {
            FileData fileData = null;
            fileData = await CrossFilePicker.Current.PickFile();
            if (fileData != null)
            {
                var fileName = fileData.FileName;
                var fileBytes = fileData.DataArray;
                File.WriteAllBytes(Path.Combine(DestinationPath, fileName), fileBytes);
                return fileName;
            }
            return String.Empty;
        }

        #region IPicturePickerService

        /// <summary>
        /// Always returns null.
        /// </summary>
        public Stream GetStream()
        {
            return null;
        }

        #endregion IPicturePickerService

        #endregion Upload media

        /// <summary>
        /// Appends a block with a round-trip ("o" format) timestamp and the message to error.log in
        /// the app's local folder, creating the file if needed; any failure is ignored.
        /// </summary>
        public static async Task LogMessageAsync(string message)
        {
            try
            {
                var file = await Windows.Storage.ApplicationData.Current.LocalFolder.CreateFileAsync("error.log", Windows.Storage.CreationCollisionOption.OpenIfExists);
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("----- Log Message -----");
                sb.AppendLine("Timestamp: " + DateTime.Now.ToString("o"));
                sb.AppendLine("Message: " + message);
                sb.AppendLine();
                await Windows.Storage.FileIO.AppendTextAsync(file, sb.ToString());
            }
            catch { }
        }

        /// <summary>
        /// Appends one block per exception in the InnerException chain, numbered from level 0
        /// outward, then keeps the log under 50 MiB (52,428,800 bytes); any failure is ignored.
        /// </summary>
        public static async Task LogExceptionAsync(Exception ex)
        {
            try
            {
                var file = await Windows.Storage.ApplicationData.Current.LocalFolder.CreateFileAsync("error.log", Windows.Storage.CreationCollisionOption.OpenIfExists);
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("----- Exception Occurred -----");
                sb.AppendLine("Timestamp: " + DateTime.Now.ToString("o"));
                var current = ex;
                int depth = 0;
                // Each pass writes one exception and then moves to its inner exception; the
                // separator line is written only when another level follows.
                while (current != null)
                {
                    sb.AppendLine($"Exception Level {depth}: {current.GetType().FullName}");
                    sb.AppendLine("Message: " + current.Message);
                    sb.AppendLine("StackTrace:");
                    sb.AppendLine(current.StackTrace ?? "<no stack trace>");
                    current = current.InnerException;
                    depth++;
                    if (current != null)
                        sb.AppendLine("----- Inner Exception -----");
                }
                sb.AppendLine();
                await Windows.Storage.FileIO.AppendTextAsync(file, sb.ToString());
                var props = await file.GetBasicPropertiesAsync();
                // While the file is over the limit, the older first half of its lines is dropped
                // and the newer half is rewritten; for example, 120,000 lines become the last
                // 60,000, and the size is checked again.
                while (props.Size > 52428800)
                {
                    var lines = await Windows.Storage.FileIO.ReadLinesAsync(file);
                    int half = lines.Count / 2;
                    var halfLines = lines.Skip(half);
                    await Windows.Storage.FileIO.WriteLinesAsync(file, halfLines);
                    props = await file.GetBasicPropertiesAsync();
                }
            }
            catch { }
        }
    }
}
