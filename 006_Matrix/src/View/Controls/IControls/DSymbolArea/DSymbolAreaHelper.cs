/*
 * Holds the state of a symbol area as plain mutable members (the symbol items shown, the text
 * shown, a cursor position and a list of earlier words), all starting empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;

namespace Matrix.View.Controls.IControls.DSymbolArea {
    public class DSymbolAreaHelper : IControlHelperBase {
        private string textDisplayed = string.Empty;

        private ObservableCollection<DSymbolItem> symbolsDisplayed;
        public ObservableCollection<DSymbolItem> DSymbolsItemDisplayed {
            get => symbolsDisplayed;
            set {
                // ObservableCollection has no == overload, so this compares references: assigning
                // the same instance does nothing, and neither path raises a change notification.
                if (symbolsDisplayed == value) return;
                symbolsDisplayed = value;
            }
        }

        /// <summary>
        /// Defaults to 0; nothing here keeps it within the text or item bounds.
        /// </summary>
        public int CursorIndex;

        public List<string> OldWords = new List<string>();
        public string TextDisplayed {
            get => textDisplayed;
            set {
                // String == compares by value, so assigning equal text is skipped.
                if (textDisplayed == value) return;
                textDisplayed = value;
            }
        }

        public DSymbolAreaHelper() {
            DSymbolsItemDisplayed = new ObservableCollection<DSymbolItem>();
            OldWords = new List<string>();
            TextDisplayed = string.Empty;
        }
    }
}
