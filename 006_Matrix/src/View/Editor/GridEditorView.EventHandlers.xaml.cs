/*
 * Event handlers for the grid editor view. They keep the editor's AutoResizeGrid laid out for the
 * ComputerControl grid type and tear down shape containers when grid cells are removed. They also
 * pass cards-list drag and drop, text edits and checkbox changes on to the GridEditorViewModel
 * held in BindingContext. When the view model reports a new working grid, the PropertyChanged
 * subscription moves from the old grid to the new one. The cards list item count enables or
 * disables the folder panel, and that enabled state in turn opens or closes it.
 */
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Shared.Utility.Descriptors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = Matrix.Shared.Models.Grid;
using ExtendedControls.ExtCollectionView.XForms.EventArgs;

using DropEventArgs = ExtendedControls.ExtCollectionView.XForms.EventArgs.DropEventArgs;
// ReSharper disable CheckNamespace
namespace Matrix.View.Editor
// ReSharper restore CheckNamespace
{
    public partial class GridEditorView : DisposableContent
    {
        /// <summary>
        /// Maps each of the nine GridPosition values to a vertical and a horizontal LayoutOptions
        /// pair. Top and Bottom pick Start and End vertically, Left and Right pick Start and End
        /// horizontally, and a missing word means Center. For example, BottomLeft gives
        /// VerticalOptions End and HorizontalOptions Start. Any other value leaves the current
        /// options untouched.
        /// </summary>
        private void SetGridPositionInEditorComputerControl(GridPosition gridPosition)
        {
            switch (gridPosition)
            {
                case GridPosition.TopLeft:
                    AutoResizeGrid.VerticalOptions = LayoutOptions.Start;
                    AutoResizeGrid.HorizontalOptions = LayoutOptions.Start;
                    break;
                case GridPosition.TopCenter:
                    AutoResizeGrid.VerticalOptions = LayoutOptions.Start;
                    AutoResizeGrid.HorizontalOptions = LayoutOptions.Center;
                    break;
                case GridPosition.TopRight:
                    AutoResizeGrid.VerticalOptions = LayoutOptions.Start;
                    AutoResizeGrid.HorizontalOptions = LayoutOptions.End;
                    break;
                case GridPosition.Left:
                    AutoResizeGrid.VerticalOptions = LayoutOptions.Center;
                    AutoResizeGrid.HorizontalOptions = LayoutOptions.Start;
                    break;
                case GridPosition.Center:
                    AutoResizeGrid.VerticalOptions = LayoutOptions.Center;
                    AutoResizeGrid.HorizontalOptions = LayoutOptions.Center;
                    break;
                case GridPosition.Right:
                    AutoResizeGrid.VerticalOptions = LayoutOptions.Center;
                    AutoResizeGrid.HorizontalOptions = LayoutOptions.End;
                    break;
                case GridPosition.BottomLeft:
                    AutoResizeGrid.VerticalOptions = LayoutOptions.End;
                    AutoResizeGrid.HorizontalOptions = LayoutOptions.Start;
                    break;
                case GridPosition.BottomCenter:
                    AutoResizeGrid.VerticalOptions = LayoutOptions.End;
                    AutoResizeGrid.HorizontalOptions = LayoutOptions.Center;
                    break;
                case GridPosition.BottomRight:
                    AutoResizeGrid.VerticalOptions = LayoutOptions.End;
                    AutoResizeGrid.HorizontalOptions = LayoutOptions.End;
                    break;
            }
        }

        /// <summary>
        /// Moves the WorkingGrid_PropertyChanged subscription from the outgoing grid to the
        /// incoming one, so property changes on a replaced grid no longer re-layout the editor.
        /// </summary>
        private void GridEditorVM_WorkingGridChanged(object sender,
            Shared.Utility.Events.PropertyValueChangedEventArgs<object> e)
        {
            if (e.OldValue is Grid oldGrid)
            {
                oldGrid.PropertyChanged -= WorkingGrid_PropertyChanged;
            }

            if (e.NewValue is Grid newGrid)
            {
                // Removing before adding stops the handler from being attached twice when the new
                // grid already carries the subscription.
                newGrid.PropertyChanged -= WorkingGrid_PropertyChanged;
                newGrid.PropertyChanged += WorkingGrid_PropertyChanged;
            }
        }

        private void WorkingGrid_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these properties change the grid's size or shape, so only they trigger sizing
            // plus positioning.
            if (e.PropertyName == nameof(Grid.GridType) || e.PropertyName == nameof(Grid.Rows) ||
                e.PropertyName == nameof(Grid.Columns) || e.PropertyName == nameof(Grid.GridZoomFactor))
            {
                var context = BindingContext;
                {
                    if (context is GridEditorViewModel gridEditorVM)
                    {
                        if (gridEditorVM?.SelectedGridType == GridType.ComputerControl)
                        {
                            // Sizing runs before positioning because the alignment is applied to
                            // the freshly sized grid. Both are posted to the main thread and run
                            // later, after this handler has already returned.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetGridSizeInEditorComputerControl();
                                SetGridPositionInEditorComputerControl(gridEditorVM.SelectedGridPosition);
                            });

                            return;
                        }

                        // Any other grid type stretches to fill the available space, which undoes
                        // the alignment left behind by an earlier ComputerControl layout.
                        AutoResizeGrid.VerticalOptions = LayoutOptions.Fill;
                        AutoResizeGrid.HorizontalOptions = LayoutOptions.Fill;
                    }
                }
            }
            else if (e.PropertyName == "GridPosition" &&
                     BindingContext is GridEditorViewModel gridEditorVM2 &&
                     gridEditorVM2.SelectedGridType == GridType.ComputerControl)
            {
                // A position-only change needs no resize, so only the alignment is reapplied. This
                // branch matches the literal name "GridPosition" and acts only in ComputerControl
                // mode.
                SetGridPositionInEditorComputerControl(gridEditorVM2.SelectedGridPosition);
            }
        }

        /// <summary>
        /// Disposes the container, then its ContentManager, then the manager's current control when
        /// that control is disposable. It then clears the CurrentControl and ContentManager
        /// references. Any exception is caught and ignored, so steps after a failing one are
        /// silently skipped.
        /// </summary>
        protected void DisposeShapeContainerInCascade(ShapeContainer shapeContainer)
        {
            try
            {
                shapeContainer.Dispose();
                if (shapeContainer.ContentManager != null)
                {
                    shapeContainer.ContentManager.Dispose();
                    if (shapeContainer.ContentManager.CurrentControl is IDisposable disposable)
                    {
                        shapeContainer.ContentManager.CurrentControl.Dispose();
                        shapeContainer.ContentManager.CurrentControl = null;
                    }

                    shapeContainer.ContentManager = null;
                }

                shapeContainer = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs as a cell leaves the custom grid. Only cells whose content is a ShapeContainer are
        /// torn down; other content is left as is.
        /// </summary>
        private void CustomGrid_CellRemoving(object sender, Shared.Utility.ItemEventArgs e)
        {
            if (e.Item is CustomGridCell cell && cell.Content is ShapeContainer sc)
            {
                DisposeShapeContainerInCascade(sc);
            }
        }

        private void CellFolderPanel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VisualElement.IsEnabled))
            {
                // The panel's IsEnabled value also serves as its open state: enabling it opens the
                // panel and disabling it closes it.
                OpenCellFolderPanel((sender as DBackdropView).IsEnabled);
            }
        }

        /// <summary>
        /// Holds the item from the most recent drag start and is read by the intersect and drop
        /// handlers. Nothing here clears it after a drop.
        /// </summary>
        object DraggedItem { get; set; }

        private void BottomCardsList_ItemDragStarted(object sender, DragStartedEventArgs args)
        {
            DraggedItem = args.DraggedItem;
        }

        private void BottomCardsList_ItemIntersecting(object sender, IntersectionEventArgs args)
        {
            if (DraggedItem is CellDescriptor)
            {
                _ = args.IntersectingWith as CellDescriptor;
            }
        }

        private void BottomCardsList_ItemDropped(object sender, DropEventArgs args)
        {
            if (BindingContext is GridEditorViewModel gridEditorVM &&
                DraggedItem is CellDescriptor CellDescriptorDragged &&
                BottomCardsList.ItemsSource is IEnumerable<CellDescriptor> ItemsSource)
            {
                // The drop goes through only with a view model, a dragged CellDescriptor and a
                // CellDescriptor items source. The dragged descriptor and the drop column are then
                // handed to MoveCellZIndex.
                gridEditorVM.MoveCellZIndex(CellDescriptorDragged, args.DropColumn);
            }
        }

        private void BottomCardsList_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BottomCardsList.ItemsSource))
            {
                // A null ItemsSource makes the lifted comparison false, so the panel is disabled.
                // For example, with one item IsEnabled becomes false,
                // CellFolderPanel_PropertyChanged sees the change and closes the panel; with two
                // items it opens.
                if (BottomCardsList.ItemsSource?.Count() > 1)
                {
                    CellFolderPanel.IsEnabled = true;
                }
                else
                {
                    CellFolderPanel.IsEnabled = false;
                }
            }
        }

        private void OpenCellFolderPanel(bool expand)
        {
            if (expand)
            {
                CellFolderPanel.Open();
            }
            else
            {
                CellFolderPanel.Close();
            }
        }

        void CellTextEditor_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Text changes that arrive before a binding context is set are ignored. Otherwise the
            // new text is passed to the view model to refresh image suggestions.
            if (BindingContext is null) return;
            (BindingContext as GridEditorViewModel).UpdateImageSuggestions(e.NewTextValue);
        }

        void Picker_Tapped(System.Object sender, System.EventArgs e)
        {
            // Tapping the picker clears isForcingCellTextFocus; the add-image button below does
            // the same.
            isForcingCellTextFocus = false;
        }

        void AddImageButton_Tapped(System.Object sender, System.EventArgs e)
        {
            isForcingCellTextFocus = false;
        }

        /// <summary>
        /// Each checkbox change runs the view model's add-or-remove command with no parameter. The
        /// new checked value in e is not read, so the command alone decides whether to add or
        /// remove.
        /// </summary>
        private void ReadCellTextPluginDCheckBox_CheckChanged(object sender, CheckedChangedEventArgs e)
        {
            (BindingContext as GridEditorViewModel).AddOrRemoveReadCellTextPluginCommand.Execute(null);
        }

        private void WriteCellTextPluginDCheckBox_CheckChanged(object sender, CheckedChangedEventArgs e)
        {
            (BindingContext as GridEditorViewModel).AddOrRemoveWriteCellTextPluginCommand.Execute(null);
        }
    }
}
