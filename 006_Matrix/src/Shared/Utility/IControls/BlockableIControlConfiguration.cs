/*
 * Configuration with an IsBlocked flag whose setter calls the base OnPropertyChanged, with the
 * previous value and the property name, only when the value actually changes.
 */
namespace Matrix.Shared.Utility.IControls
{
	public class BlockableIControlConfiguration : Matrix.Shared.Plugins.ConfigBase
	{
		#region IsBlocked Property
		private bool _isBlocked;
		public bool IsBlocked
		{
			get { return _isBlocked; }
			set 
			{
				if (_isBlocked != value)
				{
					bool oldValue = _isBlocked;

					_isBlocked = value;
					OnPropertyChanged(oldValue, nameof(IsBlocked));
				}
			}
		}
		#endregion
	}
}
