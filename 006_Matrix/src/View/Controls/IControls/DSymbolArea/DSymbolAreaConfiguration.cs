/*
 * Holds the settings of the symbol area: the framing mode, a border colour kept as a hex string
 * (default "#FF000000"), and a border thickness (default 1). Each setter ignores assignments that
 * equal the current value; otherwise it stores the new value and passes the previous one to
 * ConfigBase.OnPropertyChanged.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.DSymbolArea
{
	public class DSymbolAreaConfiguration : ConfigBase
	{
		private SymbolFramingModes selectedFramingMode;
		public SymbolFramingModes SelectedFramingMode
		{
			get => selectedFramingMode;
			set
			{
				if (selectedFramingMode != value)
				{
					var oldValue = selectedFramingMode;
					selectedFramingMode = value;
					// The old value is passed, not the new one, so handlers can compare the two;
					// setting the same value again raises nothing.
					OnPropertyChanged(oldValue);
				}
			}
		}

		private string symbolBorderColor =  "#FF000000";
		public string SymbolBorderColor
		{
			get => symbolBorderColor;
			set
			{
				if (symbolBorderColor != value)
				{
					var oldValue = symbolBorderColor;
					symbolBorderColor = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		private int symbolBorderThickness = 1;
		public int SymbolBorderThickness
		{
			get => symbolBorderThickness;
			set
			{
				if (symbolBorderThickness != value)
				{
					var oldValue = symbolBorderThickness;
					symbolBorderThickness = value;
					OnPropertyChanged(oldValue);
				}
			}
		}
    }
}
