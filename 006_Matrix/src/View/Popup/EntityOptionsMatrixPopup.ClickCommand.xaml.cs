/*
 * Presents a set of actions for one project as a popup, where each option layout fires one shared
 * command and a string parameter picks the action. ConfigureCommands must run before
 * ConfigurePropertys, because each layout is given whatever command object the field holds at the
 * moment of assignment. The handlers shown here take the project id from PopUpParameter, then open
 * the grid organizer, export and share the project, rename it, or store a picked photo as its
 * preview. Each handler catches its own exceptions and shows the message in a MatrixMessagePopup.
 */
using Matrix.Services;
using PCLStorage;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.View.Controls;
using Command = Xamarin.Forms.Command;

namespace Matrix.View.Popup
{
    public partial class EntityOptionsMatrixPopup : MatrixPopup
    {
        /// <summary>
        /// One command shared by every option layout; the layout's CommandParameter string selects
        /// the handler in the switch.
        /// </summary>
        private Command _clickCommand;

        public EntityOptionsMatrixPopup()
        {
            InitializeComponent();
            ConfigureCommands();
            // Runs after ConfigureCommands so the layouts receive the built command rather than
            // null.
            ConfigurePropertys();
        }

        private void ConfigureCommands()
        {
            _clickCommand = new Command((arg) =>
            {
                // Parameter strings must match those set in ConfigurePropertys exactly; an
                // unmatched string falls through and nothing happens, and a null argument throws
                // here.
                switch (arg.ToString())
                {
                    case "FirstGridClicked":
                        FirstGridClicked();
                        break;

                    case "PlayClicked":
                        PlayClicked();
                        break;

                    case "RenameClicked":
                        RenameClicked();
                        break;

                    case "SetPreviewImageClicked":
                        SetPreviewImageClicked();
                        break;

                    case "DuplicateClicked":
                        DuplicateProject();
                        break;

                    case "CopyToClicked":
                        SendProjectToClicked();
                        break;

                    case "ExportClicked":
                        ExportClicked();
                        break;

                    case "FirstGridButtonClicked":
                        SetProjectFirstGridClicked();
                        break;

                    case "DeleteClicked":
                        DeleteClicked();
                        break;

                    case "CloseClicked":
                        CloseClicked();
                        break;
                }
            });
        }

        /// <summary>
        /// The handlers are async void, so nothing outside awaits them; the try/catch here is the
        /// only place their errors are handled.
        /// </summary>
        private async void FirstGridClicked()
        {
            try
            {
                if (base.PopUpParameter != null)
                {
                    // The id is parsed from the parameter's text, so a boxed int or a numeric
                    // string both work; anything else does nothing and the popup stays open.
                    if (int.TryParse(base.PopUpParameter.ToString(), out int projectId))
                    {
                        EditGridOrganizerView editGridOrganizerView = new EditGridOrganizerView(projectId);
                        await Navigation.PushModalAsync(new MatrixNavegationBasicStack(editGridOrganizerView));
                        // The options popup is removed only after the organizer page has been
                        // pushed.
                        await PopupNavigation.Instance.RemovePageAsync(this);
                    }
                }
    
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new MatrixMessagePopup("Matrix", ex.Message.ToString()));
            }
        }

