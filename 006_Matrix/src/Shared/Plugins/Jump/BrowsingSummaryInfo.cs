/*
 * Holds the selected cell, its ID and name, and the name and image path of a browse target card as
 * bindable properties. Each setter returns early when the new value equals the stored one, so no
 * event is raised for an unchanged value. Otherwise it stores the value and raises PropertyChanged
 * with the property's own name.
 */
using Matrix.Shared.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Matrix.Shared.Plugins.Jump
{
    public class BrowsingSummaryInfo : INotifyPropertyChanged
    {
        private Cell _selectedCell;
        public Cell SelectedCell
        {
            get { return _selectedCell; }
            set
            {
                if (_selectedCell == value)
                    return;

                _selectedCell = value;
                OnPropertyChanged();
            }
        }
        private string _selectedCellId;
        public string SelectedCellId
        {
            get { return _selectedCellId; }
            set
            {
                if (_selectedCellId == value)
                    return;

                _selectedCellId = value;
                OnPropertyChanged();
            }
        }
        private string _selectedCellName;
        public string SelectedCellName
        {
            get { return _selectedCellName; }
            set
            {
                if (_selectedCellName == value)
                    return;

                _selectedCellName = value;
                OnPropertyChanged();
            }
        }
        private string _browseTargetCardName;
        public string BrowseTargetCardName
        {
            get { return _browseTargetCardName; }
            set
            {
                if (_browseTargetCardName == value)
                    return;

                _browseTargetCardName = value;
                OnPropertyChanged();
            }
        }
        private string _browseTargetCardImagePath;
        public string BrowseTargetCardImagePath
        {
            get { return _browseTargetCardImagePath; }
            set
            {
                if (_browseTargetCardImagePath == value)
                    return;

                _browseTargetCardImagePath = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so setters call this with no
        /// argument. With no subscribers the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
