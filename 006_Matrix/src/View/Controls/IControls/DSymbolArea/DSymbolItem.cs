/*
 * Represents one symbol as an observable item made of an ID, a name, an image path and a text
 * index, and raises change notifications through BaseViewModel.SetProperty. Three constructors
 * cover different amounts of data: the shorter ones leave SymbolImagePath null and TextIndex at 0.
 */
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.DSymbolArea
{
    public class DSymbolItem : BaseViewModel
    {
        private string id;
        public string ID
        {
            get => id;
            set => SetProperty(ref id, value);
        }


        private string symbolName;
        public string SymbolName
        {
			get => symbolName;
			set => SetProperty(ref symbolName, value);
        }

        private string symbolImagePath;
        public string SymbolImagePath
        {
            get => symbolImagePath;
            set => SetProperty(ref symbolImagePath, value);
        }

        /// <summary>
        /// Any item created with the two- or three-argument constructor keeps the default TextIndex
        /// of 0 until it is set.
        /// </summary>
        private int textIndex;
        public int TextIndex
        {
			get => textIndex;
			set => SetProperty(ref textIndex, value);
        }

        public DSymbolItem(string id, string name, string imagePath, int textIndex)
		{
			this.ID = id;
			SymbolName = name;
			SymbolImagePath = imagePath;
			TextIndex = textIndex;
        }

        /// <summary>
        /// Leaves TextIndex at its default of 0.
        /// </summary>
        public DSymbolItem(string id, string name, string imagePath)
        {
            this.ID = id;
            SymbolName = name;
            SymbolImagePath = imagePath;
        }

		/// <summary>
		/// Leaves SymbolImagePath null and TextIndex at 0.
		/// </summary>
		public DSymbolItem(string id, string name)
		{
			this.ID = id;
			SymbolName = name;
		}
	}
}