        private async void ExportClicked()
        {
            try
            {
                // The loader is disposed when the using block ends, whether export succeeds or
                // throws.
                using (var loader = new Matrix.View.Popup.MatrixLoader())
                {
                    await PopupNavigation.Instance.PushAsync(loader);
                    // The options popup is taken down before the export, so only the loader is
                    // visible while it runs.
                    await PopupNavigation.Instance.RemovePageAsync(this);

                    // A direct cast, unlike the parse in FirstGridClicked, so PopUpParameter must
                    // hold a boxed int; any other type throws InvalidCastException, which the
                    // catch handles.
                    var filePath = await MatrixProjectFileManager.ExportProjectAsync((int)base.PopUpParameter);

                    // The loader is removed only if a MatrixLoader is still on the popup stack,
                    // which avoids removing a page that is no longer there.
                    if (await PopupPageFinder.ValidatePopUpPageInstaceFirstOrDefault(typeof(Matrix.View.Popup.MatrixLoader)))
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                    }

                    ShareFileOptionsMatrixPopup shareFileOptionsMatrixPopup = new ShareFileOptionsMatrixPopup(filePath);
                    await PopupNavigation.Instance.PushAsync(shareFileOptionsMatrixPopup);
                }
            }
            catch (Exception ex)
            {
                // On failure the loader may still be showing; the most recent MatrixLoader on the
                // stack is removed before the error is shown, so the error is not hidden behind
                // it.
                var pendingLoader = PopupNavigation.Instance.PopupStack.OfType<Matrix.View.Popup.MatrixLoader>().LastOrDefault();
                if (pendingLoader != null)
                {
                    await PopupNavigation.Instance.RemovePageAsync(pendingLoader);
                }

                await PopupNavigation.Instance.PushAsync(new MatrixMessagePopup("Matrix", ex.Message.ToString()));
            }
        }

        private async void RenameClicked()
        {
            try
            {
                var projectName = await PopupPageFinder.SearchForMatrixInputPopupValue
                    (this, "Rename", "Enter new name.", "Rename", 0);
    
                // A null value means no name was returned, and the project is left unchanged.
                if (projectName != null)
                {
                    int projectId = (int)PopUpParameter;

                    Project currentProject = await App.Repository.GetItemProjectFromIdAsync(projectId);
                    List<Sample> currentSample = await App.Repository.GetItemsSampleFromIdProjectAsync(projectId);

                    // With samples, the files are deleted using the current paths and the project
                    // before its rename, each PathSample is cleared and saved, and the files are
                    // then recreated from the renamed project. Reordering these steps would run
                    // the deletion and recreation on different data.
                    if (currentSample.Count > 0)
                    {
                        // A sample whose PathSample is null makes ToString throw, and the rename
                        // stops before anything is deleted.
                        var collFilesPath = currentSample.Select(x => x.PathSample.ToString()).ToList();
                        await currentProject.DeleteProjectFiles(currentProject, currentSample, collFilesPath);

                        currentProject.Name = projectName;
                        currentSample.ForEach(x => x.PathSample = null);

                        await App.Repository.SaveProjectAsync(currentProject);
                        await App.Repository.SaveCollItemSampleAsync(currentSample);

                        await currentProject.CreateProjectFiles(currentProject, currentSample);
                    }
                    else
                    {
                        currentProject.Name = projectName;
                        await App.Repository.SaveProjectAsync(currentProject);
                    }

                    Popup.MatrixMessagePopup matrixMessagePopup = new MatrixMessagePopup("Matrix", "✓ - Renamed with successful.");
                    await PopupNavigation.Instance.PushAsync(matrixMessagePopup);
                    // The success message is pushed first and this popup is removed afterwards.
                    await PopupNavigation.Instance.RemovePageAsync(this);
                }
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new MatrixMessagePopup("Matrix", ex.Message.ToString()));
            }
        }

        private async void SetPreviewImageClicked()
        {
            try
            {
                // Returns null when the user cancels the picker, and in that case nothing is
                // saved.
                var result = await Xamarin.Essentials.MediaPicker.PickPhotoAsync();
    
                if (result != null)
                {
                    // The copy is named after the picked file's name, so File.Create overwrites
                    // any earlier local file with that name.
                    var newFile = PortableStorageLocalFile.GetLocalAssetsPath(result.FileName);
    
                    // Save the file into local storage
                    using (var stream = await result.OpenReadAsync())
                    using (var newStream = System.IO.File.Create(newFile))
                        await stream.CopyToAsync(newStream);
    
                    int projectId = (int)PopUpParameter;
    
                    Project currentProject = await App.Repository.GetItemProjectFromIdAsync(projectId);
    
                    // The project stores the path of the local copy, not the picker's original
                    // location.
                    currentProject.PreviewPath = newFile;
                
                    await App.Repository.SaveProjectAsync(currentProject);
    
                    Popup.MatrixMessagePopup matrixMessagePopup = new MatrixMessagePopup("Matrix", "✓ - Preview set with successful.");
    
                    // Unlike rename, this handler leaves the options popup open after it succeeds.
                    await PopupNavigation.Instance.PushAsync(matrixMessagePopup);
                }
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new MatrixMessagePopup("Matrix", ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Gives every option layout the same command plus a parameter string that selects its case
        /// in the switch of ConfigureCommands.
        /// </summary>
        private void ConfigurePropertys()
        {
            this.ShowGridsReactiveLayout.Command = this._clickCommand;

            // Showing grids sends "FirstGridClicked", which opens the grid organizer for this
            // project.
            this.ShowGridsReactiveLayout.CommandParameter = "FirstGridClicked";

        
            this.PlayReactiveLayout.Command = this._clickCommand;

            this.PlayReactiveLayout.CommandParameter = "PlayClicked";


            this.RenameReactiveLayout.Command = this._clickCommand;

            this.RenameReactiveLayout.CommandParameter = "RenameClicked";


            this.SetPreviewImageReactiveLayout.Command = this._clickCommand;

            this.SetPreviewImageReactiveLayout.CommandParameter = "SetPreviewImageClicked";


            this.DuplicateReactiveLayout.Command = this._clickCommand;

            this.DuplicateReactiveLayout.CommandParameter = "DuplicateClicked";


            this.CopyToReactiveLayout.Command = this._clickCommand;

            this.CopyToReactiveLayout.CommandParameter = "CopyToClicked";


            this.ExportReactiveLayout.Command = this._clickCommand;

            this.ExportReactiveLayout.CommandParameter = "ExportClicked";


            this.SetStartingGridReactiveLayout.Command = this._clickCommand;

            // Setting the starting grid sends "FirstGridButtonClicked", a separate case from
            // "FirstGridClicked", and is routed to SetProjectFirstGridClicked.
            this.SetStartingGridReactiveLayout.CommandParameter = "FirstGridButtonClicked";

            this.DeleteReactiveLayout.Command = this._clickCommand;

            this.DeleteReactiveLayout.CommandParameter = "DeleteClicked";


            this.CloseReactiveLayout.Command = this._clickCommand;

            // Close is bound the same way, so it is handled inside the same command switch as
            // every other option.
            this.CloseReactiveLayout.CommandParameter = "CloseClicked";
        }
    }
}
